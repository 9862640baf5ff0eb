// Stand-in for the print shop's upload server, which cannot be had here. A small HttpListener
// console program that answers the two pages FileUpload posts to:
//   UploadFile.aspx  stores one piece under its file name;
//   CombineFile.aspx joins the pieces that an info file lists, in order, into
//                    <storage>/<chosen folder>/<sub folders>/<file name> and deletes them.
// An empty 200 answer means success; a missing piece answers 500.
// Usage: UploadServer.exe [url prefix] [storage folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UploadServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/upload-server/";
            string storage = Path.GetFullPath(args.Length > 1 ? args[1] : "uploads");
            Directory.CreateDirectory(storage);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix + ", storing in " + storage);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string name;
                    byte[] data = ReadFilePart(context.Request, out name);
                    string page = Path.GetFileName(context.Request.Url.AbsolutePath);

                    if (page == "CombineFile.aspx")
                        Combine(storage, name, data);
                    else
                        File.WriteAllBytes(Path.Combine(storage, name), data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Reads the one file part of the multipart/form-data POST that WebClient.UploadFile sends.
        /// The name is the part after the last '\' or '/' of its filename.
        /// </summary>
        static byte[] ReadFilePart(HttpListenerRequest request, out string name)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            // Latin-1 keeps one char per byte, so offsets in the text are offsets in the body.
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string text = latin1.GetString(body);
            string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9).Trim('"');

            int headerStart = text.IndexOf(boundary) + boundary.Length;
            int dataStart = text.IndexOf("\r\n\r\n", headerStart) + 4;
            int dataEnd = text.IndexOf("\r\n" + boundary, dataStart);

            string header = text.Substring(headerStart, dataStart - headerStart);
            int nameStart = header.IndexOf("filename=\"") + 10;
            name = Encoding.UTF8.GetString(latin1.GetBytes(header.Substring(nameStart, header.IndexOf('"', nameStart) - nameStart)));
            name = name.Substring(name.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

            byte[] data = new byte[dataEnd - dataStart];
            Array.Copy(body, dataStart, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// The info file is named "<sub folders, each followed by ☆><file name>.txt" and holds
        /// "dir|<chosen folder>" (folder uploads only) and then "file|<piece>" lines in order.
        /// </summary>
        static void Combine(string storage, string infoName, byte[] info)
        {
            string target = storage;
            List<string> pieces = new List<string>();
            foreach (string line in Encoding.UTF8.GetString(info).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = line.Split('|');
                if (pair[0] == "dir")
                    target = Path.Combine(target, pair[1]);
                else if (pair[0] == "file")
                    pieces.Add(Path.Combine(storage, pair[1]));
            }

            target = Path.Combine(target, Path.Combine(infoName.Substring(0, infoName.Length - 4).Split('☆')));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (FileStream output = File.Create(target))
            {
                foreach (string piece in pieces)
                {
                    byte[] bytes = File.ReadAllBytes(piece);
                    output.Write(bytes, 0, bytes.Length);
                }
            }

            foreach (string piece in pieces)
                File.Delete(piece);
        }
    }
}
