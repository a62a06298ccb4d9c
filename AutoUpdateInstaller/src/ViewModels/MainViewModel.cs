/*
 * Drives the update. It loads the update configuration from the given URL and shows version and
 * app text. When the user asks, it closes the running Office application, brings files up to date,
 * and then offers to restart Office or starts a downloaded package. GetUpdaterConfiguration must
 * succeed before UpdateCommandExecute, because the latter reads CurrentUpdateConfig directly and
 * any exception there ends in a cancel. In file-comparison mode one zip is downloaded per changed
 * file and unpacked beside the target; otherwise a single package goes to the temp folder and is
 * started. OfficeAppPath, captured while processes are killed, links the closing and restarting
 * steps.
 */
using AutoUpdateInstaller.Function;
using CytaNo.ViewModels;
using AutoUpdate;
using AutoUpdate.Function;
using System;
using System.Linq;
using System.Net.Http;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace AutoUpdateInstaller.ViewModels
{

    internal class MainViewModel : AppViewModel, IRegistryBase
    {
       
        /// <summary>
        /// Each value equals its own name and is passed to the inherited message methods.
        /// </summary>
        public readonly string HintUpdateFailure = "HintUpdateFailure";
        public readonly string HintUpdateCloseOffice = "HintUpdateCloseOffice";
        public readonly string HintUpdateSuccess = "HintUpdateSuccess";
        public readonly string HintDownloadSuccess = "HintDownloadSuccess";
        public readonly string HintInvokeUpdate = "HintInvokeUpdate";

        /// <summary>
        /// Office maps the configuration's app name to one of these values. UnKnown covers a
        /// missing configuration or a name that does not match.
        /// </summary>
        public enum  OfficeApplication {
            UnKnown,
            Excel,
            Outlook,
            Word,
            PowerPoint,
        }

        /// <summary>
        /// Assigned from the constructor argument. It is null when the command line was incomplete.
        /// </summary>
        public UpdaterArgs CurrentUpdaterArgs;
        /// <summary>
        /// Null until GetUpdaterConfiguration succeeds. Before then, the display properties below
        /// return null or UnKnown.
        /// </summary>
        public UpdateConfiguration CurrentUpdateConfig;

        /// <summary>
        /// Filled by ForceCloseOffice from the last process whose main module could be read.
        /// StartOffice relaunches only when it is set.
        /// </summary>
        public string OfficeAppPath;
        /// <summary>
        /// Set only in package mode. StartDownloadFile launches the file at this path.
        /// </summary>
        public string DownloadFilePath;

        /// <summary>
        /// Starts as Hidden in the constructor and becomes Visible once the configuration has
        /// loaded.
        /// </summary>
        private System.Windows.Visibility _WindowVisibility;
        public System.Windows.Visibility WindowVisibility
        {
            get { return _WindowVisibility; }
            set { Set(ref _WindowVisibility, value); }
        }

        public string AppName
        {
            get
            {
                return CurrentUpdateConfig?.AppName;
            }

        }

        public string CurrentVersion
        {
            get
            {
                // Feature is "MainView", so the text key is "MainViewCurrentVersion", formatted
                // with the version from the command line.
                return GlobalHelper.CurrentLang.FormatText(Feature + "CurrentVersion", CurrentUpdaterArgs?.Version);
            }

        }

        public string LatestVersion
        {
            get
            {
                return GlobalHelper.CurrentLang.FormatText(Feature + "LatestVersion", CurrentUpdateConfig?.Version);
            }

        }

        public string UpdateNotes
        {
            get
            {              
                return GlobalHelper.CurrentLang.GetXMLText(Feature + "UpdateNotes", false);
            }

        }

        public string UpdateClose
        {
            get
            {
                if (CurrentUpdateConfig == null)
                    return null;
                // Takes the last space-separated word of the app name, so a name ending in " for
                // Word" yields "Word".
                string appendText = CurrentUpdateConfig.AppName.Split(' ').LastOrDefault();
                return GlobalHelper.CurrentLang.FormatText(Feature + "UpdateClose", appendText);
            }

        }

        public OfficeApplication Office
        {
            get
            {
                if (CurrentUpdateConfig == null)
                    return OfficeApplication.UnKnown;
                // These are exact, case-sensitive comparisons. Any other name, including one with
                // different casing, falls through to UnKnown.
                if (CurrentUpdateConfig.AppName == "Jalbetor for Outlook")
                {
                    return OfficeApplication.Outlook;
                }
                if (CurrentUpdateConfig.AppName == "Jalbetor for Excel")
                {
                    return OfficeApplication.Excel;
                }
                if (CurrentUpdateConfig.AppName == "Jalbetor for Word")
                {
                    return OfficeApplication.Word;
                }
                if (CurrentUpdateConfig.AppName == "Jalbetor for PowerPoint")
                {
                    return OfficeApplication.PowerPoint;
                }
                return OfficeApplication.UnKnown;

            }
        }

        public string OfficeProcessesName
        {
            get { 
                // Word and PowerPoint use process names that differ from their enum names. Excel
                // and Outlook upper-case to EXCEL and OUTLOOK, and UnKnown gives UNKNOWN.
                switch (Office)
                {
                    case OfficeApplication.PowerPoint:
                        return "POWERPNT";
                    case OfficeApplication.Word:
                        return "WINWORD";
                    default:
                        return Office.ToString().ToUpper();
                }
            }
        }

        /// <summary>
        /// Keeps the window invisible until the configuration loads. Any exception during setup is
        /// swallowed, which leaves a partly initialized model.
        /// </summary>
        public MainViewModel(UpdaterArgs aUpdaterArgs) {
            _WindowVisibility = Visibility.Hidden;
            try
            {
                // Feature must be set before InitializeConfig, which builds the registry path from
                // it.
                Feature = AutoUpdateInstaller.Function.RibbonHelper.RibbonFeature.MainView.ToString();
                CurrentUpdaterArgs = aUpdaterArgs;
                Startup();
                InitializeConfig();
            }
            catch { }
        }

        private void Startup()
        {
            try
            {
                // Without arguments the global helpers stay null, and GetUpdaterConfiguration
                // later shows the invoke hint.
                if (CurrentUpdaterArgs == null)
                    return;
                GlobalHelper.InitializeGlobal(
                            CurrentUpdaterArgs.OfficeType,
                            CurrentUpdaterArgs.OfficeVersion,
                            CurrentUpdaterArgs.OfficeHwnd,
                            CurrentUpdaterArgs.LangID
                        );
            }
            catch { }

        }


        private bool IsOfficeRunning()
        {
            // GetProcessesByName expects the process name without the ".exe" extension.
            Process[] processes = Process.GetProcessesByName(OfficeProcessesName);
            return processes.Length != 0;
        }

        private async Task ForceCloseOffice()
        {
            Process[] processes = Process.GetProcessesByName(OfficeProcessesName);
            foreach (Process process in processes)
            {
                try
                {
                    try
                    {
                        // Reading MainModule can throw, for example across 32/64-bit processes or
                        // without access rights. The path is then not recorded, but the process is
                        // still killed.
                        OfficeAppPath = process.MainModule.FileName;
                    }
                    catch { }
                    process.Kill();
                    // Each kill is followed by a wait until that process has exited. Errors for
                    // one process are ignored, and the loop moves on to the next.
                    process.WaitForExit();
                }
                catch { }
            }

            // Adds a 100 ms pause after all processes have been handled, before the update
            // continues.
            await System.Threading.Tasks.Task.Delay(100);
        }

        private async Task StartOffice()
        {
            if (!string.IsNullOrEmpty(OfficeAppPath))
            {
                // A Yes/No prompt. Only Yes relaunches the executable captured when Office was
                // closed.
                if (await ShowAgreeMessageAsync(HintUpdateSuccess, false, MessageBoxButton.YesNo, Office.ToString()))
                {
                    try
                    {
                        Process.Start(OfficeAppPath);
                    }
                    catch { }
                }
            }
        }

        private async Task StartDownloadFile()
        {
            if (!string.IsNullOrEmpty(DownloadFilePath))
            {
                // Awaiting the message means the package starts only after the user has dismissed
                // it.
                await ShowMessageAsync(HintDownloadSuccess);
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = DownloadFilePath;
                Process.Start(startInfo);
            }
        }


        public async Task<bool> UpdateCommandExecute()
        {
            // Any path that sets doCancel skips the restart or package launch and makes the method
            // return false, so the view does not shut down.
            bool doCancel = false;
            try
            {
                // Declining the close prompt returns false at once, before any progress display
                // has been opened.
                if (IsOfficeRunning())
                {
                    if (await ShowAgreeMessageAsync(HintUpdateCloseOffice, false, MessageBoxButton.YesNo, Office.ToString()))
                    {
                        await ForceCloseOffice();
                    }
                    else
                        return false;
                }
                if (CurrentUpdateConfig.UpdateMethod == UpdateMethod.FileComparison)
                {
                    var fileList = CurrentUpdateConfig.Files; 
                    // The progress is sized to the number of files in the configuration.
                    await OnShowProgressAsync(new ProgressArgs() { DealCount = fileList.Count , RunCount=1,TipProgressAction = "ProgressUpdate" });
                    foreach (var file in fileList)
                    {
                        // A true result from the progress update counts as a cancel and stops the
                        // loop before the next file.
                        if (await OnUpdateProgressAsync())
                        {
                            doCancel = true;
                            break;
                        }
                        string localFilePath = System.IO.Path.Combine(CurrentUpdaterArgs.LocalFiles, file.Name);
                        // A file is fetched only when it is missing locally or its SHA-256 differs
                        // from the configured hash. The comparison is plain string equality, so
                        // the hash text must match exactly.
                        if (!File.Exists(localFilePath) || FileHashGenerator.CalculateSHA256(localFilePath)!=file.Hash)
                        {
                            // Example: a Name of "bin\core.dll" becomes "bin\core.zip". It is
                            // requested as FilesUrl + "/bin/core.zip" and saved beside the target
                            // as ...\bin\core.zip.
                            string zipFileName = Path.ChangeExtension(file.Name, ".zip");
                            Uri fileUrl = new Uri(CurrentUpdateConfig.FilesUrl + "/" + zipFileName.Replace("\\", "/"));
                            string localFileZipPath = Path.ChangeExtension(localFilePath, ".zip");
                            if (await DownloadFile(fileUrl.ToString(), localFileZipPath))
                            {
                                // The zip is unpacked into the target's directory and then
                                // deleted. If a download fails, the failure hint is shown and the
                                // loop stops; files already replaced stay as they are.
                                Compression.DecompressFile(localFileZipPath, Path.GetDirectoryName(localFilePath));
                                File.Delete(localFileZipPath);
                            }
                            else
                            {
                                await ShowMessageAsync(HintUpdateFailure);
                                doCancel = true;
                                break;
                            }
                        }
                    }
                }
                else {
                    // The file name comes from the URL path, so .../setup.exe is saved as
                    // setup.exe in the temp folder, replacing any existing file of that name.
                    Uri fileUrl = new Uri(CurrentUpdateConfig.FullPackageUrl);
                    string fileName = System.IO.Path.GetFileName(fileUrl.LocalPath);
                    DownloadFilePath = Path.Combine(Path.GetTempPath(), fileName);
                    // DownloadFileAsync shows the failure hint itself for a bad HTTP status, so
                    // none is shown here.
                    if (!await DownloadFileAsync(fileUrl.ToString(), DownloadFilePath))
                    {
                        doCancel = true;
                    }
                }
              
        

            }
            catch (Exception ex)
            {
                // Any exception cancels the update and shows the full exception text. This
                // includes a configuration that never loaded or an unreadable local file.
                doCancel = true;
                MessageBox.Show(ex.ToString());
            }
            // Every path except the early decline reaches this line, so the progress display
            // closes whether or not the update finished.
            await OnCloseProgress();
            if (!doCancel) {
                if (CurrentUpdateConfig.UpdateMethod == UpdateMethod.FileComparison)
                {
                    await StartOffice();
                }
                else
                    await StartDownloadFile();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Used for each file in comparison mode. It reports no progress and cannot be cancelled. A
        /// non-success status returns false without a message, and the caller reports it. Request
        /// and write exceptions propagate to UpdateCommandExecute.
        /// </summary>
        private async Task<bool> DownloadFile(string aUrl, string aDestinationPath)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(aUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // Creates the target folder, so subfolders named in the file list can be
                        // written.
                        Directory.CreateDirectory(Path.GetDirectoryName(aDestinationPath));
                        using (var fs = new FileStream(aDestinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await response.Content.CopyToAsync(fs);
                        }                      
                        return true;
                    }
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Streams the package in 4096-byte chunks and reports the running byte count after each
        /// write. It returns false as soon as the progress callback signals a cancel.
        /// </summary>
        private async Task<bool> DownloadFileAsync(string aUrl, string aDestinationPath)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(aUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        // ContentLength is null when the server sends no length header, and the
                        // progress total then becomes 0.
                        long? totalBytes = response.Content.Headers.ContentLength;
                        await OnShowProgressAsync(new ProgressArgs() { DealCount = totalBytes.GetValueOrDefault(), RunCount = 1024, TipProgressAction = "ProgressUpdate" });
                        Directory.CreateDirectory(Path.GetDirectoryName(aDestinationPath));
                        using (var fs = new FileStream(aDestinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                long totalRead = 0;
                                byte[] buffer = new byte[4096];
                                bool isMoreToRead = true;
                                do
                                {
                                    var read = await stream.ReadAsync(buffer, 0, buffer.Length);
                                    // A read of 0 bytes marks the end of the stream.
                                    if (read == 0)
                                    {
                                        isMoreToRead = false;
                                    }
                                    else
                                    {
                                        await fs.WriteAsync(buffer, 0, read);
                                        totalRead += read;
                                        if (await OnUpdateProgressAsync(totalRead))
                                            return false;
                                    }
                                } while (isMoreToRead);
                            }
                        }
                        return true;
                    }
                    else
                    {
                        await ShowMessageAsync(HintUpdateFailure);
                        return false;
                    }
                }
            }
        }

        public void UpdateView()
        {
            // These properties are computed from CurrentUpdateConfig, so bindings must be told to
            // re-read them after it loads.
            RaisePropertyChanged("AppName");
            RaisePropertyChanged("CurrentVersion");
            RaisePropertyChanged("LatestVersion");
            RaisePropertyChanged("UpdateClose");
        }

        public async Task<bool> GetUpdaterConfiguration()
        {
              // With no arguments nothing is fetched. When this returns false, the view shuts down
              // with exit code 1.
              if (CurrentUpdaterArgs == null)
            {
                await ShowMessageAsync(HintInvokeUpdate);
                return false;
            }
            try
            {
                // An indeterminate progress display shows while the configuration is fetched.
                await OnShowProgressAsync(new ProgressArgs() { IsMarquee = true,TipProgressPreparing = "ProgressCheck" });           
                var updater = new BaseUpdater();
                // Exceptions from the fetch are swallowed, and the null check below then reports
                // the failure.
                CurrentUpdateConfig =  await updater.GetUpdateConfiguration(CurrentUpdaterArgs.UpdateUrl);                
            }
            catch
            {
            }         
            await OnCloseProgress();
            if (CurrentUpdateConfig != null)
            {
                WindowVisibility = System.Windows.Visibility.Visible;
                UpdateView();
                return true;
            }
            else
            {
                await ShowMessageAsync(HintUpdateFailure);
                return false;
            }
           
            
        }

        #region Config

        #region RegConfig

        /// <summary>
        /// Stays null when the registry helper was never created.
        /// </summary>
        public string RegConfigPath { get; set; }

        /// <summary>
        /// Example: the Window path plus Feature gives a key ending in \Window\MainView.
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature.ToString();
        }

        #endregion RegConfig

        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
            }
            catch { }

        }

        public void SaveConfig()
        {

        }

        #endregion
    }
}
