/*
 * Holds one tab's header, content, data template and close-button flag. Each of these raises
 * change notifications through Set, so updates refresh bound views. TemplateDataContext is a plain
 * property whose changes are not announced. The close button starts enabled.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace CytaNo.ViewModels
{
    public class TabItemViewModel : ViewModelBase
    {
        private string _Header;
        public string Header { get { return _Header; } set { Set("Header", ref _Header, value); } }

        private object _Content;
        public object Content { get { return _Content; } set { Set("Content", ref _Content, value); } }

        private DataTemplate _ContentTemplate;
        public DataTemplate ContentTemplate { get { return _ContentTemplate; } set { Set("ContentTemplate", ref _ContentTemplate, value); } }

        public object TemplateDataContext { get; set; }

        private bool _IsCloseButtonEnabled = true;
        public bool IsCloseButtonEnabled { get { return _IsCloseButtonEnabled; } set { Set("IsCloseButtonEnabled", ref _IsCloseButtonEnabled, value); } }

        public TabItemViewModel()
        {
        }
    }
}
