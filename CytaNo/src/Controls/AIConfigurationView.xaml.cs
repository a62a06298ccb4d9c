/*
 * Code-behind for the AI settings view. It binds to the shared current AI configuration and, while
 * loaded, listens to that configuration's SetServiceProviderView event to show or hide a provider
 * description panel. The event passes the provider name as its sender, and the handler looks that
 * name up in the configuration's provider list.
 */
using CytaNo.Function;
using CytaNo.ViewModels;
using System;
using System.Linq;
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

        /// <summary>
        /// Feature is read null-safely, but the Loaded and Unloaded handlers use
        /// CurrentAIConfiguration directly, so it must be set before the view loads.
        /// </summary>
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

        /// <summary>
        /// Unsubscribing keeps the shared configuration from holding and calling this view after it
        /// leaves the tree; a later load subscribes again.
        /// </summary>
        private void AIConfigurationView_Unloaded(object sender, RoutedEventArgs e)
        {
            GlobalHelperBase.CurrentAIConfiguration.SetServiceProviderView -= SetServiceProviderView;
        }

        /// <summary>
        /// Runs on each provider change. ShowServiceProviderView is read on every call, so changing
        /// it takes effect at the next event. Exceptions are swallowed, leaving the panel text as
        /// it was.
        /// </summary>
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
                // A provider without its own pages (CustomAI) gets the local model's.
                var lProvider = lConfig.GetAIProviderList().FirstOrDefault(p => p.Name == lName)
                    ?? new AIConfigurationViewModel.AIProvider(lName, lConfig.LearnLocalAIAPIKeyUrl);
                ServiceProviderView.InitializeText(lProvider, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marking the event handled stops the hyperlink's own navigation once the window helper
        /// has opened the address.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            GlobalHelperBase.CurrentWindow.OpenURL(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
