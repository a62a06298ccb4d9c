/*
 * View model for the mail action pane. It lets the user pick an AI action from the global action
 * list (for example Reply, Polish, Summary or Translate) and takes text from the current Outlook
 * mail or the Word selection. It streams the model's answer into AnswerValue, and the answer can
 * then be inserted, copied or regenerated. ChatCommandExecute builds the message, prefix and
 * history for the chosen action type and hands them to ChatWithPython; that method owns the
 * CancellationTokenSource the same command uses to stop a run. Each finished run is stored under a
 * key made of action name and mail EntryID, kept in recency order and written as one JSON line per
 * entry, so switching action or mail can restore a cached answer. Settings changes come back
 * through RunAISettingAfter, which resyncs model and language with SkipAIConfigurationSave raised
 * so the sync is not saved again.
 */
using AIService;
using AIService.Action;
using AIService.Chat;
using AIService.Embedding;
using GalaSoft.MvvmLight.Command;
using CytaNo.ViewModels;
using ZenveRo.Function;
using ZenveRo.Views;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Window = System.Windows.Window;

namespace ZenveRo.ViewModels
{
    internal class AIMailActionViewModel : FeatureViewModel, IRegistryBase
    {
        #region 变量
        public bool IsExpanded => ControlVisibility == Visibility.Visible;
        public bool IsExpanderVisibility => ExpanderVisibility == Visibility.Visible;
        public string TitleText => GlobalHelper.CurrentLang.GetXMLText(Feature, true);
        public string HelpToolTip => GlobalHelper.CurrentLang.FormatText("HelpToolTip", TitleText);
        /// <summary>
        /// True only while no chat is running; RunChat's setter raises the change notice for it, so
        /// bound controls follow each start and stop.
        /// </summary>
        public bool ControlEnabled => !RunChat;
        private bool _AllowSelected = true;
        private Visibility _ControlVisibility = Visibility.Visible;
        public Visibility ControlVisibility
        {
            get { return _ControlVisibility; }
            set { Set(ref _ControlVisibility, value); }
        }

        private Visibility _ExpanderVisibility = Visibility.Collapsed;
        public Visibility ExpanderVisibility
        {
            get { return _ExpanderVisibility; }
            set { Set(ref _ExpanderVisibility, value); }
        }

        private string _ArrowImageName = "LeftArrow";
        public string ArrowImageName
        {
            get { return _ArrowImageName; }
            set { Set(ref _ArrowImageName, value); }
        }

        private bool _RunChat = false;
        public bool RunChat
        {
            get { return _RunChat; }
            set
            {
                // Set returns false for an equal value, so the dependent properties are
                // re-announced only on a real change between idle and running.
                if (Set(ref _RunChat, value))
                {
                    RaisePropertyChanged("ChatImageName");
                    RaisePropertyChanged("ChatText");
                    RaisePropertyChanged("AnswerBorderBrush");
                    RaisePropertyChanged("ControlEnabled");
                }
            }
        }
        /// <summary>
        /// The icon key follows RunChat, so the single ChatCommand button works as both start and
        /// stop.
        /// </summary>
        public string ChatImageName
        {
            get
            {
                if (RunChat)
                    return "Stop";
                else
                    return "Start";
            }
        }
        /// <summary>
        /// Looks up the localized label under the feature name with Stop or Start appended,
        /// matching the current state of RunChat.
        /// </summary>
        public string ChatText
        {
            get
            {
                if (RunChat)
                    return GlobalHelper.CurrentLang.GetXMLText(Feature + "Stop");
                else
                    return GlobalHelper.CurrentLang.GetXMLText(Feature + "Start");
            }
        }

        private bool _ChatEnabled = true;
        public bool ChatEnabled
        {
            get { return _ChatEnabled; }
            set { Set(ref _ChatEnabled, value); }
        }

        private string _AnswerValue = string.Empty;
        public string AnswerValue
        {
            get { return _AnswerValue; }
            set { Set(ref _AnswerValue, value); }
        }

        public FontWeight _AnswerFontWeight = FontWeights.Normal;
        public FontWeight AnswerFontWeight
        {
            get { return _AnswerFontWeight; }
            set { Set(ref _AnswerFontWeight, value); }
        }

        /// <summary>
        /// The answer with carriage returns and line feeds removed from both ends. The empty check
        /// in InsertCommandExecute, the insert itself and the reply insertion in ChatWithPython all
        /// use this form, so an answer made only of line breaks counts as empty.
        /// </summary>
        public string InsertAnswerValue => AnswerValue.Trim(GlobalHelper.CurrentString.CharCarriageReturn, GlobalHelper.CurrentString.CharNewLine);
        public readonly string PythonConnect;
        public readonly string PythonChat;
        public readonly string SendMessage;
        public readonly string LanguagePrefix;
        public readonly string History;
        /// <summary>
        /// Gray while idle, the theme accent while a chat streams; RunChat's setter re-raises this
        /// property.
        /// </summary>
        public Brush AnswerBorderBrush
        {
            get
            {
                if (!RunChat)
                    return Brushes.Gray;
                return GlobalHelper.CurrentTheme.ThemeAccent;
            }
        }

        private string _ModelText = string.Empty;
        public string ModelText
        {
            get { return _ModelText; }
            set
            {
                // A changed model ID is saved only when it equals the ModelID of an entry in
                // ModelList; unknown text changes the display but writes nothing.
                // SkipAIConfigurationSave stops the save while RunAISettingAfter copies the stored
                // model name in.
                if (Set(ref _ModelText, value))
                {
                    if (SkipAIConfigurationSave) return;

                    AIService.Models.Model selectedModel = null;
                    foreach (AIService.Models.Model model in ModelList)
                    {
                        if (model.ModelID == _ModelText)
                        {
                            selectedModel = model;
                            break;
                        }
                    }
                    if (selectedModel != null)
                    {
                        GlobalHelper.CurrentAIConfiguration.SaveConfig(selectedModel);
                    }
                }
            }
        }
        public System.ComponentModel.ICollectionView ModelList => GlobalHelper.CurrentAIConfiguration.ModelNameList;
        public double ModelWidth => GlobalHelper.CurrentAIConfiguration.ModelWidth;
        public string ModelToolTip => GlobalHelper.CurrentLang.FormatText(Feature + "ModelToolTip", Action.Tag);

        private int _LanguageIndex = 0;
        public int LanguageIndex
        {
            get { return _LanguageIndex; }
            set
            {
                // On a real change the index is written into the current Action and the action
                // configuration is saved, unless RunAISettingAfter is syncing with
                // SkipAIConfigurationSave set.
                if (Set(ref _LanguageIndex, value))
                {
                    if (SkipAIConfigurationSave) return;

                    Action.LanguageIndex = _LanguageIndex;
                    GlobalHelper.CurrentAction.SaveConfig();
                }
            }
        }
        public List<string> LanguageList => GlobalHelper.CurrentAction.LanguageList;

        /// <summary>
        /// The target language picker is shown only for Reply and Translate actions, the two types
        /// whose prompt carries the language prefix.
        /// </summary>
        public Visibility LanguageVisibility
        {
            get
            {
                if (!ReplyAction && !TranslateAction)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public string LanguageToolTip => GlobalHelper.CurrentLang.FormatText(Feature + "LanguageToolTip", Action.Tag);
        /// <summary>
        /// Index 0 falls back to the native title of the current UI language; any other index is
        /// read straight from LanguageList, so index 2 yields LanguageList[2]. The result fills the
        /// language prefix built in ChatCommandExecute.
        /// </summary>
        public string LanguageNativeTitle
        {
            get
            {
                if (LanguageIndex != 0)
                {
                    return LanguageList[LanguageIndex];
                }
                return GlobalHelper.CurrentLang.CurrentLanguageInfo.NativeTitle;
            }
        }

        private bool _AnimationActive = false;
        public bool AnimationActive
        {
            get { return _AnimationActive; }
            set { Set(ref _AnimationActive, value); }
        }

        private bool _ScrollToEnd = false;
        public bool ScrollToEnd
        {
            get { return _ScrollToEnd; }
            set { Set(ref _ScrollToEnd, value); }
        }

        /// <summary>
        /// Shown after a successful run or a restored history entry and collapsed when a new run
        /// starts. Its change also switches ActionTagTip between the tag hint and the
        /// incorrect-result hint.
        /// </summary>
        private Visibility _HandleVisibility = Visibility.Collapsed;
        public Visibility HandleVisibility
        {
            get
            {
                return _HandleVisibility;
            }
            set
            {
                if (Set(ref _HandleVisibility, value))
                {
                    RaisePropertyChanged("ActionTagTip");
                }
            }
        }

        private string _CopyImageName = "Clipboard";
        public string CopyImageName
        {
            get { return _CopyImageName; }
            set { Set(ref _CopyImageName, value); }
        }

        public string CopyToolTip => GlobalHelper.CurrentLang.GetXMLText(Feature + "CopyToolTip");
        public string RegenerationToolTip => GlobalHelper.CurrentLang.GetXMLText(Feature + "RegenerationToolTip");
        public string EmbeddedToolTip => GlobalHelper.CurrentLang.GetXMLText(Feature + "EmbeddedToolTip");
        public string OptionToolTip => GlobalHelper.CurrentLang.GetXMLText(Feature + "OptionToolTip");

        /// <summary>
        /// Options are hidden until the AI configuration allows running AI.
        /// </summary>
        public Visibility OptionVisibility
        {
            get
            {
                if (!GlobalHelper.CurrentAIConfiguration.AllowRunAI)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// The knowledge button needs both a Reply action and a usable AI configuration;
        /// ActionIndex and RunAISettingAfter re-raise it when either side can change.
        /// </summary>
        public Visibility KnowledgeVisibility
        {
            get
            {
                if (!ReplyAction || !GlobalHelper.CurrentAIConfiguration.AllowRunAI)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public string InsertText => GlobalHelper.CurrentLang.GetXMLText("BtnInsert");
        public readonly string HintAIMailActionLoadPythonFail;
        public readonly string HintAIMailActionMailIsEmpty;
        public readonly string HintAIMailActionAnswerIsEmpty;
        public readonly string HintAIMailActionInsertError;
        public readonly string HintAIMailActionHistoryMailPrompt;
        public readonly string HintAIMailActionEmbeddingPrompt;
        /// <summary>
        /// Set in the constructor by plain concatenation of ApplicationDataPath and
        /// HistoryAIMailActionName, so any path separator has to come from ApplicationDataPath.
        /// </summary>
        private string HistoryAIMailActionFullName;
        public readonly string HistoryAIMailActionName = "History_AIMailAction.txt";
        /// <summary>
        /// Maps a compact JSON key of action name and EntryID to the last recorded run for that
        /// pair. HistoryActionDetailsJSONList holds the same keys oldest first, and that order
        /// drives trimming and the line order of the history file.
        /// </summary>
        private Dictionary<string, ActionDetails> HistoryActionDetailsJSONDic;
        private List<string> HistoryActionDetailsJSONList;
        private List<SearchResult> _EmbeddedConversationList = null;
        public List<SearchResult> EmbeddedConversationList
        {
            get
            {
                return _EmbeddedConversationList;
            }
            set
            {
                // Changing the list also re-announces EmbeddedVisibility, which depends on it.
                if (Set(ref _EmbeddedConversationList, value))
                {
                    RaisePropertyChanged("EmbeddedVisibility");
                }
            }
        }
        public Visibility EmbeddedVisibility
        {
            get
            {
                // Hidden for both a null list and an empty one, so a run that used no stored
                // conversations shows no button.
                if (EmbeddedConversationList == null || EmbeddedConversationList.Count <= 0)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public string EmbeddingDBName { get; set; }
        /// <summary>
        /// Created at the start of each ChatWithPython run and reset to null by StopChatDispose.
        /// While it is set, ChatCommandExecute can cancel the running stream through it.
        /// </summary>
        private CancellationTokenSource StopChat;
        /// <summary>
        /// Inputs and answer of the last saved or restored run. RegenerationCommandExecute resends
        /// exactly these values; DisplayHistoryActionDetails may reset it to null.
        /// </summary>
        public ActionDetails CurrentActionDetails = null;
        /// <summary>
        /// Raised only around programmatic syncs, so the ModelText and LanguageIndex setters update
        /// the UI without saving values that were just read from configuration.
        /// </summary>
        public bool SkipAIConfigurationSave = false;
        public readonly string HintActionTagTip;
        public readonly string HintActionIncorrectTip;
        public readonly string HintRegenerationEmail;
        #endregion


        public event Action<int> TabSelectionChanged;


        #region Action
        public readonly string BtnInsert;
        public readonly string OutlookReply = "Reply";
        private int _ActionIndex = 0;
        public int ActionIndex
        {
            get
            {
                return _ActionIndex;
            }
            set
            {
                // Changing the action re-announces every property that depends on Action and
                // reloads LanguageIndex from the new action. It then calls AutoFillEmailBody to
                // restore a cached answer for the open mail under that action, if one exists.
                if (Set(ref _ActionIndex, value))
                {
                    RaisePropertyChanged("ReplyVisibility");
                    RaisePropertyChanged("KnowledgeVisibility");
                    RaisePropertyChanged("InsertVisibility");
                    RaisePropertyChanged("LanguageVisibility");
                    RaisePropertyChanged("ChatImageName");
                    RaisePropertyChanged("ChatText");
                    RaisePropertyChanged("ActionTagTip");

                    RaisePropertyChanged("ActionTitle");
                    RaisePropertyChanged("LanguageToolTip");
                    LanguageIndex = Action.LanguageIndex;
                    AutoFillEmailBody();
                }
            }
        }
        public string ActionTitle => Action.Name;

        private string _TitleSelectedText = "";
        public string TitleSelectedText
        {
            get { return _TitleSelectedText; }
            set { Set(ref _TitleSelectedText, value); }
        }
        public Visibility ReplyVisibility
        {
            get
            {
                if (!ReplyAction)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility InsertVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds a lower-case file name from the action name and the configured AI service type.
        /// For example, actionName "Reply" with a service type whose name is T gives
        /// "reply_t_embedding.db", so each action and service pair gets its own database.
        /// </summary>
        public static string AIMailActionEmbeddingDBName(string actionName)
        {
            AIService.AIServerType aiType = GlobalHelper.CurrentAIConfiguration.AIServiceType;
            string embeddingDBName = actionName.ToLower() + "_" + aiType.ToString().ToLower() + "_embedding.db";
            return embeddingDBName;
        }
        /// <summary>
        /// Builds a new collection of action names on every read, so raising TitleList hands the
        /// view a fresh list. Returns null while the global action list is not loaded.
        /// </summary>
        public ObservableCollection<string> TitleList
        {
            get
            {
                if (GlobalHelper.CurrentAction.ActionList == null)
                    return null;
                var titles = GlobalHelper.CurrentAction.ActionList.Select(action => action.Name);
                return new ObservableCollection<string>(titles);
            }
        }
        /// <summary>
        /// Indexes the global ActionList with ActionIndex, so ActionIndex has to stay within that
        /// list. Nearly every action-dependent property and the chat code read the action through
        /// here.
        /// </summary>
        public ActionViewModel.AIAction Action => GlobalHelper.CurrentAction.ActionList[ActionIndex];
        public bool ReplyAction => Action.Type == ActionViewModel.AIActionType.Reply;
        public bool TranslateAction => Action.Type == ActionViewModel.AIActionType.Translate;

        /// <summary>
        /// While no result handle is shown, this is the hint formatted with the action tag; once a
        /// result is visible it becomes the incorrect-result hint.
        /// </summary>
        public string ActionTagTip
        {
            get
            {
                if (HandleVisibility != Visibility.Visible)
                    return GlobalHelper.CurrentLang.FormatText("HintActionTagTip", Action.Tag);
                return GlobalHelper.CurrentLang.GetXMLText("HintActionIncorrectTip");
            }
        }
        #endregion
        #region Command
        public ICommand AISettingCommand { get; private set; }
        public ICommand KnowledgeCommand { get; private set; }
        public ICommand ChatCommand { get; private set; }
        public ICommand InsertCommand { get; private set; }
        public ICommand EmbeddedCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand RegenerationCommand { get; private set; }
        public ICommand OptionCommand { get; private set; }

        /// <summary>
        /// Order matters here. The history path and both containers are set before
        /// SetHistoryActionDetailsInfo loads the file, and RunAISettingAfter runs last so the
        /// pickers show stored settings. Any exception is swallowed, leaving the instance only
        /// partly set up.
        /// </summary>
        public AIMailActionViewModel()
        {
            try
            {
                Feature = RibbonHelper.RibbonFeature.tbtnAIMailAction.ToString();
                AISettingCommand = new RelayCommand(AISettingCommandExecute);
                KnowledgeCommand = new RelayCommand(KnowledgeCommandExecute);
                InsertCommand = new RelayCommand(InsertCommandExecute);
                EmbeddedCommand = new RelayCommand(EmbeddedCommandExecute);
                ChatCommand = new RelayCommand(ChatCommandExecute);
                CopyCommand = new RelayCommand(CopyCommandExecute);
                RegenerationCommand = new RelayCommand(RegenerationCommandExecute);
                OptionCommand = new RelayCommand(OptionCommandExecute);

                HistoryAIMailActionFullName = GlobalHelper.CurrentOutlook.ApplicationDataPath + HistoryAIMailActionName;
                HistoryActionDetailsJSONDic = new Dictionary<string, ActionDetails>();
                HistoryActionDetailsJSONList = new List<string>();
                SetHistoryActionDetailsInfo();

                InitializeConfig();

                RunAISettingAfter();

            }
            catch
            {

            }
        }
        /// <summary>
        /// With aOnlyUpdateSetting true, only the model and language pickers are resynced.
        /// Otherwise the localized texts are re-announced, the language list and action texts are
        /// reloaded, and the settings are resynced as well.
        /// </summary>
        public void UpdateText(bool aOnlyUpdateSetting)
        {
            if (aOnlyUpdateSetting)
            {
                RunAISettingAfter();
                return;
            }
            RaisePropertyChanged("ChatText");
            RaisePropertyChanged("ActionTagTip");

            RaisePropertyChanged("CopyToolTip");
            RaisePropertyChanged("RegenerationToolTip");
            RaisePropertyChanged("OptionToolTip");

            RaisePropertyChanged("InsertText");
            RaisePropertyChanged("ModelToolTip");
            RaisePropertyChanged("LanguageToolTip");
            GlobalHelper.CurrentAction.LoadLanguageList();
            RaisePropertyChanged("LanguageList");
            RunAISettingAfter();

            GlobalHelper.CurrentAction.InitializeActionText();
            // The selected index is captured before TitleList is re-raised and assigned back
            // afterwards, so the chosen action survives the rebuilt list. If the binding moved the
            // index in between, the reassignment runs the ActionIndex setter again and refreshes
            // its dependents.
            int titleIndex = ActionIndex;
            RaisePropertyChanged("TitleList");
            ActionIndex = titleIndex;
            RaisePropertyChanged("ActionTitle");
        }
        /// <summary>
        /// Called after every settings dialog and at construction to pull stored configuration into
        /// the pane.
        /// </summary>
        public void RunAISettingAfter()
        {
            RaisePropertyChanged("ModelList");

            // The flag must be raised before and cleared after these two assignments. Otherwise
            // the setters would save the values they just read, or later user choices would be
            // skipped.
            SkipAIConfigurationSave = true;
            ModelText = GlobalHelper.CurrentAIConfiguration.ModelName;
            LanguageIndex = Action.LanguageIndex;
            SkipAIConfigurationSave = false;

            RaisePropertyChanged("KnowledgeVisibility");
            RaisePropertyChanged("OptionVisibility");
        }
        /// <summary>
        /// Opens the AI settings dialog, then pulls any changed model, language and visibility
        /// state back into the pane.
        /// </summary>
        public void AISettingCommandExecute()
        {
            AISettingViewModel.RunAISetting();
            RunAISettingAfter();
        }
        /// <summary>
        /// Opens the settings dialog with argument 2 and resyncs afterwards, in the same way as
        /// AISettingCommandExecute.
        /// </summary>
        public async void KnowledgeCommandExecute()
        {
            AISettingViewModel.RunAISetting(2);
            RunAISettingAfter();
        }
        public async void ReplyCommandExecute1()
        {
            string selctionHtmlText = await GlobalHelper.CurrentWord.GetSelectionHtmlText();
            string modifiedAnswer = InsertAnswerValue;
            modifiedAnswer = GlobalHelper.CurrentWord.ReplaceHtmlBodyContent(selctionHtmlText, modifiedAnswer);

            await GlobalHelper.CurrentWord.SelectionInsertHtmlText(modifiedAnswer);
        }
        /// <summary>
        /// Starts a run when idle and stops it when running. Exceptions anywhere in the command are
        /// swallowed, so a failure simply leaves the pane as it was.
        /// </summary>
        public async void ChatCommandExecute()
        {
            try
            {
                // When AI is not yet usable, the configuration check runs first. A failed check
                // ends the command; a passed one resyncs the pickers before continuing.
                if (!GlobalHelper.CurrentAIConfiguration.AllowRunAI)
                {
                    bool result = await AISettingViewModel.CheckAIConfigurationInitialize();
                    if (!result)
                        return;
                    RunAISettingAfter();
                }
                if (!RunChat)
                {
                    // The flag passed to CheckOllama is true only for Reply actions; a false
                    // result from the check aborts the run.
                    bool pythonRun = ReplyAction;
                    bool result = await GlobalHelper.CurrentAIConfiguration.CheckOllama(true, pythonRun, true, false);
                    if (!result)
                        return;

                    // A run needs an open mail with a non-blank body; otherwise a hint dialog is
                    // shown and nothing is sent.
                    Microsoft.Office.Interop.Outlook.MailItem mailItem = GlobalHelper.CurrentOutlook.GetCurrentMailItem();
                    string aCurrentMessage = mailItem?.Body;
                    if (mailItem == null || string.IsNullOrWhiteSpace(aCurrentMessage))
                    {
                        await GlobalHelper.CurrentDialog.ShowMessage("HintAIMailActionMailIsEmpty", null, TitleText);
                        return;
                    }
                    string aEntryID = mailItem?.EntryID;
                    string aPrefixMessage = String.Empty;
                    string sendToOtherMessage = String.Empty;
                    List<ChatMessage> aHistoryMessageList = null;
                    // Formatted from the target language's native title and the action tag; used
                    // only by the Reply and Translate branches below.
                    string languagePrefix = GlobalHelper.CurrentLang.FormatText(Feature + "LanguagePrefix", LanguageNativeTitle,Action.Tag);
                    // For Reply, the body is split into the newest message, segment 0, and the
                    // earlier quoted ones. The newest becomes the message and the rest the
                    // history. The prefix adds a line naming sender, recipients and subject after
                    // the language line. A body split into three segments sends segment 0 with a
                    // two-item history.
                    if (Action.Type == ActionViewModel.AIActionType.Reply)
                    {
                        string subject = mailItem.Subject;
                        string senderName = mailItem.SenderName;
                        string receiverNames = string.Join(", ", mailItem.Recipients.Cast<Microsoft.Office.Interop.Outlook.Recipient>().Select(r => r.Name));
                        var historyMessageList = GetMessageListFromMail(aCurrentMessage);
                        string sendMessage = GlobalHelper.CurrentLang.FormatText(Feature + "SendMessage", senderName, receiverNames, subject);
                        aPrefixMessage =  languagePrefix + GlobalHelper.CurrentString.NewLine + sendMessage + GlobalHelper.CurrentString.NewLine;
                        aCurrentMessage = historyMessageList[0].Content;
                        aHistoryMessageList = GetHistoryMessagesList(historyMessageList);
                    }
                    else if (Action.Type == ActionViewModel.AIActionType.Polish || Action.Type == ActionViewModel.AIActionType.Summary || Action.Type == ActionViewModel.AIActionType.Translate)
                    {
                        // For Polish, Summary and Translate, the Word selection is used only when
                        // it is longer than five characters. An empty selection, or one of five
                        // characters or fewer, falls back to the whole mail body; only Translate
                        // adds the language prefix.
                        aCurrentMessage = GlobalHelper.CurrentWord.GetSelectionText();
                        if (string.IsNullOrEmpty(aCurrentMessage) || aCurrentMessage.Length <= 5)
                            aCurrentMessage = mailItem.Body;
                        if (TranslateAction) 
                        {
                            aPrefixMessage = languagePrefix + GlobalHelper.CurrentString.NewLine;
                        }
                    }

                    // Any other action type reaches this call with the full body, an empty prefix
                    // and no history.
                    await ChatWithPython(aEntryID, aCurrentMessage, aPrefixMessage, aHistoryMessageList);
                }
                else
                {
                    // Stopping disables the button and cancels the token, so the stream's stop
                    // callback starts returning true. After a short pause the state is reset here,
                    // because ChatWithPython's finally skips StopChatDispose once cancellation was
                    // requested. The placeholder is cleared if no text had arrived yet.
                    if (StopChat != null)
                    {
                        ChatEnabled = false;
                        StopChat.Cancel();
                        await Task.Delay(100);
                        StopChatDispose();
                        if(AnswerValue == GlobalHelper.CurrentLang.GetXMLText(Feature + "PythonChat"))
                        {
                            AnswerValue = string.Empty;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the pane to idle: normal weight, no animation or auto-scroll, button enabled.
        /// RunChat is set false, which re-announces the chat icon, label, border and
        /// ControlEnabled.
        /// </summary>
        public void StopChatDispose()
        {
            AnswerFontWeight = FontWeights.Normal;
            AnimationActive = false;
            ScrollToEnd = false;
            ChatEnabled = true;
            RunChat = false;
            StopChat = null;
        }
        /// <summary>
        /// Splits a mail body on the language's separators, dropping empty pieces, into user chat
        /// messages. Each piece after the first is prefixed with the history prompt and the first
        /// separator. Segments A, B and C give [A, prompt+sep+B, prompt+sep+C]. Any exception
        /// returns whatever was built so far.
        /// </summary>
        public static List<ChatMessage> GetMessageListFromMail(string aMessage)
        {
            List<ChatMessage> messages = new List<ChatMessage>();
            try
            {
                string[] messageSegments = aMessage.Split(GlobalHelper.CurrentLang.Separators, StringSplitOptions.RemoveEmptyEntries);
                string historyPrompt = GlobalHelper.CurrentLang.GetXMLText("HintAIMailActionHistoryMailPrompt");
                for (int i = 0; i < messageSegments.Length; i++)
                {
                    string message = messageSegments[i];
                    message = GlobalHelper.CurrentString.TrimInvisibleChars(message);
                    if (i > 0)
                    {
                        message = historyPrompt + GlobalHelper.CurrentLang.Separators[0] + message;
                    }
                    var chatMessage = new ChatMessage(ChatMessageRole.User, message);
                    messages.Add(chatMessage);
                }
            }
            catch { }
            return messages;
        }
        /// <summary>
        /// Turns a mail thread into JSON records for the embedding store. Each record holds a
        /// prompt, a completion and a combine flag stored as the string form of true.
        /// </summary>
        public static List<string> GetEmbeddingMessageListFromMail(string aMessage)
        {
            List<string> messages = new List<string>();
            try
            {
                string[] historys = aMessage.Split(GlobalHelper.CurrentLang.Separators, StringSplitOptions.RemoveEmptyEntries);
                // Walks from the last segment backwards two at a time, pairing segment i as the
                // prompt with segment i-1 as the completion. With five segments (0 to 4) it pairs
                // 4 with 3, then 2 with 1, and finally handles 0 on its own. With four segments it
                // pairs 3 with 2 and 1 with 0.
                for (int i = historys.Length - 1; i >= 0; i -= 2)
                {
                    // A blank prompt after cleaning skips the whole pair, including its completion
                    // segment.
                    string userMessage = ClearEmbeddingMessages(historys[i], i);
                    if (!string.IsNullOrWhiteSpace(userMessage))
                    {
                        string aiMessage = string.Empty;
                        if (i - 1 >= 0)
                        {
                            aiMessage = ClearEmbeddingMessages(historys[i - 1], i - 1);
                            JObject embeddingJSON = new JObject
                            {
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingPrompt] = userMessage,
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion] = aiMessage,
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingCombine] = true.ToString()
                            };
                            messages.Add(embeddingJSON.ToString());
                        }
                        else
                        {
                            // A leftover segment 0 is appended to the completion of the last
                            // record, after a double line break. If no record exists yet, it
                            // becomes a record with an empty completion.
                            if (messages.Count > 0)
                            {
                                int lastIndex = messages.Count - 1;
                                JObject embeddingJSON = JObject.Parse(messages[lastIndex]);
                                embeddingJSON[GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion] = embeddingJSON[GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion]?.ToString() + GlobalHelper.CurrentString.DoubleNewLineBreak + userMessage;
                                messages[lastIndex] = embeddingJSON.ToString();
                            }
                            else
                            {
                                JObject embeddingJSON = new JObject
                                {
                                    [GlobalHelper.CurrentAIConfiguration.EmbeddingPrompt] = userMessage,
                                    [GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion] = string.Empty,
                                    [GlobalHelper.CurrentAIConfiguration.EmbeddingCombine] = true.ToString()
                                };
                                messages.Add(embeddingJSON.ToString());
                            }
                        }
                    }
                }
            }
            catch { }
            return messages;
        }

        /// <summary>
        /// Segment 0 is only trimmed of invisible characters. Later segments first go through
        /// GetIndexString with a double line break before trimming. Null or empty input is returned
        /// unchanged, and any exception returns the value reached so far.
        /// </summary>
        public static string ClearEmbeddingMessages(string aMessages, int aIndex)
        {
            string currentMessages = aMessages;
            try
            {
                if (!string.IsNullOrEmpty(currentMessages))
                {
                    if (aIndex > 0)
                    {
                        currentMessages = GlobalHelper.CurrentString.GetIndexString(aMessages, GlobalHelper.CurrentString.DoubleNewLineBreak, "");
                    }
                    currentMessages = GlobalHelper.CurrentString.TrimInvisibleChars(currentMessages);
                }
            }
            catch { }
            return currentMessages;
        }

        /// <summary>
        /// Returns every message after the first. Three messages give items 1 and 2; null, empty or
        /// single-item input gives null, so no history is sent.
        /// </summary>
        public List<ChatMessage> GetHistoryMessagesList(List<ChatMessage> aMessages)
        {
            try
            {
                if (aMessages != null && aMessages.Count > 1)
                {
                    return aMessages.GetRange(1, aMessages.Count - 1);
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Inserts the trimmed answer at the Word selection; an empty answer or a false result from
        /// the insert each show their own hint dialog.
        /// </summary>
        public async void InsertCommandExecute()
        {
            try
            {
                string inputText = InsertAnswerValue;
                if (string.IsNullOrEmpty(inputText))
                {
                    await GlobalHelper.CurrentDialog.ShowMessage("HintAIMailActionAnswerIsEmpty", null, TitleText);
                    return;
                }
                bool result = GlobalHelper.CurrentWord.SelectionInsertText(inputText);
                if (!result)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage("HintAIMailActionInsertError", null, TitleText);
                }
            }
            catch { }
        }
        /// <summary>
        /// Shows the stored conversations used for the last answer in a modal dialog. The static
        /// IsDeleteConversation flag is read once the dialog closes; if it is set and the user
        /// agrees, the answer is regenerated without the deleted entries.
        /// </summary>
        public async void EmbeddedCommandExecute()
        {
            EmbeddedConversationView EmbeddedForm = new EmbeddedConversationView(EmbeddedConversationList, EmbeddingDBName);
            EmbeddedForm.ShowDialog();
            if (EmbeddedConversationViewModel.IsDeleteConversation)
            {
                bool regenerationResult = await GlobalHelper.CurrentDialog.ShowAgreeMessage("HintRegenerationEmail", null, "", false, MessageBoxButton.YesNo);
                if (!regenerationResult)
                    return;

                RegenerationCommandExecute();
            }
        }
        /// <summary>
        /// Copies the raw answer, shows a confirmation icon for 2.5 seconds, then restores the
        /// clipboard icon.
        /// </summary>
        public async void CopyCommandExecute()
        {
            try
            {
                GlobalHelper.CurrentString.CopyText(AnswerValue);
                CopyImageName = "OkLine";
                await Task.Delay(2500);
                CopyImageName = "Clipboard";
            }
            catch 
            {
            }
        }
        /// <summary>
        /// Resends the inputs stored in CurrentActionDetails after the same check that starting a
        /// chat uses. When no run has been recorded, CurrentActionDetails is null, and the catch
        /// ends the call with nothing sent.
        /// </summary>
        public async void RegenerationCommandExecute()
        {
            try
            {
                bool pythonRun = ReplyAction;
                bool result = await GlobalHelper.CurrentAIConfiguration.CheckOllama(true, pythonRun, true, false);
                if (!result)
                    return;

                var actionDetails = CurrentActionDetails;
                await ChatWithPython(actionDetails.EntryID, actionDetails.Message, actionDetails.PrefixMessage, actionDetails.HistoryMessageList);
            }
            catch { }
        }

        /// <summary>
        /// Publishes the selected action index globally before opening settings with argument 1, so
        /// the dialog works on the action shown here; the pane resyncs afterwards.
        /// </summary>
        public async void OptionCommandExecute()
        {
            try
            {
                GlobalHelper.CurrentAction.ActionIndex = ActionIndex;
                AISettingViewModel.RunAISetting(1);
                RunAISettingAfter();
            }
            catch { }
        }

        /// <summary>
        /// Runs one streamed request, updates the answer as text arrives, then records and, for
        /// Reply, inserts the result. A fresh token source is created per run; the stop callback
        /// passed to the stream reads its token.
        /// </summary>
        public async Task ChatWithPython(string aEntryID, string aCurrentMessage, string aPrefixMessage, List<ChatMessage> aHistoryMessageList)
        {
            StopChat = new CancellationTokenSource();
            var stopToken = StopChat.Token;
            StatusType errDetail = StatusType.Success;
            string errText = string.Empty;
            try
            {
                RunChat = true;
                AnimationActive = true;
                AnswerFontWeight = FontWeights.Bold;
                // The localized placeholder is shown in bold with the animation running until the
                // first real text arrives. Results of the previous run are cleared.
                string pythonChat = GlobalHelper.CurrentLang.GetXMLText(Feature + "PythonChat");
                AnswerValue = pythonChat;
                EmbeddedConversationList = null;
                EmbeddingDBName = null;
                HandleVisibility = Visibility.Collapsed;
                // Request parameters are the global AI configuration merged with this action's
                // role, command, temperature, streaming flag, history count and, for Reply, the
                // embedding database name.
                JObject currentParamsJSON = GlobalHelper.CurrentString.MergeJsonObjects(GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetCurrentActionDetail(aPrefixMessage));
                AIActionFun actionChat = new AIActionFun(currentParamsJSON);
                // The first non-blank chunk replaces the placeholder, stops the animation and
                // turns on auto-scroll; every later chunk is appended. A blank chunk while the
                // animation runs is appended to the placeholder instead.
                var completeResult = await actionChat.ActionChatStream(aCurrentMessage, aHistoryMessageList,
                receivedString =>
                {
                    if (AnimationActive && !string.IsNullOrWhiteSpace(receivedString))
                    {
                        AnimationActive = false;
                        AnswerFontWeight = FontWeights.Normal;
                        AnswerValue = receivedString;
                        ScrollToEnd = true;
                    }
                    else
                        AnswerValue += receivedString;//累加
                }, () => stopToken.IsCancellationRequested);
                string completeResultErrorCode = completeResult.ErrorCode;
                // Nothing below runs after a user stop. An error code turns the answer into the
                // localized error text, and GetAIErrorText fills errDetail for the settings check
                // in finally.
                if (!stopToken.IsCancellationRequested)
                {
                    if (!string.IsNullOrEmpty(completeResultErrorCode))
                    {
                        errText = GlobalHelper.CurrentLang.GetAIErrorText(actionChat, completeResultErrorCode, ref errDetail);
                        AnswerValue = errText;
                    }
                    else
                    {
                        // A successful run that streamed nothing still shows the placeholder, so
                        // it is cleared to an empty answer.
                        if (AnswerValue == pythonChat)
                        {
                            AnswerValue = string.Empty;
                        }

                        // The stored conversations and database the configuration reports for this
                        // run are shown, and the run is recorded under the current action name and
                        // aEntryID.
                        EmbeddedConversationList = actionChat.Configuration.EmbeddedConversationList;
                        EmbeddingDBName = actionChat.Configuration.EmbeddingDBName;
                        HandleVisibility = Visibility.Visible;

                        JObject actionDetailsJson = GetCurrentActionName();
                        SaveHistoryActionDetails(actionDetailsJson, aEntryID, aCurrentMessage, aPrefixMessage, aHistoryMessageList, EmbeddedConversationList, EmbeddingDBName);

                        // For Reply, if the current mail's EntryID differs from aEntryID, or no
                        // mail is open, the original item is fetched by ID and a reply to it is
                        // displayed. Otherwise the Reply ribbon command runs on the active window;
                        // failures there are ignored.
                        if (Action.Type == ActionViewModel.AIActionType.Reply)
                        {
                            Microsoft.Office.Interop.Outlook.MailItem mailItem = GlobalHelper.CurrentOutlook.GetCurrentMailItem();
                            dynamic currentReplyDoc = GlobalHelper.CurrentOutlook.OutlookNamespace.GetItemFromID(aEntryID);
                            if (mailItem?.EntryID != aEntryID)
                            {
                                dynamic replyMail = currentReplyDoc.Reply();
                                replyMail.Display();
                            }
                            else
                            {
                                try
                                {
                                    dynamic oAppWindow = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveWindow();
                                    oAppWindow.CommandBars.ExecuteMso(OutlookReply);
                                }
                                catch { }

                            }
                            // The trimmed answer is then inserted at the current Word selection,
                            // which is expected to be the reply just opened; insert errors are
                            // ignored.
                            try
                            {
                                GlobalHelper.CurrentWord.SelectionInsertText(InsertAnswerValue);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // After a user stop the stop path in ChatCommandExecute owns the reset, so this
                // block runs only when the run ended by itself. It shows any error text and opens
                // settings at page 0 when BaseAI.CheckRunAISetting accepts errDetail.
                if (!stopToken.IsCancellationRequested)
                {
                    StopChatDispose();
                    if (!string.IsNullOrEmpty(errText))
                    {
                        GlobalHelper.CurrentDialog.ShowMessageText(errText, null, TitleText);
                    }
                    if (AIService.Service.BaseAI.CheckRunAISetting(errDetail))
                    {
                        AISettingViewModel.RunAISetting(0);
                        RunAISettingAfter();
                    }
                }
            }
        }
        #endregion Command
        #region Config
        public string RegConfigPath { get; set; }
        /// <summary>
        /// The registry path is the window path with the feature name appended, set only when a
        /// registry helper exists.
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature;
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

        /// <summary>
        /// The command is the action's command, preceded by the prefix and a double line break when
        /// a prefix is given. Prefix P and command C give P, a double line break, then C; an empty
        /// prefix gives C alone. Temperature and streaming flag are stored as strings, the history
        /// count as the number 3.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject GetCurrentActionDetail(string aPrefix)
        {
            JObject actionParamsJson = new JObject
            {
                [GlobalHelper.CurrentAIConfiguration.AIMessageRole] = Action.Role,
                [GlobalHelper.CurrentAIConfiguration.AIMessageCommand] = (string.IsNullOrEmpty(aPrefix) ? string.Empty : aPrefix + GlobalHelper.CurrentString.DoubleNewLineBreak) + Action.Command,
                [GlobalHelper.CurrentAIConfiguration.AITemperature] = "0.2",
                [GlobalHelper.CurrentAIConfiguration.AIStreame] = true.ToString(),
                [GlobalHelper.CurrentAIConfiguration.HistoryMessageCount] = 3,
            };
            if (ReplyAction)
            {
                actionParamsJson = GlobalHelper.CurrentString.MergeJsonObjects(actionParamsJson, KnowledgeViewModel.GetEmbeddingDBNameJSON(ActionViewModel.AIActionType.Reply.ToString()));
            }
            return actionParamsJson;

        }
        /// <summary>
        /// Starts a history key or record with the action name as its first property. Callers add
        /// the EntryID next, and that property order is what makes keys match.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject GetCurrentActionName()
        {
            JObject actionParamsJson = new JObject
            {
                [GlobalHelper.CurrentAIConfiguration.AIAction] = Action.Name,
            };
            return actionParamsJson;
        }

        /// <summary>
        /// Loads the history file line by line at construction. A missing file leaves the history
        /// empty, and unreadable lines are skipped by ParseAndAddToDictionary.
        /// </summary>
        public void SetHistoryActionDetailsInfo()
        {
            try
            {
                if (System.IO.File.Exists(HistoryAIMailActionFullName))
                {
                    string[] lines = System.IO.File.ReadAllLines(HistoryAIMailActionFullName, System.Text.Encoding.UTF8);
                    foreach (string line in lines)
                    {
                        ParseAndAddToDictionary(line);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Only lines containing an answer are kept. The key is rebuilt as compact JSON of just
        /// action and EntryID, in that order, so any later record for the same pair overwrites the
        /// earlier one. Removing and re-adding the key moves it to the end of the list, marking it
        /// as most recent.
        /// </summary>
        private bool ParseAndAddToDictionary(string aJsonData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonData);
                if (jsonObject.ContainsKey(GlobalHelper.CurrentAIConfiguration.AIAnswer))
                {
                    JObject actionJSON = new JObject { [GlobalHelper.CurrentAIConfiguration.AIAction] = jsonObject[GlobalHelper.CurrentAIConfiguration.AIAction], [GlobalHelper.CurrentAIConfiguration.AIEntryID] = jsonObject[GlobalHelper.CurrentAIConfiguration.AIEntryID] };
                    string key = actionJSON.ToString(Newtonsoft.Json.Formatting.None);
                    HistoryActionDetailsJSONDic[key] = new ActionDetails(jsonObject);
                    if (HistoryActionDetailsJSONList.Contains(key))
                        HistoryActionDetailsJSONList.Remove(key);
                    HistoryActionDetailsJSONList.Add(key);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Drops the oldest keys from the front until at most aMaxHistoryCount remain; with the
        /// default 500 and 502 entries, the first two go. The remaining entries are then written
        /// oldest first, each as one compact JSON line that starts from its key and adds the stored
        /// fields.
        /// </summary>
        public void SaveHistoryActionDetailsInfo(int aMaxHistoryCount = 500)
        {
            try
            {
                while (HistoryActionDetailsJSONList.Count > aMaxHistoryCount)
                {
                    string key = HistoryActionDetailsJSONList[0];
                    HistoryActionDetailsJSONList.RemoveAt(0);
                    HistoryActionDetailsJSONDic.Remove(key);
                }
                List<string> HistoryActionDetailsText = new List<string>();
                foreach (var key in HistoryActionDetailsJSONList)
                {
                    if (HistoryActionDetailsJSONDic.TryGetValue(key, out var actionDetailsJson))
                    {
                        JObject jsonObject = JObject.Parse(key);
                        jsonObject[GlobalHelper.CurrentAIConfiguration.AIAnswer] = actionDetailsJson.Answer;
                        jsonObject[GlobalHelper.CurrentAIConfiguration.AIMessage] = actionDetailsJson.Message;
                        jsonObject[GlobalHelper.CurrentAIConfiguration.AIPrefixMessage] = actionDetailsJson.PrefixMessage;
                        // Null lists are left out of the line rather than written, matching how
                        // SaveHistoryActionDetails builds records.
                        if (actionDetailsJson.HistoryMessageList != null)
                            jsonObject[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList] = JToken.FromObject(actionDetailsJson.HistoryMessageList);
                        if (actionDetailsJson.EmbeddedConversationList != null)
                            jsonObject[GlobalHelper.CurrentAIConfiguration.EmbeddedConversationList] = JToken.FromObject(actionDetailsJson.EmbeddedConversationList);
                        jsonObject[GlobalHelper.CurrentAIConfiguration.EmbeddingDBName] = actionDetailsJson.EmbeddingDBName;
                        HistoryActionDetailsText.Add(jsonObject.ToString(Newtonsoft.Json.Formatting.None));
                    }
                }
                GlobalHelper.CurrentRegistry.SaveListToFile(HistoryAIMailActionFullName, HistoryActionDetailsText, null);
            }
            catch { }
        }

        /// <summary>
        /// Plain record of one run's inputs and result, restored from a JSON history record or
        /// built right after a successful run.
        /// </summary>
        public class ActionDetails
        {
            public string Message;
            public string PrefixMessage;
            public List<ChatMessage> HistoryMessageList;
            public List<SearchResult> EmbeddedConversationList;
            public string EmbeddingDBName;
            public string Answer;
            public string EntryID;
            /// <summary>
            /// Fields are read in declaration order and any exception is swallowed. A missing
            /// message, prefix, answer or EntryID property throws and leaves that field and all
            /// later ones null. Missing lists and database name become null without throwing.
            /// </summary>
            public ActionDetails(JObject aJsonObject)
            {
                try
                {
                    Message = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIMessage].ToString();
                    PrefixMessage = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIPrefixMessage].ToString();
                    HistoryMessageList = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList] != null ? aJsonObject[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList].ToObject<List<ChatMessage>>() : null;
                    EmbeddedConversationList = aJsonObject[GlobalHelper.CurrentAIConfiguration.EmbeddedConversationList] != null ? aJsonObject[GlobalHelper.CurrentAIConfiguration.EmbeddedConversationList].ToObject<List<SearchResult>>() : null;
                    EmbeddingDBName = aJsonObject[GlobalHelper.CurrentAIConfiguration.EmbeddingDBName]?.ToString();
                    Answer = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIAnswer].ToString();
                    EntryID = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIEntryID].ToString();
                }
                catch { }
            }

        }

        /// <summary>
        /// Fills the action-name record with this run's inputs and the current answer, keeps it as
        /// CurrentActionDetails, merges it into the history and rewrites the file. EntryID is added
        /// first so the key built in ParseAndAddToDictionary matches lookups.
        /// </summary>
        public void SaveHistoryActionDetails(JObject actionDetailsJson, string aEntryID, string aCurrentMessage, string aPrefixMessage, List<ChatMessage> aHistoryMessageList, List<SearchResult> aEmbeddedConversationList, string aEmbeddingDBName)
        {
            try
            {
                if (actionDetailsJson is null)
                    return;

                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIEntryID] = aEntryID;
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIMessage] = aCurrentMessage;
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIPrefixMessage] = aPrefixMessage;
                if (aHistoryMessageList != null)
                    actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList] = JToken.FromObject(aHistoryMessageList);
                if (aEmbeddedConversationList != null)
                    actionDetailsJson[GlobalHelper.CurrentAIConfiguration.EmbeddedConversationList] = JToken.FromObject(aEmbeddedConversationList);
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.EmbeddingDBName] = aEmbeddingDBName;
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIAnswer] = AnswerValue;
                CurrentActionDetails = new ActionDetails(actionDetailsJson);
                ParseAndAddToDictionary(actionDetailsJson.ToString(Newtonsoft.Json.Formatting.None));
                SaveHistoryActionDetailsInfo();
            }
            catch { }
        }

        /// <summary>
        /// Builds the same action-and-EntryID key used when saving and looks it up in the history.
        /// </summary>
        public void DisplayHistoryActionDetails(string aEntryID)
        {
            try
            {
                var actionDetailsJson = GetCurrentActionName();
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIEntryID] = aEntryID;
                string key = actionDetailsJson.ToString(Newtonsoft.Json.Formatting.None);
                // Cached answers are shown again only for Summary and Translate.
                bool rewriteAnswerValue = Action.Type == ActionViewModel.AIActionType.Summary || Action.Type == ActionViewModel.AIActionType.Translate;
                // For other types, or on a miss, the pane is cleared and CurrentActionDetails
                // reset to null, even when the lookup had found an entry.
                if (HistoryActionDetailsJSONDic.TryGetValue(key, out CurrentActionDetails) && rewriteAnswerValue)
                {
                    AnswerValue = CurrentActionDetails.Answer;
                    EmbeddedConversationList = CurrentActionDetails.EmbeddedConversationList;
                    EmbeddingDBName = CurrentActionDetails.EmbeddingDBName;
                    HandleVisibility = Visibility.Visible;
                }
                else
                {
                    CurrentActionDetails = null;
                    AnswerValue = string.Empty;
                    EmbeddedConversationList = null;
                    EmbeddingDBName = null;
                    HandleVisibility = Visibility.Collapsed;
                }
            }
            catch { }
        }

        /// <summary>
        /// Does nothing while a chat runs, so a streaming answer is not replaced. Without a given
        /// item it uses the current mail, and with no mail at all it returns quietly.
        /// </summary>
        public void AutoFillEmailBody(Microsoft.Office.Interop.Outlook.MailItem aMailItem = null)
        {
            try
            {
                if (RunChat)
                {
                    return;
                }
                if(aMailItem is null)
                    aMailItem = GlobalHelper.CurrentOutlook.GetCurrentMailItem();
                if (aMailItem is null)
                    return;

                DisplayHistoryActionDetails(aMailItem.EntryID);
            }
            catch { }
        }
        #endregion
        public class Person
        {
            public string Name { get; set; }
            public string City { get; set; }
        }

    }
}
