using AIService;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CytaNo.ViewModels
{
    #region ProgressArgs
    /// <summary>
    /// Event arguments for providing progress updates or notifications.
    /// </summary>
    public class ProgressArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the total number of files that need to be processed.
        /// </summary>
        public long DealCount = 0;

        /// <summary>
        /// Gets or sets the number of files that have been completed.
        /// </summary>
        public long RunCount = 0;

        /// <summary>
        /// Gets or sets the current progress of running a task (reserved parameter).
        /// </summary>
        public long CurrentProgress = 0;

        /// <summary>
        /// Performance optimization: Records the last progress update (reserved parameter).
        /// </summary>
        public int LastValue = 0;

        /// <summary>
        /// Gets or sets a value indicating whether [process marquee animation is enabled].
        /// </summary>
        public bool IsMarquee = false;

        /// <summary>
        /// Gets or sets the flag to determine if the process can be canceled.
        /// </summary>
        public bool CanCancel = true;

        /// <summary>
        /// Gets or sets the flag to determine if there are animations during the process.
        /// </summary>
        public bool HasAnimate = false;

        /// <summary>
        /// Gets or sets a value indicating whether the user has canceled the process.
        /// Set to true to cancel and break the loop.
        /// </summary>
        public bool AlreadyCancel = false;

        /// <summary>
        /// Gets or sets whether to display the progress bar.
        /// True will display the progress bar; false will not display it.
        /// </summary>
        public bool ShowProgress = false;

        /// <summary>
        /// Gets or sets the progress title.
        /// </summary>
        public string Title = "";

        /// <summary>
        /// Gets or sets the progress tip.
        /// </summary>
        public string TipProgress = "";
        public string TipProgressPreparing = "ProgressPreparing";
        public string TipProgressAction = "ProgressHandle";

        /// <summary>
        /// Gets or sets the time stamp when the process starts.
        /// </summary>
        public DateTime StartTime = DateTime.Now;

        /// <summary>
        /// Gets or sets the time interval for the last progress display refresh.
        /// </summary>
        public DateTime LastRefreshTime = DateTime.Now;

        /// <summary>
        /// Gets or sets the minimum value of the progress.
        /// </summary>
        public double Minimum = 0;

        /// <summary>
        /// Gets or sets the maximum value of the progress.
        /// </summary>
        public double Maximum = 100;
    }
    #endregion

    public class AppViewModel : FeatureViewModel
    {
        public bool IsRuning = false;

        public event Func<ProgressArgs, Task> ShowProgressEvent;

        public event Func<long, Task<bool>> UpdateProgressEvent;

        public event Func<bool, Task> CloseProgressEvent;

        public event Func<bool> CheckCancelStateEvent;

        public event Func<string, bool, object[], Task> ShowMessageEvent;
        public event Func<string, bool, Task> ShowMessageTextEvent;

        public event Func<string, bool, MessageBoxButton, object[], Task<bool>> ShowAgreeMessageEvent;
        public event Func<string, bool, MessageBoxButton, Task<bool>> ShowAgreeMessageTextEvent;

        public ICommand CloseWindowCommand { get; private set; }

        public AppViewModel()
        {
            CloseWindowCommand = new RelayCommand<Window>(CloseWindowExecute);
        }

        private void CloseWindowExecute(Window window)
        {
            if (window != null)
            {
                window.Close();
            }
        }


        public virtual async Task OnShowProgressAsync(ProgressArgs e)
        {
            if (ShowProgressEvent != null) await ShowProgressEvent(e);
        }

        //return true if cancelled
        public virtual async Task<bool> OnUpdateProgressAsync(long aExternalProgress = -1)
        {
            if (UpdateProgressEvent != null)
            {
                return await UpdateProgressEvent(aExternalProgress);
            }
            else
            {
                return false;
            }
        }

        public virtual async Task OnCloseProgress(bool aManually = false)
        {
            if (CloseProgressEvent != null) await CloseProgressEvent(aManually);
        }


        public virtual bool OnCheckCancelState()
        {
            if (CheckCancelStateEvent != null)
            {
                return CheckCancelStateEvent();
            }

            return false;
        }

        //aTipID ex:"LoadingSettingIcon"
        public virtual async Task ShowMessageAsync(String aTipID, bool aHasAnimate = false, params object[] args)
        {
            if (ShowMessageEvent != null) await ShowMessageEvent(aTipID, aHasAnimate, args);
        }

        //aTipText ex:"Loading icon..."
        public virtual async Task ShowMessageTextAsync(String aTipText, bool aHasAnimate = false)
        {
            if (ShowMessageTextEvent != null) await ShowMessageTextEvent(aTipText, aHasAnimate);
        }

        public virtual async Task<bool> ShowAgreeMessageAsync(String aTipID, bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo, params object[] args)
        {
            if (ShowAgreeMessageEvent != null)
            {
                return await ShowAgreeMessageEvent(aTipID, aHasAnimate, aShowButtons, args);
            }

            return false;
        }

        //aTipText ex:"Loading icon..."
        public virtual async Task<bool> ShowAgreeMessageTextAsync(String aTipText, bool aHasAnimate = false, MessageBoxButton aShowButtons = MessageBoxButton.YesNo)
        {
            if (ShowAgreeMessageTextEvent != null)
            {
                return await ShowAgreeMessageTextEvent(aTipText, aHasAnimate, aShowButtons);
            }

            return false;
        }

    }
}
