/*
 * Shows a progress dialog set up from a ProgressArgs object, which also carries a cancel flag back
 * to the running operation. Once the dialog is loaded, its close button is disabled, and Cancel
 * appears only when CanCancel allows it. The owning code updates the text and the bar through
 * SetMessage and SetProgress.
 */
#region

using System.Windows;
using System.Windows.Controls;
using CytaNo.Function;
using MahApps.Metro.Controls;

#endregion

namespace CytaNo.Views;

/// <summary>
///     ProgressView.xaml 的交互逻辑
/// </summary>
public partial class ProgressView
{
    public ProgressView(ViewModels.ProgressArgs aProgressArgs, Window aParent = null) : base(aParent)
    {
        InitializeComponent();
        ProgressArgsData = aProgressArgs;

        ResizeMode = ResizeMode.NoResize;
        TitleText = aProgressArgs.Title;
        ShowHelpButton = false;

        //加载完成后
        Loaded += ProgressView_Loaded;
        ShowWindow = true;
    }

    private void ProgressView_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            IsCloseButtonEnabled = false;

            //消息内容
            Lbl_MessageText.Text = ProgressArgsData.TipProgressPreparing;

            //操作按钮
            BtnCancel.Visibility = ProgressArgsData.CanCancel ? Visibility.Visible : Visibility.Hidden;

            //进度条数值
            if (!ProgressArgsData.IsMarquee)
            {
                Prb_Progress.Minimum = ProgressArgsData.Minimum;
                Prb_Progress.Maximum = ProgressArgsData.Maximum;
            }
            else
            {
                Prb_Progress.IsIndeterminate = true;
            }
        }
        catch
        {
            // ignored
        }
    }

    public void SetMessage(string aMessage)
    {
        Lbl_MessageText.Text = aMessage;
    }

    public void SetProgress(double aValue)
    {
        // WPF coerces Value into the Minimum to Maximum range set on load.
        Prb_Progress.Value = aValue;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        // The flag is set before closing so the operation reading ProgressArgs can see the request
        // and stop.
        ProgressArgsData.AlreadyCancel = true;
        GlobalHelperBase.CurrentWindow.CloseProgressHandler(this, true);
    }
}
