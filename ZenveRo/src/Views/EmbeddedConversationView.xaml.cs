/*
 * Shows a dialog listing conversation search results from the named database. Double-clicking a
 * row hands that row's SearchConversation to the view model for further detail.
 */
using AIService.Embedding;
using ZenveRo.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CytaNo.Views;
using ZenveRo.Function;

namespace ZenveRo.Views
{
    /// <summary>
    /// Interaction logic for EmbeddedConversationView.xaml
    /// </summary>
    internal partial class EmbeddedConversationView : BaseView
    {
        public EmbeddedConversationViewModel DataContextViewModel;

        public EmbeddedConversationView(List<SearchResult> aConversationList, string aDBName) : base(null)
        {
            InitializeComponent();

            DataContextViewModel = new EmbeddedConversationViewModel(aConversationList, aDBName);

            this.DataContext = DataContextViewModel;

            Feature = RibbonHelper.RibbonFeature.BtnEmbeddedConversation.ToString();

            ConfigControls = false;

            ShowWindow = true;
        }

        private void BtnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void List_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            System.Windows.Point point = e.GetPosition(dataGrid);

            // Walks up the visual tree from the element under the pointer to its enclosing
            // DataGridRow, so clicks on cell text or borders still resolve to the row. A click
            // outside any row reaches the root and does nothing.
            for (DependencyObject dep = dataGrid.InputHitTest(point) as DependencyObject;
                 dep != null;
                 dep = VisualTreeHelper.GetParent(dep))
            {
                if (dep is DataGridRow row)
                {
                    // Only the first row found is used, and a row whose item is not a
                    // SearchConversation is ignored.
                    if (!(row.DataContext is Models.SearchConversation searchConversation))
                    {
                        break;
                    }

                    DataContextViewModel.MoreCommandExecute(searchConversation);

                    break;
                }
            }
        }
    }
}
