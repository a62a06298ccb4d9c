/*
 * Reads positional command-line arguments, builds an UpdaterArgs when the language id, version,
 * update URL and local directory are all present, sets the allowed TLS protocols, and shows the
 * main window with those arguments. When any required value is missing, the window gets null, and
 * the view model then shows its invoke hint instead of fetching anything.
 */
using AutoUpdate;
using AutoUpdateInstaller.Views;
using System;
using System.Net;
using System.Windows;

namespace AutoUpdateInstaller
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            UpdaterArgs arg = null;
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so user values start at index 1 in this order:
            // language id, version, Office type, Office version, window handle, update URL, local
            // files directory.
            string langid = args.Length > 1 ? args[1] : null;
            string version = args.Length > 2 ? args[2] : null;
            // The three Office values default to "0", so Convert.ToInt32 below still succeeds when
            // they are omitted.
            string officeTypeStr = args.Length > 3 ? args[3] : "0";
            string officeVersionStr = args.Length > 4 ? args[4] : "0";
            string officeHwndStr = args.Length > 5 ? args[5] : "0";
            string update_url = args.Length > 6 ? args[6] : null;
            string local_files_dir = args.Length > 7 ? args[7] : null;
            if (!string.IsNullOrEmpty(langid) && 
                !string.IsNullOrEmpty(version) && 
                !string.IsNullOrEmpty(update_url) && 
                !string.IsNullOrEmpty(local_files_dir))
            {
                // Non-numeric text in the language id or any Office value makes Convert.ToInt32
                // throw here. The handle is parsed as a 32-bit integer before it is widened to
                // IntPtr. Quote characters are trimmed from both ends of the directory, so a value
                // arriving as "C:\Data" with its quotes becomes C:\Data.
                arg = new UpdaterArgs
                {
                    LangID = Convert.ToInt32(langid),
                    Version = version,
                    UpdateUrl = update_url,
                    LocalFiles = local_files_dir.Trim('"'),
                    OfficeType = Convert.ToInt32(officeTypeStr),
                    OfficeVersion = Convert.ToInt32(officeVersionStr),
                    OfficeHwnd = new IntPtr(Convert.ToInt32(officeHwndStr)),
                };
            }

            // Set before the window is created, so it is in effect for the downloads the view
            // model starts later.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
         
            // Show returns at once. The window's Loaded handler then starts fetching the update
            // configuration.
            MainView dlg = new MainView(arg);
            dlg.Show();
        }
    }
}
