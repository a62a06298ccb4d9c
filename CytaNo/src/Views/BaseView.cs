/*
 * Provides a base MetroWindow whose lifecycle persists window state and connects the window to a
 * view model. The constructor makes the Office window or a given parent the owner and hooks Loaded
 * and Closed. On Loaded, Feature drives the registry path, help URL and title. The saved size is
 * restored, controls are collected and localized, their saved settings are applied, and
 * AppViewModel events are subscribed. On Closed, settings and size are saved and the events are
 * unsubscribed. The progress handlers share ProgressController and ProgressArgsData across show,
 * update, cancel and close.
 */
using CytaNo.Function;
using CytaNo.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace CytaNo.Views
{
    public class BaseView : MetroWindow
    {
        public Button HelpButton;
        public Label TitleLabel;
        /// <summary>
        /// Key for the registry path, help URL, title lookup and control text. It must be set
        /// before the window loads.
        /// </summary>
        public string Feature;
        public string HelpURL;
        public string RegConfigPath;
        /// <summary>
        /// When true, the saved window size is not restored, and this flag is also passed to
        /// InitializeControlConfig.
        /// </summary>
        public bool Fristinitialize;
        /// <summary>
        /// Closed saves state only while this is true, then clears it, so saving happens once per
        /// true setting.
        /// </summary>
        public bool ShowWindow;
        public string DataContextPropertyPath;
        public Control LastControl = null;
        public List<Control> ContentControlList;
        public List<Control> ConfigControlList;
        /// <summary>
        /// Controls listed here are passed to TraverseChildControls so they can be left out of the
        /// collected lists.
        /// </summary>
        public List<Control> ConfigControlSkipList;
        public List<string> AutoExtractList;
        public ProgressDialogController ProgressController;
        public ProgressArgs ProgressArgsData = null;
        public MetroDialogSettings ProgressSettings;
        /// <summary>
        /// Read during Loaded, so changing it afterwards has no effect.
        /// </summary>
        public bool ShowHelpButton=true;
        /// <summary>
        /// An empty string means the title is looked up from Feature when the window loads.
        /// </summary>
        public string TitleText = "";
        /// <summary>
        /// False skips control traversal, text localization and config restore. ConfigControls,
        /// when false, skips only the config restore.
        /// </summary>
        public bool TextAndConfigControls = true;
        public bool ConfigControls = true;

        public BaseView(System.Windows.Window aParent = null)
        {
            try
            {
                // ContentControlList and ConfigControlList are not created here;
                // TraverseChildControls fills them by ref on Loaded.
                ConfigControlSkipList = new List<Control>();
                AutoExtractList = new List<string>();
                InitializeWindowProperties();
                if (aParent == null)
                    SetWindowHelper();
                else
                    SetWindowOwner(aParent);
                // Any exception thrown during construction is caught, so the constructor itself
                // does not throw.
                GlobalHelperBase.CurrentWindow.SetAppropriateDpiAwarenessContext();
            }
            catch
            {
            }
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GlobalHelperBase.CurrentTheme.LoadCurrentTheme(this);
                // For example, the window registry path followed directly by Feature; resize and
                // control settings are read from and written to this path.
                RegConfigPath = GlobalHelperBase.CurrentRegistry.RegistryWindowPath + Feature;
                Fristinitialize = GlobalHelperBase.CurrentWindow.WindowIsFristinitialize(RegConfigPath);
                HelpURL = GlobalHelperBase.CurrentWindow.GetHelpURL(Feature);

                // Runs after RegConfigPath and Fristinitialize are set, because the size restore
                // reads both.
                FitWindowDimensions();
                InitializeWindowCommands();
                BindEvent();
                if (!TextAndConfigControls)
                    return;
                // Walks the visual content once to collect the controls that get text and the
                // controls that get saved config.
                GlobalHelperBase.CurrentWindow.TraverseChildControls(Content as DependencyObject, ConfigControlSkipList, ref ContentControlList, ref ConfigControlList);
                GlobalHelperBase.CurrentWindow.UpdateControlText(Feature, ContentControlList, AutoExtractList);

                if(!ConfigControls)
                    return;
                GlobalHelperBase.CurrentWindow.InitializeControlConfig(Fristinitialize, RegConfigPath, ConfigControlList);
            }
            catch
            {
            }
        }

        private void BaseWindowView_Closed(object sender, EventArgs e)
        {
            try
            {
                if (ShowWindow)
                {
                    GlobalHelperBase.CurrentWindow.SaveControlConfig(RegConfigPath, ConfigControlList);
                    UnbindEvent();
                    // Size is saved only for resizable windows, matching FitWindowDimensions,
                    // which restores it only for them.
                    if (ResizeMode != ResizeMode.NoResize)
                    {
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, GlobalHelperBase.CurrentRegistry.RegistryWindowWidth, Width);
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, GlobalHelperBase.CurrentRegistry.RegistryWindowHeight, Height);
                    }
                    // Gives focus back to the Office window when its handle is known.
                    if(GlobalHelperBase.CurrentWindow.OfficeHwnd != IntPtr.Zero)
                        WinAPI.SetForegroundWindow(GlobalHelperBase.CurrentWindow.OfficeHwnd);
                    ShowWindow = false;
                }
            }
            catch
            {                
            }
        }

        private void BindEvent()
        {
            try
            {
                // DataContext must already be an AppViewModel when Loaded fires. A null context
                // subscribes nothing, and any other type makes the cast throw, which the catch
                // absorbs.
                AppViewModel aAppViewModel = (AppViewModel)DataContext;
                if (aAppViewModel != null)
                {
                    aAppViewModel.ShowProgressEvent += ShowProgressHandler;
                    aAppViewModel.UpdateProgressEvent += UpdateProgressHandler;
                    aAppViewModel.CloseProgressEvent += CloseProgressHandler;
                    aAppViewModel.CheckCancelStateEvent += CheckCancelStateHandler;
                    aAppViewModel.ShowMessageEvent += ShowMessageHandler;
                    aAppViewModel.ShowAgreeMessageEvent += ShowAgreeMessageHandler;
                }
            }
            catch
            {
            }
        }

        private void UnbindEvent()
        {
            try
            {
                // Mirrors BindEvent so that the view model holds no references to this window
                // after it closes.
                AppViewModel aAppViewModel = (AppViewModel)DataContext;
                if (aAppViewModel != null)
                {
                    aAppViewModel.ShowProgressEvent -= ShowProgressHandler;
                    aAppViewModel.UpdateProgressEvent -= UpdateProgressHandler;
                    aAppViewModel.CloseProgressEvent -= CloseProgressHandler;
                    aAppViewModel.CheckCancelStateEvent -= CheckCancelStateHandler;
                    aAppViewModel.ShowMessageEvent -= ShowMessageHandler;
                    aAppViewModel.ShowAgreeMessageEvent -= ShowAgreeMessageHandler;
                }
            }
            catch
            {
            }
        }

        private void InitializeWindowProperties()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The Loaded and Closed hooks drive all of the setup and saving in this class.
            this.Loaded += BaseWindow_Loaded;
            this.Closed += BaseWindowView_Closed;
        }

        private void InitializeWindowCommands()
        {
            if (ShowHelpButton)
            {
                var rwc = new WindowCommands { ShowSeparators = false, VerticalContentAlignment = VerticalAlignment.Center };
                HelpButton = new Button { Content = GlobalHelperBase.CurrentLang.BtnHelp, Foreground = GlobalHelperBase.CurrentTheme.White, VerticalContentAlignment= VerticalAlignment.Center };
                HelpButton.Click += HelpButton_Click;
                rwc.Items.Add(HelpButton);
                RightWindowCommands = rwc;
            }

            // A title set earlier through ChangeWindowTitle is kept; otherwise the text is looked
            // up by Feature.
            if (TitleText == "")
                TitleText = GlobalHelperBase.CurrentLang.GetXMLText(Feature, true);

            var lwc = new WindowCommands { ShowSeparators = false, VerticalContentAlignment = VerticalAlignment.Center };
            TitleLabel = new Label { Content = TitleText, Foreground = GlobalHelperBase.CurrentTheme.White, VerticalContentAlignment = VerticalAlignment.Center };
            lwc.Items.Add(TitleLabel);
            LeftWindowCommands = lwc;
            // The caption text is cleared so that the title appears only through TitleLabel in the
            // left commands.
            Title = "";
        }


        public void ChangeWindowTitle(string aTitle)
        {
            TitleText = aTitle;
            // Before Loaded, TitleLabel is still null, and the stored TitleText is used when
            // InitializeWindowCommands runs.
            if (TitleLabel != null)
                TitleLabel.Content = TitleText;
        }

        private async void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            GlobalHelperBase.CurrentWindow.OpenURL(HelpURL);
        }

        public void FitWindowDimensions()
        {
            try
            {
                // The design-time size becomes the minimum, so a restored or resized window never
                // goes below it.
                MinWidth = Width;
                MinHeight = Height;
                if (Fristinitialize == false && ResizeMode != ResizeMode.NoResize)
                {
                    var aWidth = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, GlobalHelperBase.CurrentRegistry.RegistryWindowWidth, Width);
                    var aHeight = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, GlobalHelperBase.CurrentRegistry.RegistryWindowHeight, Height);
                    // A saved size within one unit of the current size in both directions leaves
                    // the window unchanged.
                    if (Math.Abs(aWidth - Width)<1 && Math.Abs(aHeight - Height) < 1)
                        return;
                    // The window is shifted by half the size change to keep it centered. For
                    // example, a 400x300 window restored to 500x360 moves 50 left and 30 up.
                    var aLeft = (aWidth - Width) / 2;
                    var aTop =  (aHeight - Height) / 2;
                    Width = aWidth;
                    Height = aHeight;
                    Left -= aLeft;
                    Top -= aTop;
                }
            }
            catch
            {
            }
        }
            
        public void SetWindowHelper()
        {
            try
            {
                // With no Office handle, the window is left without an owner.
                if (GlobalHelperBase.CurrentWindow.OfficeHwnd == IntPtr.Zero)
                    return;
                // Setting the owner HWND is what links this WPF window to the native Office
                // window; the helper is not needed after that.
                var wih = new WindowInteropHelper(this)
                {
                    Owner = GlobalHelperBase.CurrentWindow.OfficeHwnd
                };
            }
            catch
            {
            }
        }

        public void SetWindowOwner(Window aParent)
        {
            try
            {
                if (aParent == null)
                    return;
                var parentWih = new WindowInteropHelper(aParent);
                var parentHandle = parentWih.Handle;
                // WindowInteropHelper.Handle is zero when the parent has no native window yet, and
                // in that case no owner is set.
                if (parentHandle == IntPtr.Zero)
                    return;
                var wih = new WindowInteropHelper(this)
                {
                    Owner = parentHandle
                };
            }
            catch
            {
            }
        }

        public async Task ShowProgressHandler(ProgressArgs aProgressArgs)
        {
            try
            {
                // NeedShowProgress may adjust the arguments by ref; when it returns false, no
                // dialog is shown.
                if (GlobalHelperBase.CurrentWindow.NeedShowProgress(ref aProgressArgs)== false)
                    return;
                ProgressArgsData = aProgressArgs;
                ProgressSettings = new MetroDialogSettings()
                {
                    NegativeButtonText = GlobalHelperBase.CurrentLang.GetXMLText("ProgressCancel"),
                    AnimateShow = ProgressArgsData.HasAnimate,
                    AnimateHide = ProgressArgsData.HasAnimate
                };
                ProgressController = await DialogManager.ShowProgressAsync(this, "", ProgressArgsData.TipProgressPreparing, ProgressArgsData.CanCancel, ProgressSettings);
                ProgressController.Canceled += ProgressController_Canceled;
                // Marquee progress has no range, so Minimum and Maximum are set only for
                // determinate progress.
                if (ProgressArgsData.IsMarquee)
                {
                    ProgressController.SetIndeterminate();
                    return;
                }
                ProgressController.Minimum = ProgressArgsData.Minimum;
                ProgressController.Maximum = ProgressArgsData.Maximum;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when the user has cancelled, letting the caller stop its work. It returns
        /// false when no dialog exists or when progress is not being shown.
        /// </summary>
        public async Task<bool> UpdateProgressHandler(long aExternalProgress = -1)
        {
            bool aCancelProgress = false;
            try
            {
                if (ProgressController != null)
                {
                    if (ProgressArgsData.AlreadyCancel)
                    {
                        aCancelProgress = true;
                        return aCancelProgress;
                    }
                    if (ProgressArgsData.ShowProgress)
                        aCancelProgress = await SetProgressValue(aExternalProgress);
                }
            }
            catch
            {
            }
            return aCancelProgress;
        }

        public async Task<bool> SetProgressValue(long aExternalProgress = -1)
        {
            return await GlobalHelperBase.CurrentWindow.SetProgress(ProgressArgsData, ProgressController, aExternalProgress);
        }

        private void ProgressController_Canceled(object sender, EventArgs e)
        {
            ProgressArgsData.AlreadyCancel = true;
            // Passing true closes the dialog but keeps ProgressController, so later
            // UpdateProgressHandler calls still see AlreadyCancel and report true.
            CloseProgressHandler(true);
        }

        public async Task CloseProgressHandler(bool aManually = false)
        {
            if (ProgressController != null)
            {
                // ShowProgress is cleared before closing, so CloseAsync runs at most once even
                // when cancel and a normal close both arrive.
                if (ProgressArgsData.ShowProgress)
                {
                    ProgressArgsData.ShowProgress = false;
                    ProgressController.Canceled -= ProgressController_Canceled;
                    await ProgressController.CloseAsync();
                }
                if(aManually == false)
                    ProgressController = null;
            }
        }

        public bool CheckCancelStateHandler()
        {
            // False when no progress has been shown yet.
            return ProgressArgsData?.AlreadyCancel ?? false;
        }

        public async Task ShowMessageHandler(string aTipID, bool aHasAnimate = false, params object[] args)
        {
            // Uses this window as the dialog owner with an empty title; the text comes from aTipID
            // and args.
            await GlobalHelperBase.CurrentDialog.ShowMessage(aTipID, this, String.Empty, aHasAnimate, args);
        }

        public Task<bool> ShowAgreeMessageHandler(string aTipID, bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo, params object[] args)
        {
            return GlobalHelperBase.CurrentDialog.ShowAgreeMessage(aTipID, this, String.Empty, aHasAnimate, aShowButtons, args);
        }
    }
}
