/*
 * Shows the name, description, image and links of an AI action or an AI provider in one reusable
 * view, filled by calling one of the two InitializeText overloads after construction. The provider
 * overload also fills the extra label, the API key link and the small description, and can hide
 * the image. Link clicks go through Hyperlink_RequestNavigate to the window helper instead of the
 * default hyperlink navigation.
 */
using CytaNo.Function;
using CytaNo.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using static CytaNo.ViewModels.ActionBaseViewModel;

namespace CytaNo.Controls
{
    /// <summary>
    /// Interaction logic for AIActionView.xaml
    /// </summary>
    public partial class AIActionView : BaseControl
    {
        public readonly string HintActionStartTip;

        public readonly string HintActionLearnHowTo;

        public readonly string HintActionCreateAPIKey;

        public AIActionView()
        {
            InitializeComponent();
            // Turning off ConfigControls makes the base Loaded handler stop after translating
            // texts, so this view never loads or saves registry settings for its controls.
            ConfigControls = false;
        }

        public void InitializeText(AIActionBase action)
        {
            ActionName.Content = action.Name;
            ActionDescription.Text = action.Description;


            ActionUrlText.Text = GlobalHelperBase.CurrentLang.GetXMLText("HintActionLearnHowTo");
            // new Uri throws when Url is null or not an absolute URI, and the fields set above
            // stay changed.
            ActionUrl.NavigateUri = new Uri(action.Url);

            ActionImage.ContentTemplate = GlobalHelperBase.CurrentTheme.GetImageTemplate(action.Image32Name);
        }

        public void InitializeText(AIConfigurationViewModel.AIProvider aiProvider, bool aClearMargin = false)
        {
            // Name and alias are joined with no separator, e.g. "Model" and "-X" show as
            // "Model-X".
            ActionName.Content = aiProvider.Name + aiProvider.Alias;
            ActionDescription.Text = aiProvider.Description;

            ActionUrlText.Text = GlobalHelperBase.CurrentLang.GetXMLText("HintActionLearnHowTo");
            ActionUrl.NavigateUri = new Uri(aiProvider.Url);

            // Empty values are written back too, so a view reused for another provider does not
            // keep the previous provider's text.
            if (!string.IsNullOrEmpty(aiProvider.Extend))
            {
                this.Extend.Content = aiProvider.Extend;
            }
            else
            {
                this.Extend.Content = string.Empty;
            }

            if (!string.IsNullOrEmpty(aiProvider.CreateAPIKeyUrl))
            {
                ActionDescriptionUrlText.Text = GlobalHelperBase.CurrentLang.GetXMLText("HintActionCreateAPIKey");
                ActionDescriptionUrl.NavigateUri = new Uri(aiProvider.CreateAPIKeyUrl);
            }
            else
            {
                // Only the link text is cleared; the earlier NavigateUri stays, but with no
                // visible text to click.
                ActionDescriptionUrlText.Text = string.Empty;
            }

            if (!string.IsNullOrEmpty(aiProvider.SmallDescription))
            {
                this.SmallDescription.Text = aiProvider.SmallDescription;
                this.SmallDescription.Visibility = Visibility.Visible;
            }
            else
            {
                this.SmallDescription.Text = string.Empty;
                this.SmallDescription.Visibility = Visibility.Collapsed;
            }

            // With aClearMargin the image is collapsed and the header grid margin is zeroed, so
            // the text starts at the left edge.
            if (aClearMargin)
            {
                this.ActionImage.Visibility = Visibility.Collapsed;
                this.HeaderGrid.Margin = new Thickness(0, 0, 0, 0);
            }

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            GlobalHelperBase.CurrentWindow.OpenURL(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink's own navigation after the helper has
            // opened the URL.
            e.Handled = true;
        }
    }
}
