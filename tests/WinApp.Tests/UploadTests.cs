/*
 * The tests queue files on FProgress, cut them into pieces under FileUpload.RootPath, upload them
 * to the server ServerSetup started, and then compare the server's combined files byte for byte
 * with the originals. They also check that the client's pieces are cleared, and that Upload throws
 * a WebException when the server is down or a page answers with text. Those last two tests stop
 * the server and restart it in a finally block so the next test and TearDown find a running
 * process.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using NUnit.Framework;

namespace WinApp.Tests
{
    /// <summary>
    /// Drives FProgress as UUploadUI does: queue, CutFile, Upload.
    /// </summary>
    [TestFixture]
    public class UploadTests
    {
        [Test]
        public void FileIsCutUploadedAndCleared()
        {
            // The Chinese name checks that non-ASCII names survive, since the server decodes the
            // multipart filename as UTF-8.
            string path = WriteFile(Path.Combine(ServerSetup.Temp, "單一.bin"), 250 * 1024);
            string tempPath = Path.Combine(FileUpload.RootPath, "單一.bin");
            FProgress frm = new FProgress();
            frm.AddFile(path);

            // Another program may hold the file open.
            using (File.OpenRead(path))
                frm.CutFile();
            // A 250 KB file is expected to leave three piece files in a folder named after the
            // file.
            Assert.AreEqual(3, Directory.GetFiles(tempPath).Length);

            frm.Upload();
            // After Upload, progress reads 100, the file stored on the server is identical, and
            // both the pieces folder and its ".txt" info file are gone.
            Assert.AreEqual(100, frm.Progress());
            Assert.AreEqual(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(ServerSetup.Storage, "單一.bin")));
            Assert.IsFalse(Directory.Exists(tempPath));
            Assert.IsFalse(File.Exists(tempPath + ".txt"));
        }

        [Test]
        public void FolderArrivesWithItsSubFolders()
        {
            string folder = Path.Combine(ServerSetup.Temp, "訂單");
            WriteFile(Path.Combine(folder, "root.bin"), 150 * 1024);
            WriteFile(Path.Combine(folder, "a/b/深.bin"), 1000);
            // A zero-length file covers a file that yields no data.
            WriteFile(Path.Combine(folder, "empty.bin"), 0);
            FProgress frm = new FProgress();

            // The arguments UUploadUI.btnDir_Click computes.
            string[] allFiles = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories);
            foreach (string file in allFiles)
                frm.AddDir(Path.GetFileName(folder), Path.GetDirectoryName(file).Replace(folder, ""), file);

            frm.CutFile();
            frm.Upload();
            foreach (string file in allFiles)
                Assert.AreEqual(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(ServerSetup.Storage, file.Substring(ServerSetup.Temp.Length + 1))), file);
            // Subfolders are joined with ☆ in the client's piece folder name, the same form the
            // server splits its info file name by.
            Assert.IsFalse(Directory.Exists(Path.Combine(FileUpload.RootPath, "a☆b☆深.bin")));
        }

        [Test]
        public void UploadThrowsWhenServerIsDown()
        {
            FProgress frm = new FProgress();
            frm.AddFile(WriteFile(Path.Combine(ServerSetup.Temp, "down.bin"), 10));
            frm.CutFile();

            // Stopping the server after cutting makes only the posts fail.
            ServerSetup.StopServer();
            try
            {
                Assert.Throws<WebException>(frm.Upload);
            }
            finally
            {
                ServerSetup.StartServer();
            }
        }

        [TestCase("UploadFile.aspx")]
        [TestCase("CombineFile.aspx")]
        [Timeout(10000)]
        public void UploadThrowsWhenPageKeepsAnsweringText(string page)
        {
            FProgress frm = new FProgress();
            frm.AddFile(WriteFile(Path.Combine(ServerSetup.Temp, "text.bin"), 10));
            frm.CutFile();

            // In place of the stand-in server: text answers to each post to that page, none to others.
            ServerSetup.StopServer();
            string url = ConfigurationManager.AppSettings["UploadUrl"];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
            listener.Start();
            // Any request to the named page gets a 200 answer whose body is "錯誤"; other pages get
            // an empty body, which counts as success.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // The request body is read through before answering.
                        context.Request.InputStream.CopyTo(Stream.Null);
                        byte[] text = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith(page) ? "錯誤" : "");
                        context.Response.OutputStream.Write(text, 0, text.Length);
                        context.Response.Close();
                    }
                }
                catch (ObjectDisposedException)
                {
                    // The listener is closed.
                }
            });
            try
            {
                // The WebException's message is expected to carry the page's text; the Timeout
                // fails the test if Upload has not returned within ten seconds.
                Assert.AreEqual("錯誤", Assert.Throws<WebException>(frm.Upload).Message);
            }
            finally
            {
                listener.Close();
                ServerSetup.StartServer();
            }
        }

        private static string WriteFile(string path, int length)
        {
            byte[] data = new byte[length];
            // Seeding by length makes the bytes the same on every run for a given size.
            new Random(length).NextBytes(data);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
