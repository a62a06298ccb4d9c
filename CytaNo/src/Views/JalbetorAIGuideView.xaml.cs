/*
 * Shows a guide dialog that steps through pages of AI setup. Page visibility, the back and next
 * commands and the OK button's enabled state are all bound to a JalbetorAIGuideViewModel. The
 * constructor wires those bindings and embeds an AIConfigurationView. InitializeText then hands
 * the caller's action list to the view model, fills up to four action previews and fills the
 * provider views from the current AI configuration.
 */
#region

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using CytaNo.Controls;
using CytaNo.Function;
using CytaNo.ViewModels;
using static CytaNo.ViewModels.ActionBaseViewModel;

#endregion

namespace CytaNo.Views;

/// <summary>
///     JalbetorAIGuideView.xaml 的交互逻辑
/// </summary>
public partial class JalbetorAIGuideView : BaseView
{
    //配置
    public JalbetorAIGuideViewModel DataContextViewModel;

    public JalbetorAIGuideView(ObservableCollection<AIActionBase> actionList) : base(null)
    {
        InitializeComponent();

        DataContextViewModel = new JalbetorAIGuideViewModel();
        DataContext = DataContextViewModel;

        Feature = "BtnJalbetorAIGuide";
        ConfigControls = false;

        // These bindings name no source, so they resolve against DataContext, which is why the
        // view model is assigned before them.
        CandoBody.SetBinding(VisibilityProperty, new Binding("CandoBodyVisibility"));
        TermsOfUseBody.SetBinding(VisibilityProperty, new Binding("TermsOfUseBodyVisibility"));
        ConfigurationBody.SetBinding(VisibilityProperty, new Binding("ConfigurationBodyVisibility"));
        ConfigurationBody.Children.Add(new AIConfigurationView());
        // The four provider views share one flag, so they appear or hide together.
        foreach (var view in new[] { DashScopeAI, BaiduAI, ZhipuAI, SenseNovaAI })
        {
            view.SetBinding(VisibilityProperty, new Binding("DisplayChineseAIServer"));
        }
        BtnBack.SetBinding(System.Windows.Controls.Button.CommandProperty, new Binding("PreviousStepCommand"));
        BtnNext.SetBinding(System.Windows.Controls.Button.CommandProperty, new Binding("NextStepCommand"));
        BtnOK.SetBinding(IsEnabledProperty, new Binding("OkButtonEnable"));

        ShowWindow = true;

        InitializeText(actionList);
    }

    private void BtnOK_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes a modally shown window and makes ShowDialog return true.
        DialogResult = true;
    }

    public void InitializeText(ObservableCollection<AIActionBase> actionList)
    {
        // Any exception here, such as a provider list longer than the eight views, is swallowed so
        // that the window still opens; views not yet reached keep their markup state.
        try
        {
            DataContextViewModel.AIActionList = actionList;

            var actionViews = new[] { action1, action2, action3, action4 };

            // There are only four preview slots. With two actions, action1 and action2 show them
            // while action3 and action4 collapse; actions past the fourth are not shown.
            for (var i = 0; i < actionViews.Length; i++)
            {
                var view = actionViews[i];

                if (i >= actionList.Count)
                {
                    view.Visibility = Visibility.Collapsed;
                }
                else
                {
                    view.Visibility = Visibility.Visible;

                    var actionModel = actionList[i];
                    view.InitializeText(actionModel);
                }
            }

            // Views are paired with providers by position, so GetAIProviderList must return
            // providers in this same order.
            var actionViewList = new[] { OpenAI, GoogleAI, LocalAI, AzureAI, DashScopeAI, BaiduAI, ZhipuAI, SenseNovaAI };

            var providerList = GlobalHelperBase.CurrentAIConfiguration.GetAIProviderList();

            for (var i = 0; i < providerList.Length; i++)
            {
                var view = actionViewList[i];
                var provider = providerList[i];

                view.InitializeText(provider, false);
                // LocalAI is still initialized with its provider but is then collapsed, so this
                // guide does not show it.
                if (view == LocalAI)
                {
                    view.Visibility = Visibility.Collapsed;
                }
            }
        }
        catch
        {
        }
    }
}
