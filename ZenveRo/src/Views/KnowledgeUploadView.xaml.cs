/*
 * Shows a dialog for choosing mails to upload as knowledge. OK counts the checked mails across all
 * accounts, refuses when there are none, and asks for confirmation showing the count before
 * accepting. Selecting a mail node previews its body. A numeric link target filters the list by
 * sent date.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using CytaNo;
using ZenveRo.ViewModels;
using ZenveRo.Function;
using CytaNo.Views;

namespace ZenveRo.Views
{
    partial class KnowledgeUploadView : BaseView
    {
        public readonly string HintUploadMailINotSelect;

        public readonly string HintUploadMailIConfirmation;

        public KnowledgeUploadViewModel DataContextViewModel;

        public KnowledgeUploadView(Window aParent = null) : base(aParent)
        {
            InitializeComponent();

            DataContextViewModel = new KnowledgeUploadViewModel();

            this.DataContext = DataContextViewModel;

            Feature = RibbonHelper.RibbonFeature.BtnKnowledgeUpload.ToString();

            ConfigControls = false;

            // Both labels use the feature name plus a suffix as their language key.
            OneMonthMail.Text = GlobalHelper.CurrentLang.GetXMLText(Feature + "OneMonthMail");
            OneYearMail.Text = GlobalHelper.CurrentLang.GetXMLText(Feature + "OneYearMail");

            ShowWindow = true;
        }

        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Counts the checked children of every account; for example, accounts with 3 and 2
            // checked give 5, and that number appears in the confirmation message.
            int aSelectedCount =
                DataContextViewModel.UploadMailList.SelectMany(account => account.CheckedChildrenIndexList).Count();
            if (aSelectedCount == 0)
            {
                await ShowMessageHandler("HintUploadMailINotSelect");

                return;
            }

            // Declining leaves the dialog open with DialogResult unset.
            if (!await ShowAgreeMessageHandler("HintUploadMailIConfirmation", false, MessageBoxButton.YesNo, aSelectedCount))
            {
                return;
            }

            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UploadMailList_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Only mail-type nodes update the preview, so selecting any other node keeps the
                // previous text; exceptions while reading the body are swallowed.
                if (e.NewValue is Models.UploadMailModel selectedItem && selectedItem.IsMailItemType)
                {
                    DataContextViewModel.PreviewText = selectedItem.MailItemBody;
                }
            }
            catch
            {
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link target is read as a number of months back. For example, a target of 3
                // becomes -3 and filters from three months before now, while a non-numeric target
                // does nothing.
                if (int.TryParse(e.Uri.ToString(), out int i))
                {
                    i = i * -1;

                    DataContextViewModel.FilterEmailFromSentOn(DateTime.Now.AddMonths(i));
                }
            }
            catch
            {
            }

            // The event is marked handled even when parsing fails, so it goes no further.
            e.Handled = true;
        }
    }
}
