/*
 * Shows a themed replacement for the standard message box. The constructor stores the text, the
 * button set and the icon choice, and the Loaded handler applies them to the controls. Clicking
 * either button records a MessageBoxResult in Result and closes the window, so callers read Result
 * afterwards.
 */
#region

using System.Windows;
using System.Windows.Controls;
using CytaNo.Function;

#endregion

namespace CytaNo.Views;

/// <summary>
///     MessageDialogView.xaml 的交互逻辑
/// </summary>
public partial class MessageDialogView : BaseView
{
    public MessageBoxButton ShowButtons;
    public MessageBoxImage ShowIcon;
    /// <summary>
    /// This stays MessageBoxResult.None, the enum default, if the window is closed without using
    /// either button.
    /// </summary>
    public MessageBoxResult Result;

    public string MessageText;

    public MessageDialogView(string aMessageText, string aTitle, MessageBoxButton aShowButtons,
        MessageBoxImage aShowIcon) : base(null)
    {
        InitializeComponent();

        MessageText = aMessageText;
        ShowButtons = aShowButtons;
        ShowIcon = aShowIcon;

        ResizeMode = ResizeMode.NoResize;
        TitleText = aTitle;

        //界面
        TextAndConfigControls = false;
        ShowHelpButton = false;

        Loaded += MessageDialogView_Loaded;
        ShowWindow = true;
    }

    private void InitializeUIBasedOnOptions()
    {
        // YesNoCancel matches no case, so both buttons keep their markup content and Cancel stays
        // visible.
        switch (ShowButtons)
        {
            case MessageBoxButton.OK:
                BtnOK.Content = GlobalHelperBase.CurrentLang.BtnOK;
                BtnCancel.Visibility = Visibility.Collapsed;
                break;

            case MessageBoxButton.OKCancel:
                BtnOK.Content = GlobalHelperBase.CurrentLang.BtnOK;
                BtnCancel.Content = GlobalHelperBase.CurrentLang.BtnCancel;
                break;

            case MessageBoxButton.YesNo:
                BtnOK.Content = GlobalHelperBase.CurrentLang.BtnYes;
                BtnCancel.Content = GlobalHelperBase.CurrentLang.BtnNo;
                break;
        }

        switch (ShowIcon)
        {
            case MessageBoxImage.None:
                // Hidden rather than Collapsed keeps the icon's layout space, so the message text
                // does not shift.
                Img_Tip.Visibility = Visibility.Hidden;
                break;

            // Asterisk shares its value with Information, so both of those and Question get the
            // Warn32 template; Warning and Error keep the markup default.
            case MessageBoxImage.Question:
            case MessageBoxImage.Asterisk:
                Img_Tip.ContentTemplate =
                    GlobalHelperBase.CurrentTheme.GetImageTemplate("Warn32", false);
                break;
        }
    }

    private void MessageDialogView_Loaded(object sender, RoutedEventArgs e)
    {
        //文本内容
        Lbl_MessageText.Text = MessageText;

        InitializeUIBasedOnOptions();
    }

    private void BtnOK_Click(object sender, RoutedEventArgs e)
    {
        // The same two buttons serve every set. For YesNo, OK reports Yes, otherwise OK; Cancel
        // below mirrors this with No or Cancel.
        Result = ShowButtons == MessageBoxButton.YesNo ? MessageBoxResult.Yes : MessageBoxResult.OK;
        Close();
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        Result = ShowButtons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
        Close();
    }
}
