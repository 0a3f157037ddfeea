/*
 * Runs a standalone updater window. The constructor decodes the download address, version and
 * target folder from base64 command-line arguments, prepares a temp work folder and a timestamped
 * log, and starts the update once the form is first shown. The update runs in a fixed order: stop
 * the running viewer, back up the target folder, download the zip, optionally check its SHA-256,
 * extract it over the target, then delete the backup and relaunch. Any exception before success
 * restores the backup, then the app exits after a delay or a Cancel click.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GADTUpdate
{
    public partial class FormMain : Form
    {
        private readonly string _downloadUrl;
        private readonly string _currentDir;
        private readonly string _zipPath;
        private readonly string _backupDir;
        private readonly string _expectedHash;
        /// <summary>
        /// Set only after extraction and backup cleanup finish. The catch block reads it to skip
        /// rollback once the new files are in place, and Cancel reads it to decide whether to exit
        /// at once.
        /// </summary>
        private bool _updateSuccess = false;
        /// <summary>
        /// Shared by the download, the per-entry extraction check, the error wait and the Cancel
        /// button.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Assigned in InitializeVersionAndLog, which must run before any LogMessage call.
        /// </summary>
        private string _logFilePath;
        private readonly string _version;
        
        public FormMain(string[] args)
        {
            // With fewer than two arguments the process ends with exit code 1 before any control
            // is built.
            if (args.Length < 2)
            {
                MessageBox.Show("Ứng dụng chưa được cập nhật", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
            }

            InitializeComponent();

            // The first argument decodes to "url|version". For example, decoded "a|2.1" gives the
            // URL "a" and the version "2.1". A decoded value without '|' throws here.
            var updateData = Encoding.UTF8.GetString(Convert.FromBase64String(args[0])); //giai ma base64
            _downloadUrl = updateData.Split('|')[0];
            _version = updateData.Split('|')[1];

            // The second argument is the target install folder, also base64 UTF-8. The optional
            // third is the expected hash in hex.
            _currentDir = Encoding.UTF8.GetString(Convert.FromBase64String(args[1]));
            _expectedHash = args.Length > 2 ? args[2] : null;

            string tempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "gadt_viewer");
            Directory.CreateDirectory(tempDir);
            _zipPath = Path.Combine(tempDir, "update_temp.zip");
            // The second-precision timestamp gives each run its own backup folder.
            _backupDir = Path.Combine(tempDir, $"backup_{DateTime.Now:yyyyMMdd_HHmmss}");

            // Must follow the _version assignment, because it writes the version label.
            InitializeVersionAndLog(args);

            // The probe result is only logged and does not stop the update.
            bool hasPermission = HasWritePermission(_currentDir);
            LogMessage($"Write permission in target folder: {hasPermission}");

            // Starting on Shown ensures the window handle exists, which UpdateStatus's Invoke
            // calls need.
            Shown += async (s, e) => await StartUpdateProcessAsync();

        }

        /// <summary>
        /// File-heavy steps run through Task.Run so the window keeps repainting. The download is
        /// awaited directly because WebClient already works asynchronously.
        /// </summary>
        private async Task StartUpdateProcessAsync()
        {
            try
            {
                KillGadtViewer();
                await Task.Run(() => CreateBackup());
                await DownloadUpdateAsync();
                // Skipped when no third argument was given. A mismatch throws and sends control to
                // the rollback path.
                if (_expectedHash != null && !await Task.Run(() => VerifyFileChecksum(_zipPath, _expectedHash)))
                {
                    throw new InvalidDataException("File cập nhật không toàn vẹn, đã dừng cập nhật.");
                }

                UpdateStatus("Đã tải bản cập nhật thành công...");
                await Task.Delay(1000);

                await Task.Run(() => ExtractUpdate());
                // CleanupBackup swallows its own errors, so a failed cleanup cannot trigger a
                // rollback after extraction.
                CleanupBackup();

                _updateSuccess = true;
                UpdateStatus("Cập nhật hoàn tất!");
                await Task.Delay(1500);
                LaunchMainApplication();
                Application.Exit();
            }
            catch (Exception ex)
            {
                // Once _updateSuccess is set, a later failure such as the relaunch leaves the new
                // files in place.
                if (!_updateSuccess)
                {
                    await Task.Run(() => RollbackUpdate());
                }
                UpdateStatus($"Lỗi: {ex.Message}", true);
                LogError(ex);
                // Keeps the error visible for up to 10 seconds. Cancel ends the delay as canceled,
                // and WhenAny returns without throwing, so the app exits early.
                await Task.WhenAny(Task.Delay(10000, _cancellation.Token));
                Application.Exit();
            }

        }

        private void KillGadtViewer()
        {
            // Matches the process name without extension. WaitForExit lets the viewer release its
            // files before backup and extraction touch them. A failure for one process is logged
            // and the loop goes on.
            var processes = Process.GetProcessesByName("gadt_viewer");
            foreach (var process in processes)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                    LogMessage("Đã kill tiến trình gadt_viewer.");
                }
                catch (Exception ex)
                {
                    LogMessage($"Không thể kill tiến trình gadt_viewer: {ex.Message}", true);
                }
            }
        }


        private void CreateBackup()
        {
            UpdateStatus("Đang tạo bản sao lưu...");
            if (!Directory.Exists(_backupDir))
            {
                Directory.CreateDirectory(_backupDir);
            }

            // Backup key files
            foreach (var file in Directory.GetFiles(_currentDir, "*.*", SearchOption.TopDirectoryOnly))
            {
                if (ShouldBackupFile(file))
                {
                    var destFile = Path.Combine(_backupDir, Path.GetFileName(file));
                    File.Copy(file, destFile, true);
                }
            }

            // Back up, then remove data folder if exists (always rebuild data from update)
            var dataFolder = Path.Combine(_currentDir, "data");
            // The data folder is copied, then deleted, so after extraction it holds only what the
            // zip supplies. RollbackUpdate copies it back.
            if (Directory.Exists(dataFolder))
            {
                CopyFolder(dataFolder, Path.Combine(_backupDir, "data"));
                Directory.Delete(dataFolder, true);
            }
        }


        private void CopyFolder(string sourceDir, string destDir)
        {
            foreach (var file in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                // Cuts the source prefix plus one separator. For example, source "C:\app\data" and
                // file "C:\app\data\x\y.txt" give "x\y.txt".
                var destFile = Path.Combine(destDir, file.Substring(sourceDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(destFile));
                File.Copy(file, destFile, true);
            }
        }

        private bool ShouldBackupFile(string filePath)
        {
            // Lower-cased so that ".DLL" also matches.
            var ext = Path.GetExtension(filePath).ToLower();
            return
                new[] { ".exe", ".dll", ".config", ".json", ".dat", ".db" }.Contains(ext);
        }

        private async Task DownloadUpdateAsync()
        {
            UpdateStatus("Đang tải bản cập nhật...");
            _cancellation.Token.ThrowIfCancellationRequested();

            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += (s, e) =>
                {
                    // The progress event is marshalled onto the UI thread before touching the
                    // controls.
                    Invoke(new MethodInvoker(() =>
                    {
                        progressBar.Value = e.ProgressPercentage;
                        lblProgress.Text = $"{e.ProgressPercentage}% ({e.BytesReceived / 1024}KB / {e.TotalBytesToReceive / 1024}KB)";
                    }));
                };

                // The registration makes a token cancel abort the transfer, and the awaited
                // download then throws into the rollback path. The registration is disposed with
                // the download.
                using (_cancellation.Token.Register(client.CancelAsync))
                {
                    await client.DownloadFileTaskAsync(new Uri(_downloadUrl), _zipPath);
                }
            }
        }
        private bool VerifyFileChecksum(string filePath, string expectedHash)
        {
            UpdateStatus("Đang kiểm tra tính toàn vẹn file...");
            using (var sha256 = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                // Bytes are formatted as lowercase hex without dashes. For example, "AB-01"
                // becomes "ab01", and the expected value is lower-cased too.
                var hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLower();
                return hash == expectedHash.ToLower();
            }
        }

        private void ExtractUpdate()
        {
            UpdateStatus("Đang giải nén bản cập nhật...");

            using (var archive = ZipFile.OpenRead(_zipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    // Checked once per entry, so Cancel stops extraction between files.
                    _cancellation.Token.ThrowIfCancellationRequested();
                    var destPath = Path.Combine(_currentDir, entry.FullName);

                    // Folder entries have an empty Name and are skipped. Their folders are created
                    // from the paths of the file entries.
                    if (string.IsNullOrEmpty(entry.Name))
                        continue;
                    var directory = Path.GetDirectoryName(destPath);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    // Existing files in the target are overwritten.
                    entry.ExtractToFile(destPath, true);
                }

            }
        }
        /// <summary>
        /// Reached only on the success path, after extraction.
        /// </summary>
        private void CleanupBackup()
        {
            try
            {
                if (Directory.Exists(_backupDir))
                {
                    Directory.Delete(_backupDir, true);
                }
                File.Delete(_zipPath);
            }
            catch
            {
                // Ignore cleanup errors
            }

        }

        private void RollbackUpdate()
        {
            UpdateStatus("Đang khôi phục phiên bản cũ...");

            // Copies each backed-up top-level file back over the target file of the same name.
            foreach (var file in Directory.GetFiles(_backupDir, "*.*", SearchOption.TopDirectoryOnly))
            {
                var destFile = Path.Combine(_currentDir, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            var backupData = Path.Combine(_backupDir, "data");
            if (Directory.Exists(backupData))
            {
                CopyFolder(backupData, Path.Combine(_currentDir, "data"));
            }
        }

        /// <summary>
        /// Starts the viewer from the updated folder, with that folder as its working directory.
        /// </summary>
        private void LaunchMainApplication()
        {
            var exePath = Path.Combine(_currentDir, "gadt_viewer.exe");

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true,
                WorkingDirectory = _currentDir,
                WindowStyle = ProcessWindowStyle.Normal
            };

            Process.Start(psi);
        }
        private void UpdateStatus(string message, bool isError = false)
        {
            // Invoke blocks the caller until the UI thread applies the change. This method is
            // called from both pool threads and the UI thread.
            Invoke(new MethodInvoker(() =>
            {
                lblStatus.Text = message;
                lblStatus.ForeColor = isError ? Color.Red : Color.Black;
            }));
        }

        private void LogError(Exception ex)
        {
            LogMessage($"Exception: {ex.Message}\n{ex.StackTrace}", true);
            if (ex.InnerException != null)
            {
                LogMessage($"Inner Exception: {ex.InnerException.Message}\n{ex.InnerException.StackTrace}", true);
            }
        }
        private void InitializeVersionAndLog(string[] args)
        {
            lblVersion.Text = $"Phiên bản: v{_version}";
            string fullLogDir = Path.Combine(Path.GetTempPath(), "GADT_Updater");

            // tạo thư mục nếu chưa có
            Directory.CreateDirectory(fullLogDir);

            // đường dẫn log file thực tế
            _logFilePath = Path.Combine(fullLogDir, $"update_{DateTime.Now:yyyyMMdd_HHmmss}.log");

            LogMessage($"Ứng dụng khởi động với args: {string.Join(" ", args)}");
        }

        private void LogMessage(string message, bool isError = false)
        {
            try
            {
                // For example: "[2024-01-02 03:04:05] INFO: message", one entry per line.
                string logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {(isError ? "ERROR" : "INFO")}: {message}\n";
                File.AppendAllText(_logFilePath, logEntry);
            }
            catch
            {
                // Ignore logging errors
            }
        }

        /// <summary>
        /// Cancel only signals the token while the update runs, so the running step or the error
        /// wait reacts to it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // During the update, stop it: its catch puts the backup back and exits
            _cancellation.Cancel();
            // After success there is nothing to cancel, so the app exits directly.
            if (_updateSuccess)
            {
                Application.Exit();
            }
        }

        private bool HasWritePermission(string folderPath)
        {
            try
            {
                // Writes and deletes test.txt in the folder. Any exception counts as no
                // permission.
                var testFile = Path.Combine(folderPath, "test.txt");
                File.WriteAllText(testFile, "test");
                File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
