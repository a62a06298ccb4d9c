/*
 * Displays the knowledge panel bound to the knowledge view model shared through GlobalHelper, so
 * every instance reads and changes the same state.
 */
using CytaNo.Controls;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;
using Microsoft.Office.Interop.Outlook;
using System.Net.WebSockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using RadioButton = System.Windows.Controls.RadioButton;

namespace ZenveRo.Controls
{
    /// <summary>
    /// KnowledgeView.xaml 的交互逻辑
    /// </summary>
    internal partial class KnowledgeView : BaseControl
    {
        public KnowledgeViewModel DataContextViewModel;

        public KnowledgeView()
        {
            InitializeComponent();

            // This is the shared instance, not a new one, so changes made here appear wherever
            // CurrentKnowledge is used.
            DataContextViewModel = GlobalHelper.CurrentKnowledge;

            DataContext = DataContextViewModel;

            Feature = RibbonHelper.RibbonFeature.BtnKnowledge.ToString();

            // The upload mail count is refreshed each time a view is constructed.
            DataContextViewModel.UpdateUploadMailCountWithPython();

            ConfigControls = false;

            ShowWindow = true;
        }
    }
}
