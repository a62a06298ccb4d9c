/*
 * Shows the AI settings dialog as a hamburger menu whose visible page follows the view model's
 * SettingIndex. The constructor loads knowledge and action data into the view model, sets the
 * start page, and then listens for index changes so that each later change redraws the page. Save
 * validates the AI configuration first and, on failure, sends the user back to page 0. Cancel
 * re-initializes the configuration before closing.
 */
using System.Windows;
using ZenveRo.Function;
using ZenveRo.ViewModels;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using CytaNo.Views;

namespace ZenveRo.Views
{
    partial class AISettingView : BaseView
    {
        public AISettingViewModel DataContextViewModel;

        /// <summary>
        /// The default of -1 keeps the view model's own starting index; any other value must name a
        /// menu item in SettingList.ItemsSource.
        /// </summary>
        public AISettingView(int aSettingIndex = -1) : base(null)
        {
            InitializeComponent();

            AIConfigurationContent.ShowServiceProviderView = true;

            DataContextViewModel = new AISettingViewModel();

            this.DataContext = DataContextViewModel;

            Feature = RibbonHelper.RibbonFeature.BtnAISetting.ToString();

            ConfigControls = false;

            AIConfiguration.Label = GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.BtnAIConfiguration.ToString());

            Knowledge.Label = GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.BtnKnowledge.ToString());

            Action.Label = GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.BtnAction.ToString());

            GlobalHelper.CurrentKnowledge.LoadMainDataContext(DataContextViewModel, this);

            GlobalHelper.CurrentAction.LoadMainDataContext(DataContextViewModel);

            if (aSettingIndex != -1)
            {
                DataContextViewModel.SettingIndex = aSettingIndex;
            }

            // The handler is attached after the start index is assigned, so that assignment
            // triggers nothing; the explicit call below draws the first page.
            DataContextViewModel.PropertyChanged += DataContextViewModel_PropertyChanged;

            ShowSettingPage();

            ShowWindow = true;
        }

        private async void BtnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each failed check sets SettingIndex to 0, which raises PropertyChanged and switches
            // to the first page instead of saving.
            if (!GlobalHelper.CurrentAIConfiguration.CheckAIServer(GlobalHelper.CurrentAIConfiguration.ServiceName))
            {
                await ShowMessageHandler("HintAIConfigurationError");

                DataContextViewModel.SettingIndex = 0;

                return;
            }

            if (!GlobalHelper.CurrentAIConfiguration.CheckCustomAIRequired)
            {
                await ShowMessageHandler("HintRegistrationRequiredForCustomAI");

                DataContextViewModel.SettingIndex = 0;

                return;
            }

            DataContextViewModel.SaveConfig();

            // Setting DialogResult closes the dialog as accepted, but only after SaveConfig has
            // run.
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is saved on this path; the view-model configuration is reset before the
            // window closes.
            DataContextViewModel.InitializeConfig();

            this.Close();
        }

        private void DataContextViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AISettingViewModel.SettingIndex))
            {
                ShowSettingPage();
            }
        }

        private void SettingList_ItemInvoked(object sender, HamburgerMenuItemInvokedEventArgs args)
        {
            // Setting SettingIndex fires PropertyChanged, which calls ShowSettingPage; the line
            // below then sets Content to the invoked item again.
            DataContextViewModel.SettingIndex = ((System.Collections.IList)SettingList.ItemsSource).IndexOf(args.InvokedItem);

            SettingList.Content = args.InvokedItem;
        }

        private void ShowSettingPage()
        {
            SettingList.SelectedIndex = DataContextViewModel.SettingIndex;

            // Content is looked up by the same index, so the selected menu entry and the shown
            // page always match.
            SettingList.Content = ((System.Collections.IList)SettingList.ItemsSource)[DataContextViewModel.SettingIndex];
        }
    }
}
