/*
 * Hosts the update window. It creates the view model from the command-line arguments and loads the
 * update configuration once the window has loaded. Outcomes map to process exit codes: 0 after a
 * completed update, 1 when the configuration cannot be loaded, and 2 on cancel. A declined or
 * failed update keeps the window open for another try.
 */
using AutoUpdate;
using AutoUpdateInstaller.Function;
using AutoUpdateInstaller.ViewModels;
using CytaNo.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace AutoUpdateInstaller.Views
{
    internal partial class MainView : BaseView
    {
        public MainViewModel DataContextViewModel;

        public MainView(UpdaterArgs aUpdaterArgs) : base(null)
        {
            InitializeComponent();
            DataContextViewModel = new MainViewModel(aUpdaterArgs);
            this.DataContext = DataContextViewModel;
            ShowHelpButton = false;
            this.Feature = AutoUpdateInstaller.Function.RibbonHelper.RibbonFeature.MainView.ToString();
            this.Loaded += MainView_Loaded;
            ShowWindow = true;
        }

        private async void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            // The window stays hidden in this case, because only a successful load makes it
            // visible.
            if (!await DataContextViewModel.GetUpdaterConfiguration())
            {
                Application.Current.Shutdown(1);
            }
        }

        private async void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button blocks a second concurrent run. The finally block enables it
            // again when the update returns false.
            this.BtnUpdate.IsEnabled = false;
            try
            {
                if (!await DataContextViewModel.UpdateCommandExecute())
                {
                    return;
                }
                Application.Current.Shutdown(0);
            }
            finally
            {
                this.BtnUpdate.IsEnabled = true;
            }

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown(2);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the configured notes URL, not the hyperlink's own target. If the
                // configuration is null, the resulting exception is ignored and the event stays
                // unhandled.
                GlobalHelper.CurrentWindow.OpenURL(DataContextViewModel.CurrentUpdateConfig.UpdateNotesUrl);
                e.Handled = true;
            }
            catch { }

        }
    }

 }
