/*
 * Checks a remote JSON file for a newer release and, if the user agrees, downloads the package and
 * hands over to a separate updater program. CheckForUpdates downloads the JSON, turns it into
 * VersionInfo and compares its version with the main window's. A Yes answer starts
 * DownloadAndInstallUpdate, which reports progress to the about window through static fields that
 * CheckForUpdates set. After the download, an updater executable embedded in this assembly is
 * written beside the application and started with the paths of the running program and the
 * downloaded file, and then the application shuts down.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;

namespace velbenix
{
    /// <summary>
    /// Shape of the remote JSON document. Json.NET fills each property from the key with the same
    /// name, so renaming a property changes which key it reads.
    /// </summary>
    public class VersionInfo
    {
        public Version VersionNumber { get; set; }
        public string ReleaseDate { get; set; }
        public string DownloadUrl { get; set; }
        public string UpdateLog { get; set; }
        public bool ForceUpgrade { get; set; }

        public bool AD { get; set; }
        public string AD_Content { get; set; }
    }

    public static class Updater
    {
        private const string _remoteVersionURL = "https://updates.example/download/Laser_Diode_Driver_Controller/software/V4/Laser_Diode_Controller_Update.json";
        private static MainWindow _parentWindow;
        private static AboutWindow _aboutWindow;

        private static string _fileName;
        private static WebClient _wcn;

        /// <summary>
        /// Fetches and parses the same remote document without comparing versions. Any download or
        /// parse error is shown in a message box and null is returned, so callers must handle null.
        /// </summary>
        public static VersionInfo GetUpgradeInfo()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // 获取远程JSON文件中的版本信息
                    string json = client.DownloadString(_remoteVersionURL);
                    return JsonConvert.DeserializeObject<VersionInfo>(json);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Stores both windows in static fields first, because the progress handler and the
        /// installer read them later. Returns true only when a newer version was found and the user
        /// chose Yes, and the download goes on asynchronously after this returns. isTip only
        /// controls whether the "already latest" message appears when no newer version is found.
        /// </summary>
        public static bool CheckForUpdates(MainWindow parent, AboutWindow aboutWindow, bool isTip)
        {
            try
            {
                _parentWindow = parent;
                _aboutWindow = aboutWindow;

                using (WebClient client = new WebClient())
                {
                    // 获取远程JSON文件中的版本信息
                    string json = client.DownloadString(_remoteVersionURL);
                    VersionInfo remoteVersionInfo = JsonConvert.DeserializeObject<VersionInfo>(json);

                    // System.Version compares component by component, so 4.10.0 counts as newer
                    // than 4.9.0, which a plain string comparison would get wrong.
                    if (remoteVersionInfo != null && remoteVersionInfo.VersionNumber > parent.Version)
                    {
                        // 提示用户更新
                        string message = $"发现新版本: {remoteVersionInfo.VersionNumber}\r\n" +
                                         $"发布日期: {remoteVersionInfo.ReleaseDate} \r\n" +
                                         $"当前版本: {parent.Version}\r\n";

                        message += $"更新内容：\r\n{remoteVersionInfo.UpdateLog}\r\n是否升级?";
                        var result = MessageBox.Show(message, "软件升级", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                        if (result == MessageBoxResult.Yes)
                        {
                            // 执行升级操作
                            DownloadAndInstallUpdate(remoteVersionInfo.DownloadUrl);
                            return true;
                        }
                    }
                    else if(isTip)
                    {
                        //未找到最新版本
                        MessageBox.Show("当前已是最新版本！");
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs on each progress event of the download client. It depends on _aboutWindow and
        /// _fileName being set before the download starts.
        /// </summary>
        private static void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            _aboutWindow.progressBarDownload.Value = e.ProgressPercentage;
            _aboutWindow.labelBlockDownload.Text = "正在下载 [" + _fileName + "] " + _aboutWindow.progressBarDownload.Value.ToString() + "%...\r\n";
        }

        /// <summary>
        /// Because this is async void, the caller can neither await it nor see its exceptions. Each
        /// failure inside is caught here and shown in a message box.
        /// </summary>
        private static async void DownloadAndInstallUpdate(string downloadUrl)
        {
            try
            {
                _wcn = new WebClient();

                //获取下载文件名
                _fileName = Path.GetFileName(new Uri(downloadUrl).LocalPath) + ".tmp";

                //下载更新进度显示
                _wcn.DownloadProgressChanged += WebClient_DownloadProgressChanged;

                string startupPath = AppDomain.CurrentDomain.BaseDirectory;
                string executablePath = Assembly.GetEntryAssembly().Location;
                string localFilePath = Path.Combine(startupPath, _fileName);
                string updateFilePath = Path.Combine(startupPath, "Laser_Diode_Controller_Update.exe");

                _aboutWindow.progressBarDownload.Visibility = Visibility.Visible;
                await _wcn.DownloadFileTaskAsync(new Uri(downloadUrl), localFilePath);
                _aboutWindow.progressBarDownload.Visibility = Visibility.Hidden;
                _aboutWindow.labelBlockDownload.Text = "";

                // An extraction error is reported but does not stop the steps below, so the
                // updater is still launched from its expected path.
                try
                {
                    //提取更新程序
                    SaveEmbeddedResourceToFile("velbenix.Laser_Diode_Controller_Update.exe", startupPath + "\\Laser_Diode_Controller_Update.exe");
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

                // The updater gets two quoted arguments, the running executable's path and the
                // downloaded file's path, so paths that contain spaces stay whole.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = updateFilePath,
                    Arguments = "\"" + executablePath + "\" \"" + localFilePath + "\""
                });

                // The application exits right after starting the updater and does not wait for it.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                _wcn.Dispose();
            }
        }

        /// <summary>
        /// Copies a resource embedded in this assembly to disk and overwrites any existing file.
        /// The resource is looked up by its exact manifest name. A missing resource is reported in
        /// a message box instead of being thrown, so the caller's catch never sees it.
        /// </summary>
        private static void SaveEmbeddedResourceToFile(string resourceName, string savePath)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // 创建文件流
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    // 将嵌套的资源文件复制到指定路径
                    using (var fileStream = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
                else
                {
                    // 无法找到资源文件
                    MessageBox.Show("[Save Embedded Resource To File] 无法找到资源文件!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }
    }
}
