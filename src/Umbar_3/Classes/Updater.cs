/*
 * Checks whether a newer Umbar.exe exists and, if so, replaces the running executable with it and
 * restarts. CheckUpdates picks the source by the configured circle type: a public repository
 * download when the circle is opened, otherwise a path from settings. Both paths fall back to a
 * removable drive when no newer version was applied or a step threw. Every source compares the
 * candidate's file version with the executing assembly's version. If the candidate is newer, it
 * moves the current file to a .bak.remote backup, copies the new file in, starts a new process and
 * kills this one. The static IsError flag is set by any failed step.
 */
namespace Umbar_3.Classes
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Diagnostics;

    /// <summary>
    ///     Класс проверки обновлений и установки последней версии
    /// </summary>
    class Updater
    {
        #region Static Fields

        /// <summary>
        ///     Флаг доступности Нет соединения
        /// </summary>
        public static bool IsError = false;

        /// <summary>
        ///     Имя обновляемого файла
        /// </summary>
        static string _file = "Umbar.exe";

        #endregion

        #region Methods

        /// <summary>
        ///     Асинхронный метод проверки обновленной версии
        /// </summary>
        static async Task<bool> Remote_Update_Local(bool ПоказыватьСообщениеОшибки)
        {
            try
            {
                // Reset so the flag reflects this attempt; the removable-drive fallback can set it
                // again.
                IsError = false;
                var url_portal = MySettings.Settings.PathUpdatesClosedCircle + @"\" + _file;
                Version _version = new Version(FileVersionInfo.GetVersionInfo(url_portal).FileVersion);
                if (_version > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    // For example, Umbar.exe.bak.remote and Umbar.exe_ in the application folder.
                    string path_bakfile = AppDomain.CurrentDomain.BaseDirectory + Path.GetFileName(_file) + ".bak.remote";
                    string path_downloadedfile = AppDomain.CurrentDomain.BaseDirectory + _file + "_";
                    // Stale files are removed first because File.Move and the later copy throw
                    // when the target already exists.
                    if (File.Exists(path_bakfile)) { File.Delete(path_bakfile); }
                    if (File.Exists(path_downloadedfile)) { File.Delete(path_downloadedfile); }
                    WebClient wc = new WebClient();
                    await wc.DownloadFileTaskAsync(new Uri(url_portal), path_downloadedfile);
                    // The current executable is moved aside so the following File.Copy, which does
                    // not overwrite, has a free target name.
                    File.Move(AppDomain.CurrentDomain.BaseDirectory + _file, path_bakfile);
                    File.Copy(path_downloadedfile, AppDomain.CurrentDomain.BaseDirectory + _file);
                    // The main assembly's location now holds the new file, so the started process
                    // runs the update before this one is killed.
                    Process.Start(System.Windows.Application.ResourceAssembly.Location);
                    Process.GetCurrentProcess().Kill();
                    return true;
                }
            }
            catch (Exception e)
            {
                if (ПоказыватьСообщениеОшибки)
                    System.Windows.MessageBox.Show(e.Message, "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                IsError = true;
                Logger.Write(Logger.TypeLogs.Updater, e.ToString());
            }
            // Reached when the version was not newer or any step failed.
            return await Remote_Update_USB_Drive();
        }

        static async Task<bool> Remote_Update_GitHub(bool ПоказыватьСообщениеОшибки)
        {
            // Stays at its default of 0 when the request itself fails, so the message then shows
            // 0.
            HttpStatusCode code = new HttpStatusCode();
            try
            {
                IsError = false;
                string path_downloadedfile = AppDomain.CurrentDomain.BaseDirectory + _file + "_";
                if (File.Exists(path_downloadedfile)) { File.Delete(path_downloadedfile); }             
                HttpClient client = new HttpClient();                
                // The whole file is fetched on every check; the version is known only after it is
                // saved.
                string url = $@"https://raw.githubusercontent.com/example-user/Umbar_Publish/master/{_file}";
                var resultBytes = await client.GetAsync(url);
                // GetAsync does not throw on an error status. An error body is still written, and
                // its missing file version makes the Version constructor throw, so the catch
                // reports this stored status.
                code = resultBytes.StatusCode;
                byte[] bytes = await resultBytes.Content.ReadAsByteArrayAsync();              
                if (bytes != null)
                {                    
                    File.WriteAllBytes(path_downloadedfile, bytes);
                    // Read from the downloaded copy, unlike the local path, which reads the
                    // version in place.
                    Version _ver = new Version(FileVersionInfo.GetVersionInfo(path_downloadedfile).FileVersion);
                    if (_ver > Assembly.GetExecutingAssembly().GetName().Version)
                    {
                        string path_bakfile = AppDomain.CurrentDomain.BaseDirectory + Path.GetFileName(_file) + ".bak.remote";
                        if (File.Exists(path_bakfile)) { File.Delete(path_bakfile); }
                        File.Move(AppDomain.CurrentDomain.BaseDirectory + _file, path_bakfile);
                        File.Copy(path_downloadedfile, AppDomain.CurrentDomain.BaseDirectory + _file);
                        Process.Start(System.Windows.Application.ResourceAssembly.Location);
                        Process.GetCurrentProcess().Kill();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                if (ПоказыватьСообщениеОшибки)
                    System.Windows.MessageBox.Show(code + " " + (int)code + "\n" + e.Message, "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                IsError = true;
                Logger.Write(Logger.TypeLogs.Updater, code + " " + (int)code + ", " + e.ToString());
            }
            // Same fallback as the local path, whether the version was not newer or a step failed.
            return await Remote_Update_USB_Drive();
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        static Task<bool> Remote_Update_USB_Drive()
        {
            try
            {
                var drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    // IsReady is checked first because reading VolumeLabel on a drive that is not
                    // ready throws.
                    if (drive.IsReady == true && drive.DriveType == DriveType.Removable && drive.VolumeLabel == "---")
                    {
                        var path_drivefile = drive.RootDirectory + @"\Own Programs\Umbar\" + _file;
                        // A missing file throws here, and the catch ends the scan of the remaining
                        // drives.
                        Version _version = new Version(FileVersionInfo.GetVersionInfo(path_drivefile).FileVersion);
                        if (_version > Assembly.GetExecutingAssembly().GetName().Version)
                        {
                            string path_bakfile = AppDomain.CurrentDomain.BaseDirectory + Path.GetFileName(_file) + ".bak.remote";
                            string path_downloadedfile = AppDomain.CurrentDomain.BaseDirectory + _file + "_";
                            if (File.Exists(path_bakfile)) { File.Delete(path_bakfile); }
                            if (File.Exists(path_downloadedfile)) { File.Delete(path_downloadedfile); }                           
                            File.Move(AppDomain.CurrentDomain.BaseDirectory + _file, path_bakfile);
                            // Copies straight from the drive; the temporary download file is not
                            // used on this path.
                            File.Copy(path_drivefile, AppDomain.CurrentDomain.BaseDirectory + _file);
                            Process.Start(System.Windows.Application.ResourceAssembly.Location);
                            Process.GetCurrentProcess().Kill();
                            return Task.FromResult(true);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // No message box here, whatever the caller asked for.
                IsError = true;
                Logger.Write(Logger.TypeLogs.Updater, e.ToString());
            }
            // False when no matching drive had a newer version or a step threw.
            return Task.FromResult(false);
        }

        /// <summary>
        ///     Выполняет асинхронную проверку обновленной версии
        /// </summary>
        /// <param name="ПоказыватьСообщениеОшибки">Выводить сообщение об ошибки</param>
        public static async Task<bool> CheckUpdates(bool ПоказыватьСообщениеОшибки = false)
        {
            // Both branches end in the removable-drive fallback if they do not restart the
            // application.
            if (MySettings.Settings.CircleType == CircleType.Opened)
            {

                return await Remote_Update_GitHub(ПоказыватьСообщениеОшибки);
            }
            else
            {
                return await Remote_Update_Local(ПоказыватьСообщениеОшибки);
            }
        }

        #endregion
    }
}
