/*
 * Holds the prompt list, preview text and search text for the prompt manager view, and builds a
 * registry path from the feature name. The constructor sets Feature before calling
 * InitializeConfig, because SetRegConfigPath appends Feature to the registry's window path.
 */
using GalaSoft.MvvmLight.Command;
using CytaNo.Function;
using CytaNo.Models;
using System.Collections.ObjectModel;
using System.Windows;

namespace CytaNo.ViewModels
{
    public class PromptManagerViewModel : AppViewModel, IRegistryBase
    {
        private ObservableCollection<PromptEntryModel> _PromptList;
        public ObservableCollection<PromptEntryModel> PromptList
        {
            get { return _PromptList; }
            set { Set("PromptList", ref _PromptList, value); }
        }

        private string _PreviewText;
        public string PreviewText
        {
            get => _PreviewText;
            set
            {
                // PreviewVisibility is derived from PreviewText, so it is notified only when the
                // text actually changes.
                if (Set("PreviewText", ref _PreviewText, value))
                {
                    RaisePropertyChanged(nameof(PreviewVisibility));
                }
            }
        }


        public Visibility PreviewVisibility => string.IsNullOrEmpty(PreviewText) ? Visibility.Collapsed : Visibility.Visible;

        public string SearchTip
        {
            // Example: with Feature set to "BtnPromptManager", the key looked up is
            // "BtnPromptManagerSearchTip".
            get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "SearchTip"); }
        }

        private string _TextToSearchValue;
        public string TextToSearchValue
        {
            get { return _TextToSearchValue; }
            set { Set("TextToSearchValue", ref _TextToSearchValue, value); }
        }

        public PromptManagerViewModel()
        {
            try
            {
                //Feature name registration
                Feature = "BtnPromptManager";

                //initial(load) config
                InitializeConfig();
            }
            catch {; }

        }

        public string RegConfigPath { get; set; }
        public void SetRegConfigPath()
        {
            // When no current registry exists, RegConfigPath keeps its previous value, which is
            // null at first.
            if (GlobalHelperBase.CurrentRegistry != null)
            {
                RegConfigPath = GlobalHelperBase.CurrentRegistry.RegistryWindowPath + Feature;
            }

        }

        public void InitializeConfig()
        {
            try
            {

                SetRegConfigPath();
            }
            catch
            {
            }
        }

        public void SaveConfig()
        {
        }


    }
}
