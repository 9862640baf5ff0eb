/*
 * Before the tests in this namespace run, a fresh GUID-named temp folder is made to hold both the
 * server's storage and FileUpload's client root, and UploadServer.exe is started as a child
 * process; afterwards the server is killed and the folder deleted. StartServer and StopServer are
 * public so a test can take the server down and bring it back, and both use the one _server field,
 * so each start should follow a stop.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace WinApp.Tests
{
    /// <summary>
    /// Starts the built stand-in server on the loopback port that App.config names, and points
    /// FileUpload.RootPath at a temp folder.
    /// </summary>
    [SetUpFixture]
    public class ServerSetup
    {
        public static string Temp;
        public static string Storage;
        private static Process _server;

        [SetUp]
        public void SetUp()
        {
            Temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Storage = Path.Combine(Temp, "server");
            FileUpload.RootPath = Path.Combine(Temp, "client");
            StartServer();
        }

        [TearDown]
        public void TearDown()
        {
            StopServer();
            // Deleting recursively comes after the kill so no server process is still writing into
            // Storage.
            Directory.Delete(Temp, true);
        }

        public static void StartServer()
        {
            string url = ConfigurationManager.AppSettings["UploadUrl"];
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadServer.exe");
            ProcessStartInfo info = new ProcessStartInfo(exe, "\"" + url.Substring(0, url.LastIndexOf('/') + 1) + "\" \"" + Storage + "\"");
            info.UseShellExecute = false;
            // Redirecting lets the ReadLine below wait for the server's "Listening on" line, so no
            // test posts before the listener has started.
            info.RedirectStandardOutput = true;
            _server = Process.Start(info);

            // The first line comes once it listens.
            _server.StandardOutput.ReadLine();
        }

        public static void StopServer()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }
}
