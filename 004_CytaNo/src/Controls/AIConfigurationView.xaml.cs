using AIService;
using CytaNo.Function;
using CytaNo.ViewModels;
using System;
using System.Windows;
using System.Windows.Navigation;

namespace CytaNo.Controls
{
    /// <summary>
    /// Interaction logic for AIConfigurationView.xaml
    /// </summary>
    public partial class AIConfigurationView : BaseControl
    {
        //是否显示所选服务商的介绍
        public bool ShowServiceProviderView { get; set; }

        public AIConfigurationView()
        {
            InitializeComponent();
            DataContext = GlobalHelperBase.CurrentAIConfiguration;
            Feature = GlobalHelperBase.CurrentAIConfiguration?.Feature;
            TextAndConfigControls = false;
            Loaded += AIConfigurationView_Loaded;
            Unloaded += AIConfigurationView_Unloaded;
        }

        private void AIConfigurationView_Loaded(object sender, RoutedEventArgs e)
        {
            GlobalHelperBase.CurrentAIConfiguration.SetServiceProviderView += SetServiceProviderView;
            SetServiceProviderView(GlobalHelperBase.CurrentAIConfiguration.ServiceName, EventArgs.Empty);
        }

        private void AIConfigurationView_Unloaded(object sender, RoutedEventArgs e)
        {
            GlobalHelperBase.CurrentAIConfiguration.SetServiceProviderView -= SetServiceProviderView;
        }

        private void SetServiceProviderView(object sender, EventArgs e)
        {
            try
            {
                ServiceProviderView.Visibility = ShowServiceProviderView ? Visibility.Visible : Visibility.Collapsed;
                if (!ShowServiceProviderView)
                {
                    return;
                }

                var lConfig = GlobalHelperBase.CurrentAIConfiguration;
                string lName = sender as string;
                string lLearnUrl;
                switch (lName)
                {
                    case nameof(AIServerType.OpenAI):
                        lLearnUrl = lConfig.LearnOpenAIAPIKeyUrl;
                        break;
                    case nameof(AIServerType.GoogleAI):
                        lLearnUrl = lConfig.LearnGoogleAIAPIKeyUrl;
                        break;
                    case nameof(AIServerType.AzureAI):
                        lLearnUrl = lConfig.CreateAzureAPIKeyUrl;
                        break;
                    case nameof(AIServerType.DashScopeAI):
                        lLearnUrl = lConfig.LearnDashScopeAIAPIKeyUrl;
                        break;
                    case nameof(AIServerType.BaiduAI):
                        lLearnUrl = lConfig.LearnBaiduAIAPIKeyUrl;
                        break;
                    case nameof(AIServerType.ZhipuAI):
                        lLearnUrl = lConfig.LearnZhipuAIAPIKeyUrl;
                        break;
                    case nameof(AIServerType.SenseNovaAI):
                        lLearnUrl = lConfig.LearnSenseNovaAIAPIKeyUrl;
                        break;
                    default:
                        lLearnUrl = lConfig.LearnLocalAIAPIKeyUrl;
                        break;
                }
                string lCreateUrl = lLearnUrl == lConfig.HyperlinkUri ? string.Empty : lConfig.HyperlinkUri;
                ServiceProviderView.InitializeText(new AIConfigurationViewModel.AIProvider(lName, lLearnUrl, lCreateUrl), true);
            }
            catch
            {
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            GlobalHelperBase.CurrentWindow.OpenURL(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
