/*
 * Hosts the prompt manager in a dialog bound to a new PromptManagerViewModel. OK closes with
 * DialogResult true, while Cancel only closes, which for a modal window makes ShowDialog return
 * false.
 */
#region

using System.Windows;
using CytaNo.ViewModels;

#endregion

namespace CytaNo.Views;

/// <summary>
///     PromptManagerView.xaml 的交互逻辑
/// </summary>
public partial class PromptManagerView
{
    //配置
    public PromptManagerViewModel DataContextViewModel;

    public PromptManagerView(Window aParent = null) : base(aParent)
    {
        InitializeComponent();

        DataContextViewModel = new PromptManagerViewModel();
        DataContext = DataContextViewModel;

        Feature = "BtnPromptManager";
        ConfigControls = false;

        ShowWindow = true;
    }

    private async void BtnOK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
