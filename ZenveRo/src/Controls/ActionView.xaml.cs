/*
 * Binds the view to the action view model held in GlobalHelper and marks it as the BtnAction
 * feature, with configuration controls off and the window shown.
 */
using ZenveRo.Function;
using ZenveRo.ViewModels;
using System.Windows.Controls;

namespace ZenveRo.Controls
{
    internal partial class ActionView
    {
        public ActionViewModel DataContextViewModel;
        public ActionView()
        {
            InitializeComponent();
            // The view model is read from GlobalHelper, not created here.
            DataContextViewModel = GlobalHelper.CurrentAction;
            DataContext = DataContextViewModel;
            //Init Configuration 
            Feature = RibbonHelper.RibbonFeature.BtnAction.ToString();
            ConfigControls = false;
            ShowWindow = true;
        }
    }
}
