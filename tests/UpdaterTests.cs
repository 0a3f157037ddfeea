// Starts the built GADTUpdate.exe under mono, as gadt_viewer starts it, on the Xvfb display in DISPLAY
// (the README's test command runs under xvfb-run). Each test has its own folder for TMPDIR and HOME.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GADTUpdate.Tests
{
    public class UpdaterTests : IDisposable
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private static readonly string Viewer = Path.Combine(Root, "stubs/gadt_viewer/bin/Debug/net48/gadt_viewer.exe");
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh folder that Dispose
        /// removes.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("gadt_test").FullName;
        private readonly string _install;

        public UpdaterTests()
        {
            _install = Directory.CreateDirectory(Path.Combine(_dir, "install")).FullName;
            File.WriteAllText(Path.Combine(_install, "gadt_viewer.dll"), "old");
            Directory.CreateDirectory(Path.Combine(_install, "data"));
            File.WriteAllText(Path.Combine(_install, "data/old.txt"), "old");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void UpdateReplacesInstallAndStartsViewer()
        {
            // A process named gadt_viewer that stays alive for 300 s; the update must end it
            // before replacing files.
            File.Copy("/bin/sleep", Path.Combine(_dir, "gadt_viewer"));
            using var running = Process.Start(Path.Combine(_dir, "gadt_viewer"), "300");
            var zip = Zip(("gadt_viewer.dll", "new"), ("data/new.txt", "data"), ("gadt_viewer.exe", File.ReadAllBytes(Viewer)));

            // Arguments are the server argument, the install path in base64, and the archive's
            // SHA-256 in hex.
            var updater = Start(Serve(zip, zip.Length), Base64(_install), Convert.ToHexString(SHA256.HashData(zip)));

            Assert.True(updater.WaitForExit(60000));
            Assert.Equal(0, updater.ExitCode);
            Assert.True(running.HasExited);
            Assert.Equal("new", File.ReadAllText(Path.Combine(_install, "gadt_viewer.dll")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(_install, "data/new.txt")));
            Assert.False(File.Exists(Path.Combine(_install, "data/old.txt")));
            // With HOME set to _dir, this data folder is under the test folder and must be left
            // empty after success.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(_dir, ".local/share/gadt_viewer")));
            Assert.Contains("Write permission in target folder: True", Log());
            var viewerLog = Path.Combine(_install, "gadt_viewer.log");
            // The viewer starts separately after the updater exits, so this polls for its log up
            // to 100 × 100 ms = 10 s.
            for (var i = 0; i < 100 && !File.Exists(viewerLog); i++)
            {
                Thread.Sleep(100);
            }
            // The stub logs its working directory, so this checks that the viewer was started in
            // the install folder.
            Assert.Contains("gadt_viewer started in " + _install, File.ReadAllText(viewerLog));
        }

        [Fact]
        public void RefusesToStartWithoutBothArguments()
        {
            var updater = Start("only-one");

            // With one argument the updater shows a message box and waits, so it must still be
            // running.
            Assert.False(updater.WaitForExit(3000));
            Assert.NotEmpty(Xdotool("search", "--name", "^Th.+ng b.+o$")); // "Thông báo": xdotool matches bytes, not letters
            Xdotool("key", "Return");
            Assert.True(updater.WaitForExit(10000));
            Assert.Equal(1, updater.ExitCode);
            // Refusing the arguments must not create the updater's temp folder.
            Assert.False(Directory.Exists(Path.Combine(_dir, "tmp/GADT_Updater")));
        }

        [Fact]
        public void WrongHashStopsBeforeExtracting()
        {
            var zip = Zip(("gadt_viewer.dll", "new"), ("gadt_viewer.exe", File.ReadAllBytes(Viewer)));

            var updater = Start(Serve(zip, zip.Length), Base64(_install), new string('0', 64));

            Assert.True(updater.WaitForExit(60000));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_install, "gadt_viewer.dll")));
            // No gadt_viewer.exe means nothing from the archive was extracted.
            Assert.False(File.Exists(Path.Combine(_install, "gadt_viewer.exe")));
            Assert.Contains("ERROR: Exception: File cập nhật không toàn vẹn", Log());
        }

        [Fact]
        public void FailedUpdatePutsBackedUpFilesBack()
        {
            File.WriteAllText(Path.Combine(_install, "settings.json"), "{}");
            // The entry needs a folder named settings.json where a file of that name exists, so
            // extraction fails partway.
            var zip = Zip(("gadt_viewer.dll", "new"), ("settings.json/x.txt", "x"));

            var updater = Start(Serve(zip, zip.Length), Base64(_install));

            Assert.True(updater.WaitForExit(60000));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_install, "gadt_viewer.dll")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_install, "data/old.txt")));
            Assert.Contains("ERROR: Exception:", Log());
        }

        [Fact]
        public void CancelEndsUpdateWhileDownloadHangs()
        {
            var zip = Zip(("gadt_viewer.dll", "new"));

            // Only 10 bytes arrive and the connection stays open, so the download hangs until
            // cancelled.
            var updater = Start(Serve(zip, 10), Base64(_install));

            Assert.False(updater.WaitForExit(4000));
            // Return activates the dialog's Cancel.
            Xdotool("key", "Return");
            Assert.True(updater.WaitForExit(5000));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_install, "gadt_viewer.dll")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_install, "data/old.txt")));
        }

        private Process Start(params string[] args)
        {
            // Environment changes below take effect only without shell execute.
            var psi = new ProcessStartInfo("mono") { UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(Root, "src/bin/Debug/net48/GADTUpdate.exe"));
            foreach (var arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            psi.Environment["HOME"] = _dir;
            psi.Environment["TMPDIR"] = Directory.CreateDirectory(Path.Combine(_dir, "tmp")).FullName;
            // Without XDG_DATA_HOME, the data folder is derived from HOME.
            psi.Environment.Remove("XDG_DATA_HOME");
            return Process.Start(psi);
        }

        // Serves body once on 127.0.0.1: the first sent bytes, then holds the connection open for a minute if that is not all.
        private static string Serve(byte[] body, int sent)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using var client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                // Reads the request headers up to the blank line before replying.
                while (reader.ReadLine() is { Length: > 0 })
                {
                }
                // Content-Length is the full size even when fewer bytes follow, so the client
                // keeps waiting.
                var header = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                stream.Write(header);
                stream.Write(body, 0, sent);
                // Holds the connection open for a minute after a partial send.
                Thread.Sleep(sent < body.Length ? 60000 : 0);
                listener.Stop();
            });
            return Base64($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/update.zip|1.0.1");
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static byte[] Zip(params (string Name, object Content)[] entries)
        {
            using var memory = new MemoryStream();
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
            {
                foreach (var (name, content) in entries)
                {
                    using var entry = archive.CreateEntry(name).Open();
                    // Content is either raw bytes or a string written as UTF-8.
                    entry.Write(content as byte[] ?? Encoding.UTF8.GetBytes((string)content));
                }
            }
            return memory.ToArray();
        }

        private string Log()
        {
            // Joins every file in the updater's temp folder, wherever the log was written.
            return string.Concat(Directory.GetFiles(Path.Combine(_dir, "tmp/GADT_Updater")).Select(File.ReadAllText));
        }

        private static string Xdotool(params string[] args)
        {
            var psi = new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true };
            using var process = Process.Start(psi);
            return process.StandardOutput.ReadToEnd().Trim();
        }
    }
}
