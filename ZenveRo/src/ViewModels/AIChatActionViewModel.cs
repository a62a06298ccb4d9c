/*
 * Drives an AI chat panel. ChatCommandExecute moves the typed question into HistoryMessageList,
 * and ChatWithPython streams the assistant reply chunk by chunk into a HistoryMessage. A shared
 * CancellationTokenSource lets the same command stop a running stream. RunChat is the central
 * state flag, and its setter re-raises every derived button, caption and brush property. Request
 * settings come from the global AI configuration merged with this feature's role, command and
 * fixed parameters. Most command handlers swallow exceptions, while stream failures are written
 * into the reply bubble.
 */
using AIService;
using AIService.Chat;
using CytaNo.Models;
using CytaNo.ViewModels;
using ZenveRo.Function;
using ZenveRo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ZenveRo.ViewModels
{
    internal class AIChatActionViewModel : FeatureViewModel
    {
        // ai聊天
        public readonly string HistoryAIMailActionName = $"History_AIMailAction.txt";

        // ai聊天 
        public readonly string PythonChat;
        public readonly string HintCreateSlideError;
        /// <summary>
        /// Cancellation source for the stream in progress. Each ChatWithPython call creates a new
        /// one, and StopChatDispose sets it back to null, so null means there is no running chat to
        /// stop.
        /// </summary>
        private System.Threading.CancellationTokenSource StopChat;
        #region 界面属性
        private Visibility _ControlVisibility;
        public bool IsExpanded => ControlVisibility == Visibility.Visible;

        private Visibility _ExpanderVisibility;
        public bool IsExpanderVisibility => ExpanderVisibility == Visibility.Visible;

        public string TitleText => GlobalHelper.CurrentLang.GetXMLText(Feature, true);

        public string HelpToolTip => GlobalHelper.CurrentLang.FormatText("HelpToolTip", TitleText);

        public bool ControlEnabled => !RunChat;

        public Visibility ControlVisibility
        {
            get => _ControlVisibility;
            set
            {
                // HelpVisibility depends on ControlVisibility, so it is re-raised only when the
                // value actually changed.
                if (Set(ref _ControlVisibility, value))
                {
                    RaisePropertyChanged(propertyName: nameof(HelpVisibility));
                }
            }
        }

        public Visibility ExpanderVisibility
        {
            get => _ExpanderVisibility;
            set
            {
                Set(ref _ExpanderVisibility, value);
            }
        }
        private string _ArrowImageName = "LeftArrow";
        public string ArrowImageName
        {
            get => _ArrowImageName;
            set
            {
                Set(ref _ArrowImageName, value);
            }
        }

        // ai聊天
        private bool _RunChat = false;
        public bool RunChat
        {
            get => _RunChat;
            set
            {
                // Each property raised below reads RunChat, so raising them keeps the start/stop
                // button, the answer border and the other buttons in step with the running state.
                if (Set(ref _RunChat, value))
                {
                    RaisePropertyChanged(propertyName: nameof(ChatImageName));
                    RaisePropertyChanged(propertyName: nameof(ChatText));
                    RaisePropertyChanged(propertyName: nameof(ChatEnabled));
                    RaisePropertyChanged(propertyName: nameof(AnswerBorderBrush));
                    RaisePropertyChanged(propertyName: nameof(ControlEnabled));
                    RaisePropertyChanged(propertyName: nameof(ClearEnabled));
                    RaisePropertyChanged(propertyName: nameof(ActionButtonEnabled));
                }
            }
        }

        // ai聊天
        public string ChatImageName => RunChat ? "Stop" : "Start";
        public string ChatText => RunChat ? GlobalHelper.CurrentLang.GetXMLText(Feature + "Stop") : GlobalHelper.CurrentLang.GetXMLText(Feature + "Start");
        private bool _ChatEnabled = true;
        public bool ChatEnabled
        {
            // The backing flag can only disable the button. When the flag is true, the button is
            // enabled for a non-blank question, or while running so it can act as the stop button.
            // Example: QuestionValue "  " with RunChat false gives false.
            get => _ChatEnabled && (!string.IsNullOrWhiteSpace(QuestionText) || RunChat);
            set
            {
                Set(ref _ChatEnabled, value);
            }
        }

        public Brush AnswerBorderBrush => RunChat ? GlobalHelper.CurrentTheme.ThemeAccent : GlobalHelper.CurrentTheme.Gray;

        public string RoundLeftLabel => GlobalHelper.CurrentAIConfiguration.ModelName;

        /// <summary>
        /// True while a reply streams: ChatWithPython sets it and StopChatDispose clears it.
        /// </summary>
        private bool _ScrollToEnd = false;
        public bool ScrollToEnd
        {
            get => _ScrollToEnd;
            set
            {
                Set(ref _ScrollToEnd, value);
            }
        }

        public string ClearText => GlobalHelper.CurrentLang.GetXMLText("BtnClear");

        public bool ActionButtonEnabled => !RunChat;
        public bool ClearEnabled => !string.IsNullOrWhiteSpace(QuestionText) && !RunChat;

        /// <summary>
        /// Trimmed, so a question made only of spaces counts as empty for ChatEnabled and
        /// ClearEnabled.
        /// </summary>
        public string QuestionText => QuestionValue.Trim();

        private string _QuestionValue = string.Empty;
        public string QuestionValue
        {
            get => _QuestionValue;
            set
            {
                if (Set(ref _QuestionValue, value))
                {
                    RaisePropertyChanged(propertyName: nameof(ChatEnabled));
                    RaisePropertyChanged(propertyName: nameof(ClearEnabled));
                }
            }
        }
        /// <summary>
        /// Pads the localized watermark with leading spaces. GetSpaceCount must be assigned before
        /// this is read, since invoking a null delegate throws.
        /// </summary>
        public string QuestionWatermark => new String(' ', GetSpaceCount.Invoke())
            + GlobalHelper.CurrentLang.GetXMLText(Feature + "QuestionWatermark");

        // ai聊天
        public string MarkdownValue
        {
            get => _MarkdownValue;
            set
            {
                Set(ref _MarkdownValue, value);
            }
        }
        private string _MarkdownValue = string.Empty;
        public Brush BubbleBackground => new SolidColorBrush(Color.FromRgb(242, 242, 242));

        public string HelpHeader => GlobalHelper.CurrentLang.GetXMLText(Feature + "HelpHeader");
        public string HelpContent1 => GlobalHelper.CurrentLang.GetXMLText(Feature + "HelpContent1");

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is Collapsed when the panel is hidden or the
        /// history has messages. It is Visible only for a shown panel with an empty or null list,
        /// e.g. a visible panel with 0 messages.
        /// </summary>
        public Visibility HelpVisibility => ControlVisibility != Visibility.Visible
            ||HistoryMessageList != null && HistoryMessageList.Count != 0 ?
                Visibility.Collapsed : Visibility.Visible;

        private ObservableCollection<HistoryMessage> _HistoryMessageList;

        public ObservableCollection<HistoryMessage> HistoryMessageList
        {
            get => _HistoryMessageList;
            set
            {
                Set(ref _HistoryMessageList, value);
            }
        }

        #endregion

        public ActionBaseViewModel.AIChatAction Action { get; set; }
        public AIChatActionViewModel()
        {
            try
            {
                // Feature is the ribbon entry name and the prefix of every localized key this
                // class reads, such as Feature + "Start", so it must be set before
                // InitializeAction runs.
                this.Feature = RibbonHelper.RibbonFeature.tbtnAIChatAction.ToString();
                this.AISettingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.AISettingCommandExecute);
                this.ChatCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.ChatCommandExecute);
                this.ClearCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.ClearCommandExecute);
                this.CopyCommand = new GalaSoft.MvvmLight.Command.RelayCommand<HistoryMessage>(this.CopyCommandExecute);
                this.RegenerationCommand = new GalaSoft.MvvmLight.Command.RelayCommand<HistoryMessage>(this.RegenerationCommandExecute);
                this.OpenFeatureCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.OpenFeatureCommandExecute);
                this.HelpContentCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(this.HelpContentCommandExecute);
                this.InitializeAction();
                this.InitializeHistoryMessageList();
                this.InitializeConfig();
            }
            catch
            {
            }
        }

        /// <summary>
        /// ActivateAnimation passes the reply bubble as sender, and MessageBorderBrush passes the
        /// Brush to apply as sender.
        /// </summary>
        public event EventHandler ActivateAnimation;
        public event EventHandler MessageBorderBrush;

        /// <summary>
        /// Raised when a question is sent, before the user message is added.
        /// </summary>
        public event EventHandler FocusHistoryMessageList;

        public Func<int> GetSpaceCount { get; set; }
        public ICommand AISettingCommand { get; private set; }

        public ICommand ChatCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand RegenerationCommand { get; private set; }

        public ICommand OpenFeatureCommand { get; private set; }
        public ICommand HelpContentCommand { get; private set; }

        public void UpdateText()
        {
            RaisePropertyChanged(nameof(ChatText));
        }

        public void InitializeAction()
        {
            // Role and Command are localized texts read once here; GetCurrentActionDetail sends
            // them with every request.
            Action = new ActionBaseViewModel.AIChatAction()
            {
                Role = GlobalHelper.CurrentLang.GetXMLText(Feature + "Role"),
                Command = GlobalHelper.CurrentLang.GetXMLText(Feature + "Command")
            };
        }

        /// <summary>
        /// RoundLeftLabel reads the model name from the global configuration, so it is re-raised
        /// after anything that may change the configuration.
        /// </summary>
        public void RunAISettingAfter()
        {
            RaisePropertyChanged(propertyName: nameof(RoundLeftLabel));
        }

        public void AISettingCommandExecute()
        {
            AISettingViewModel.RunAISetting();
            RunAISettingAfter();
        }

        public void ClearCommandExecute()
        {
            try
            {
                QuestionValue = string.Empty;
            }
            catch
            {
            }
            return;
        }

        public async void ChatCommandExecute()
        {
            try
            {
                // Ends the command when the AI configuration check fails; otherwise the model
                // label is refreshed before sending.
                if (!await AISettingViewModel.CheckAIConfigurationInitialize())
                {
                    return;
                }
                this.RunAISettingAfter();
                if (!RunChat)
                {
                    string question = QuestionText;
                    // The history is captured before the new user message is added and is reversed
                    // so the newest message comes first. The current question is passed
                    // separately.
                    List<ChatMessage> historyMessages = HistoryMessageList
                        .Select(message => message.ToChatMessage()).Reverse().ToList();
                    QuestionValue = string.Empty;
                    this.FocusHistoryMessageList?.Invoke(this, EventArgs.Empty);
                    HistoryMessageList.Add(new HistoryMessage(ChatMessageRole.User, question));
                    await ChatWithPython(question, historyMessages);
                }
                else
                {
                    if (StopChat != null)
                    {
                        // Disabling the button blocks a second stop click. The stream sees the
                        // cancelled token through its stop predicate. After a 100 ms pause,
                        // StopChatDispose resets the panel here, because ChatWithPython's finally
                        // block skips that reset when cancellation was requested.
                        ChatEnabled = false;
                        StopChat.Cancel();
                        await System.Threading.Tasks.Task.Delay(100);
                        StopChatDispose();
                    }
                }  
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the panel to idle. It re-enables the chat button, clears RunChat (which
        /// refreshes all dependent bindings) and drops the cancellation source.
        /// </summary>
        public void StopChatDispose()
        {
            ScrollToEnd = false;
            ChatEnabled = true;
            RunChat = false;
            StopChat = null;
        }

        public async void CopyCommandExecute(HistoryMessage aMessage)
        {
            try
            {
                string message = aMessage.Content;
                GlobalHelper.CurrentString.CopyText(message);
                // The copy icon shows a confirmation for 2.5 seconds and then reverts to the
                // clipboard icon.
                aMessage.CopyImageName = "OkLineBlack";
                await System.Threading.Tasks.Task.Delay(2500);
                aMessage.CopyImageName = "ClipboardBlack";
            }
            catch
            {
            }
        }

        public async void RegenerationCommandExecute(HistoryMessage aMessage)
        {
            try
            {
                // Regeneration is shown only on the last message when it is an assistant reply.
                // The reversed list therefore starts with that reply, followed by its question.
                // Example: [U1, A1, U2, A2] reverses to [A2, U2, A1, U1], lastQuestion is U2 and
                // the history passed on is [A1, U1].
                HistoryMessage lastMessage = HistoryMessageList[HistoryMessageList.Count - 1];
                List<ChatMessage> historyMessages = HistoryMessageList
                    .Select(message => message.ToChatMessage()).Reverse().ToList();
                string lastQuestion = historyMessages[1].Content;
                // Two removals at index 0 drop the old reply and its question, so neither is sent
                // as history. With fewer than two messages the indexing throws and the catch ends
                // the command.
                historyMessages.RemoveAt(0);
                historyMessages.RemoveAt(0);
                // Passing lastMessage makes ChatWithPython overwrite that bubble instead of adding
                // a new one.
                await ChatWithPython(lastQuestion, historyMessages, lastMessage);
            }
            catch
            {
            }
        }

        public async void HelpContentCommandExecute(object aIndex)
        {
            try
            {
                string message = "";
                // Only index 1 maps to a prompt; any other index leaves message empty and nothing
                // is sent. The chosen prompt is put in the input box and sent as if typed.
                if (Convert.ToInt32(aIndex) == 1)
                {
                    message = HelpContent1;
                }
                if(!string.IsNullOrEmpty(message))
                {
                    QuestionValue = message;
                    ChatCommandExecute();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows a fixed notice text in a dialog and nothing else.
        /// </summary>
        public void OpenFeatureCommandExecute()
        {
            try
            {
                GlobalHelper.CurrentDialog.ShowMessageText("功能正在开发中");
            }
            catch
            {
            }
        }

        public async System.Threading.Tasks.Task ChatWithPython(string aCurrentMessage, List<ChatMessage> aHistoryMessageList, HistoryMessage aLastMessage = null)
        {
            // A fresh token per call; the stop branch of ChatCommandExecute cancels whichever
            // source is current.
            StopChat = new System.Threading.CancellationTokenSource();
            var stopToken = StopChat.Token;
            AIService.StatusType status = AIService.StatusType.Unknown;
            string message = string.Empty;
            try
            {
                RunChat = true;
                ScrollToEnd = true;
                // Placeholder shown as a markdown heading until real text arrives.
                string waitingString = $"#### {GlobalHelper.CurrentLang.GetXMLText(Feature + "PythonChat")}";
                // A null aLastMessage means a new question, so a new assistant bubble is added.
                // Otherwise the given bubble, from regeneration, is reset to the placeholder.
                if (aLastMessage == null)
                {
                    aLastMessage = new HistoryMessage(ChatMessageRole.Assistant, waitingString);
                    HistoryMessageList.Add(aLastMessage);
                }
                else
                {
                    aLastMessage.Content = waitingString;
                }
                this.ActivateAnimation?.Invoke(aLastMessage, EventArgs.Empty);
                aLastMessage.RunChat = true;
                // Request settings are the global AI configuration JSON merged with this action's
                // values from GetCurrentActionDetail.
                var aConfig = GlobalHelper.CurrentString.MergeJsonObjects(GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, this.GetCurrentActionDetail());
                AIService.Action.AIActionFun aBaseAI = new AIService.Action.AIActionFun(aConfig);

                // The last argument is polled as a stop predicate, which lets a cancel from
                // ChatCommandExecute end the stream.
                var chatResponse = await aBaseAI.ActionChatStream(aCurrentMessage, aHistoryMessageList, (receivedString) => 
                {
                    // The first non-blank chunk that arrives while the bubble still reports
                    // AnimationActive replaces the placeholder, ends the animation and switches
                    // the border to the accent brush. Blank chunks before it and all later chunks
                    // are appended. Example: chunks "Hel" then "lo" give "Hello".
                    if (aLastMessage.AnimationActive && !string.IsNullOrWhiteSpace(receivedString))
                    {
                        aLastMessage.AnimationActive = false;
                        this.MessageBorderBrush?.Invoke(GlobalHelper.CurrentTheme.ThemeAccent, EventArgs.Empty);
                        aLastMessage.Content = receivedString;
                    }
                    else
                    {
                        aLastMessage.Content += receivedString;
                    }
 
                }, () => stopToken.IsCancellationRequested);

                var errorCode = chatResponse.ErrorCode;
                // Error text is shown only for an uncancelled run with an error code.
                // GetAIErrorText also fills status, which the finally block uses to decide whether
                // to open AI settings.
                if (!stopToken.IsCancellationRequested)
                {
                    if (!string.IsNullOrEmpty(errorCode))
                    {
                        message = GlobalHelper.CurrentLang.GetAIErrorText(aBaseAI, errorCode, ref status);
                        aLastMessage.Content = message;
                    }
                }
                else
                {
                    // A cancel before any text arrived leaves the placeholder in place, so it is
                    // replaced with the localized stop text.
                    if (aLastMessage.AnimationActive)
                    {
                        aLastMessage.Content = GlobalHelper.CurrentLang.GetXMLText(Feature + "StopChat");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception text goes into the bubble when one exists. aLastMessage is null only
                // if the failure happened before it was assigned.
                message = ex.Message;
                if (aLastMessage != null)
                {
                    aLastMessage.Content = message;
                }
            }
            finally
            {
                // Ends the bubble's running and animation state and stamps its time, whether the
                // stream finished, failed or was cancelled.
                if(aLastMessage != null)
                {
                    this.MessageBorderBrush?.Invoke(GlobalHelper.CurrentTheme.Transparent, EventArgs.Empty);
                    aLastMessage.CreationTime = DateTime.Now;
                    aLastMessage.AnimationActive = false;
                    aLastMessage.RunChat = false;
                }
                // On cancellation this cleanup is left to ChatCommandExecute's stop branch.
                // Otherwise the panel is reset here, any error or exception text is also shown in
                // a dialog, and AI settings open when the status calls for it.
                if (!stopToken.IsCancellationRequested)
                {
                    this.StopChatDispose();
                    if (!string.IsNullOrEmpty(message))
                    {
                        GlobalHelper.CurrentDialog.ShowMessageText(message, aTitleText: this.TitleText);
                    }
                    if (AIService.Service.BaseAI.CheckRunAISetting(aStatusType: status))
                    {
                        AISettingViewModel.RunAISetting();
                        this.RunAISettingAfter();
                    }
                }
            }
        }

        public Newtonsoft.Json.Linq.JObject GetCurrentActionDetail()
        {
            // The keys are the configuration's own field names. Temperature is sent as the string
            // "0.2", streaming as "True", and the history count is fixed at 4.
            Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject
            {
                [GlobalHelper.CurrentAIConfiguration.AIMessageRole] = Action.Role,
                [GlobalHelper.CurrentAIConfiguration.AIMessageCommand] = Action.Command,
                [GlobalHelper.CurrentAIConfiguration.AITemperature] = "0.2",
                [GlobalHelper.CurrentAIConfiguration.AIStreame] = Boolean.TrueString,
                [GlobalHelper.CurrentAIConfiguration.HistoryMessageCount] = 4
            };
            // Merges in the embedding database settings for the AIChat action type.
            jObject = GlobalHelper.CurrentString.MergeJsonObjects(jObject, KnowledgeViewModel.GetEmbeddingDBNameJSON(ActionViewModel.AIActionType.AIChat.ToString()));
            return jObject;
        }

        private void InitializeHistoryMessageList()
        {
            HistoryMessageList = new ObservableCollection<HistoryMessage>();
            // Any add, remove or reset of this collection recomputes the regenerate buttons and
            // the help panel. A list assigned later through the setter does not get this handler.
            HistoryMessageList.CollectionChanged += (s, e) =>
            {
                UpdateHistoryMessageVisibility();
            };
        }

        public void UpdateHistoryMessageVisibility()
        {
            for (int i = 0; i < HistoryMessageList.Count; i++)
            {
                HistoryMessage history = HistoryMessageList[i];
                // Only the final message, and only if it is an assistant reply, shows the
                // regenerate button; all other messages are collapsed. Example: with three
                // messages, only index 2 can be visible.
                history.RegenerationVisibility = i == HistoryMessageList.Count - 1 && history.IsAssistant ?
                    Visibility.Visible : Visibility.Collapsed;
            }
            RaisePropertyChanged(nameof(HelpVisibility));
        }


        public string RegConfigPath { get; set; }
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                // The registry window path has Feature appended directly, with no separator added
                // here. RegConfigPath stays unchanged when no registry is available.
                this.RegConfigPath = $"{GlobalHelper.CurrentRegistry.RegistryWindowPath}{Feature}";
            }
        }
        public void InitializeConfig()
        {
            try
            {
                this.SetRegConfigPath();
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
