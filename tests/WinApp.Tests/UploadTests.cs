using System;
using System.IO;
using System.Net;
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
            string path = WriteFile(Path.Combine(ServerSetup.Temp, "單一.bin"), 250 * 1024);
            string tempPath = Path.Combine(FileUpload.RootPath, "單一.bin");
            FProgress frm = new FProgress();
            frm.AddFile(path);

            frm.CutFile();
            Assert.AreEqual(3, Directory.GetFiles(tempPath).Length);

            frm.Upload();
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
            Assert.IsFalse(Directory.Exists(Path.Combine(FileUpload.RootPath, "a☆b☆深.bin")));
        }

        [Test]
        public void UploadThrowsWhenServerIsDown()
        {
            FProgress frm = new FProgress();
            frm.AddFile(WriteFile(Path.Combine(ServerSetup.Temp, "down.bin"), 10));
            frm.CutFile();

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

        private static string WriteFile(string path, int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
