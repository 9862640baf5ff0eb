/*
 * Splits one local file into 100 KB chunk files under a shared temp root, uploads them one by one,
 * asks the server to join them, and then deletes the temp data. CutFile must run first. It writes
 * the chunks into a folder named from SubDirName and the file name, plus a text file listing them
 * in order. Upload and ClearFile rebuild the same two paths, so SubDirName must not change between
 * the calls. FProgress reads Progress and CutFileCount while the work runs to weight the overall
 * percent.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace WinApp
{
    public class FileUpload
    {
        /// <summary>
        /// Shared by all instances, and every chunk folder and list file is placed directly inside
        /// it.
        /// </summary>
        public static string RootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\冠文檔案上傳";

        public int CutFileCount
        {
            get { return _cutFileCount; }
        }


        public string MainDirName = "";
        public string SubDirName = "";

        private string _path = "";
        /// <summary>
        /// Both URLs come from the appSettings keys UploadUrl and CombineUrl, with a built-in
        /// fallback when a key is absent.
        /// </summary>
        private string _uploadUrl = ConfigurationManager.AppSettings["UploadUrl"] ?? "http://203.0.113.10/upload-server/UploadFile.aspx";
        private string _combineUrl = ConfigurationManager.AppSettings["CombineUrl"] ?? "http://203.0.113.10/upload-server/CombineFile.aspx";

        /// <summary>
        /// Percent of this file's list lines sent so far. It is 0 until Upload runs and 100 once
        /// the combine step succeeds.
        /// </summary>
        public int Progress = 0;

        private int _cutFileCount = 0;

        public FileUpload(string path)
        {
            _path = path;
        }

        /// <summary>
        /// 切割檔案
        /// </summary>
        public void CutFile()
        {
            _cutFileCount = 0;

            // For example, SubDirName "a☆b☆" and file x.pdf give the folder RootPath\a☆b☆x.pdf and
            // the list file RootPath\a☆b☆x.pdf.txt.
            string tempPath = RootPath + "\\" + SubDirName + Path.GetFileName(_path);
            string infoPath = RootPath + "\\" + SubDirName + Path.GetFileName(_path) + ".txt";

            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            List<string> fileList = new List<string>();

            using (FileStream fs = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long bufferSize = 1024 * 100; //100KB

                byte[] buffer = new byte[bufferSize];

                int len = 0;
                // A 250 KB file gives three chunks of 100, 100 and 50 KB. Each chunk holds exactly
                // the bytes Read returned, so the last one is not padded, and an empty file gives
                // none.
                while ((len = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] cutBuffer = new byte[len];
                    Array.Copy(buffer, cutBuffer, cutBuffer.Length);
                    
                    // Random names keep chunks apart, and their order is kept only by the list
                    // file.
                    string fileName = Guid.NewGuid().ToString() + ".tmp";

                    File.WriteAllBytes(tempPath + "\\" + fileName, cutBuffer);
                    
                    fileList.Add("file|" + fileName);

                    _cutFileCount++;
                }
            }

            // The folder line goes ahead of all chunk lines. Upload skips it locally, so it
            // reaches the server only inside the list file sent to the combine page.
            if (MainDirName != "")
                fileList.Insert(0, "dir|" + MainDirName);

            File.WriteAllLines(infoPath, fileList.ToArray());
        }

        /// <summary>
        /// 執行上傳
        /// </summary>
        public void Upload()
        {
            Progress = 0;

            string fileName = Path.GetFileName(_path);
            string tempPath = RootPath + "\\" + SubDirName + fileName;
            string infoPath = RootPath + "\\" + SubDirName + fileName + ".txt";

            byte[] ret = null;
            int tries = 0;

            using (MyWebClient client = new MyWebClient())
            {
                string[] fileList = File.ReadAllLines(infoPath);

                for (int i = 0; i < fileList.Length; )
                {
                    string[] tmpArr = fileList[i].Split('|');
                    if (tmpArr.Length == 2 && tmpArr[0] == "file")
                    {
                        string path = tempPath + "\\" + tmpArr[1];
                        ret = client.UploadFile(_uploadUrl, path);
                        // Only an empty response counts as success. Otherwise the same line is
                        // sent again, 3 times in all, and then the server's answer is thrown.
                        if (ret.Length == 0)
                        {
                            // A chunk is deleted as soon as it is sent, so ClearFile only has to
                            // remove what is left.
                            File.Delete(path);

                            // i counts the dir line too. With a dir line and 4 chunks (5 lines),
                            // the values after each chunk are 20, 40, 60 and 80. Without a dir
                            // line the first chunk gives 0, which is raised to 1.
                            Progress = Math.Max((i * 100 / fileList.Length), 1);

                            i++;
                            tries = 0;
                        }
                        else if (++tries == 3)
                            throw new WebException(Encoding.UTF8.GetString(ret));
                    }
                    else
                    {
                        i++;
                    }
                }

                // Sends the info file to the combine page until it answers with an empty response,
                // 3 times in all, and then throws the server's answer.
                while (true)
                {
                    ret = client.UploadFile(_combineUrl, infoPath);
                    if (ret.Length == 0)
                        break;
                    if (++tries == 3)
                        throw new WebException(Encoding.UTF8.GetString(ret));
                }

            }

            Progress = 100;
        }

        /// <summary>
        /// 清除檔案
        /// </summary>
        public void ClearFile()
        {
            string fileName = Path.GetFileName(_path);
            string tempPath = RootPath + "\\" + SubDirName + fileName;
            string infoPath = RootPath + "\\" + SubDirName + fileName + ".txt";

            // Removes the chunk folder with any chunks still in it, then the list file, and skips
            // either one if it is already gone.
            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);

            if (File.Exists(infoPath))
                File.Delete(infoPath);
        }

    }
}
