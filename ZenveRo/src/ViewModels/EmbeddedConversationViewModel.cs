/*
 * Turns search results into a list of similar saved conversations and marks each one deleted when
 * no local store was opened or the store no longer holds its prompt. The view model also provides
 * commands to delete a conversation or to view it. Deleting asks the user to confirm, removes the
 * stored row that matches the prompt, and sets a static flag. Viewing shows the conversation's
 * display text in a dialog.
 */
using AIService.Embedding;
using GalaSoft.MvvmLight.Command;
using CytaNo.Models;
using CytaNo.ViewModels;
using ZenveRo.Function;
using static ZenveRo.Function.RibbonHelper;
using ZenveRo.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace ZenveRo.ViewModels
{
    internal class EmbeddedConversationViewModel : AppViewModel
    {
        public readonly string HintDeleteConversation;
        public readonly string HintCannotDeleteConversation;

        /// <summary>
        /// Reset to false by every new instance and set to true only after a row is actually
        /// removed, so it shows whether this view deleted anything.
        /// </summary>
        public static bool IsDeleteConversation;

        /// <summary>
        /// Stays null when DBName is null or empty or the store can't be opened; every item then
        /// starts out deleted and the delete command does nothing.
        /// </summary>
        private BaseVectorData VectorData;

        private ExtendedObservableCollection<SearchConversation> _ConversationList;
        public ExtendedObservableCollection<SearchConversation> ConversationList
        {
            get => _ConversationList;
            set => Set(ref _ConversationList, value);
        }

        public string Count { get => GlobalHelper.CurrentLang.FormatText(Feature + "Count", ConversationList.Count); }
        public string MoreToolTip { get => GlobalHelper.CurrentLang.GetXMLText(Feature + "MoreToolTip"); }
        public string DeleteToolTip { get => GlobalHelper.CurrentLang.GetXMLText(Feature + "DeleteToolTip"); }


        public string DBName { get; set; }

        public ICommand DeleteCommand { get; private set; }
        public ICommand MoreCommand { get; private set; }


        public EmbeddedConversationViewModel(List<SearchResult> aConversationList, string aDBName)
        {
            try
            {
                Feature = RibbonFeature.BtnEmbeddedConversation.ToString();
                IsDeleteConversation = false;
                DBName = aDBName;

                if (!string.IsNullOrEmpty(DBName))
                {
                    try
                    {
                        VectorData = new SQLiteVectorData(DBName, 0.5);
                    }
                    catch
                    { }
                }

                // Comparing with != true treats both a null store and a false lookup as deleted.
                List<SearchConversation> items = aConversationList.Select(result => new SearchConversation
                {
                    Prompt = result.Prompt,
                    Completion = result.Completion,
                    Similarity = result.Similarity,
                    Deleted = VectorData?.IsPromptExists(result.Prompt) != true
                }).ToList();
                ConversationList = new ExtendedObservableCollection<SearchConversation>(items);

                DeleteCommand = new RelayCommand<SearchConversation>(DeleteCommandExecute);
                MoreCommand = new RelayCommand<SearchConversation>(MoreCommandExecute);
            }
            catch
            { }
        }

        public async void DeleteCommandExecute(SearchConversation aSearchConversation)
        {
            try
            {
                // Stops unless the user agrees to the confirmation prompt.
                if (await ShowAgreeMessageAsync("HintDeleteConversation") == false)
                {
                    return;
                }

                if (VectorData != null)
                {
                    // When the row can't be removed, a hint is shown and the item is left
                    // unchanged.
                    if (!VectorData.DeleteRowByPrompt(aSearchConversation.Prompt))
                    {
                        await ShowMessageAsync("HintCannotDeleteConversation");
                    }
                    else
                    {
                        aSearchConversation.Deleted = true;
                        IsDeleteConversation = true;
                    }
                    // Runs whether or not the delete succeeded, so the item's display text matches
                    // its Deleted state.
                    aSearchConversation.RefreshDisplayContent();
                }
            }
            catch
            { }
        }

        public async void MoreCommandExecute(SearchConversation aSearchConversation)
        {
            try
            {
                // The dialog caption reuses the localized text of the "more" tooltip.
                await GlobalHelper.CurrentDialog.ShowMessageText(aSearchConversation.DisplayContent, aTitleText: MoreToolTip);
            }
            catch
            { }
        }
    }
}
