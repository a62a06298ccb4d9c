/*
 * Keeps a knowledge base of embedded text in step with Outlook. Mail bodies come from a chosen
 * list, the explorer selection or a single sent mail, and text comes from a folder of .txt files;
 * UploadMailWithPython splits each body into messages and adds them as knowledge rows through
 * AIActionFun. The single shared instance also holds the auto-upload settings, which are read from
 * and written to the registry and which CheckAccountAllowUpload consults for sent mail. Batch
 * uploads share the static counters, ProcessedPrompts and CancelSource, so each batch resets them
 * first, and progress advances twice per uploaded item: once when it is queued and once when it
 * finishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AIService;
using AIService.Action;
using GalaSoft.MvvmLight.Command;
using CytaNo;
using static CytaNo.Controls.MultiSelectComboBox;
using CytaNo.ViewModels;
using CytaNo.Views;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.Views;
using Microsoft.Office.Interop.Outlook;
using Task = System.Threading.Tasks.Task;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MahApps.Metro.Controls.Dialogs;
using Exception = System.Exception;

namespace ZenveRo.ViewModels
{
    internal class KnowledgeViewModel : FeatureViewModel, IRegistryBase
    {
        /// <summary>
        /// The instance is built on first access to KnowledgeDataContext and reused after that; the
        /// constructor is private, so this is the only way to obtain one.
        /// </summary>
        private static readonly Lazy<KnowledgeViewModel>
            _KnowledgeDataContext = new Lazy<KnowledgeViewModel>(() => { return new KnowledgeViewModel(); });

        public AISettingViewModel MainDataContext { get; private set; }

        public static KnowledgeViewModel KnowledgeDataContext
        {
            get { return _KnowledgeDataContext.Value; }
        }

        public readonly string
            RolePrompt,
            CommandPrompt,
            UploadMailISuccess,
            HintClearKnowledgeConfirmation,
            HintKnowledgeCleared;

        /// <summary>
        /// Holds the prompt text of every message already sent in the current batch so that repeats
        /// across mails can be skipped. It is static, replaced by the constructor and cleared at
        /// the start of each batch.
        /// </summary>
        public static ConcurrentDictionary<string, bool> ProcessedPrompts;

        private int _UploadMailCount;
        private bool _AutoUpload;
        private ObservableCollection<MultiItem> _AccountList;
        private MultiItem _AccountItem;
        private bool _AccountDropDownOpen;
        private string _AccountText;

        /// <summary>
        /// Formats this feature's localized UploadMailCount text with the current count; the
        /// UploadMailCount setter raises its change so the bound text refreshes.
        /// </summary>
        public string DisplayUploadMailCount
        {
            get { return GlobalHelper.CurrentLang.FormatText(Feature + "UploadMailCount", UploadMailCount); }
        }

        public int UploadMailCount
        {
            get { return _UploadMailCount; }
            set
            {
                if (Set(ref _UploadMailCount, value))
                    RaisePropertyChanged(nameof(DisplayUploadMailCount));
            }
        }

        /// <summary>
        /// While true, the AccountText setter ignores every assignment; it is raised only around
        /// clearing AccountItem.
        /// </summary>
        public bool SkipAccountText;

        public bool AutoUpload
        {
            get { return _AutoUpload; }
            set
            {
                // Set returns false when the value is unchanged, so nothing happens then.
                // Switching on while the text still equals the localized all-accounts label opens
                // the drop-down so the user can narrow the choice; switching off closes it.
                if (Set(ref _AutoUpload, value))
                    if (value)
                    {
                        if (AccountText == GlobalHelper.CurrentLang.AllAccount)
                            AccountDropDownOpen = true;
                    }
                    else
                    {
                        AccountDropDownOpen = false;
                    }
            }
        }

        public ObservableCollection<MultiItem> AccountList
        {
            get { return _AccountList; }
            set { Set(ref _AccountList, value); }
        }

        public MultiItem AccountItem
        {
            get { return _AccountItem; }
            set { Set(ref _AccountItem, value); }
        }

        public bool AccountDropDownOpen
        {
            get { return _AccountDropDownOpen; }
            set { Set(ref _AccountDropDownOpen, value); }
        }

        public string AccountText
        {
            get { return _AccountText; }
            set
            {
                if (SkipAccountText) return;
                // A value is accepted only if every entry parsed from it matches the Content of an
                // item in AccountList, so AccountList must be filled before this setter runs. An
                // accepted empty or null value is stored as the all-accounts label, which
                // CheckAccountAllowUpload treats as every account.
                if (GetSelectedItemList(value).All(account => AccountList.Any(a => a.Content == account)))
                {
                    if (string.IsNullOrEmpty(value)) value = GlobalHelper.CurrentLang.AllAccount;
                    Set(ref _AccountText, value);
                }
                else
                {
                    // A rejected value leaves the stored text as it was and clears AccountItem;
                    // SkipAccountText stays raised during that so any AccountText assignment it
                    // triggers is ignored.
                    SkipAccountText = true;
                    AccountItem = null;
                    SkipAccountText = false;
                }
            }
        }

        /// <summary>
        /// Per-batch totals shown in the success message: mails that added at least one row, and
        /// rows added. They are changed under UploadLock because parallel uploads increment them at
        /// the same time.
        /// </summary>
        public static int UploadMailI;
        public static int UploadConversation;

        /// <summary>
        /// Shared by each batch method and by UploadMailWithPython, which cancels it when its own
        /// progress step reports a stop; each batch replaces it with a new source.
        /// </summary>
        private CancellationTokenSource CancelSource;

        private readonly object UploadLock = new object();

        /// <summary>
        /// Serializes writes to ProcessedPrompts from concurrent uploads.
        /// </summary>
        private readonly object AddMessageLock = new object();

        public ICommand UploadCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }

        /// <summary>
        /// Set while UploadSelectMailList or UploadDirectoryTxtFiles runs, so a second call to
        /// either returns at once; both clear it in finally.
        /// </summary>
        private bool ManualThreadIsRun = false;

        private KnowledgeViewModel()
        {
            try
            {
                Feature = RibbonHelper.RibbonFeature.BtnKnowledge.ToString();

                ProcessedPrompts = new ConcurrentDictionary<string, bool>();

                UploadCommand = new RelayCommand(UploadCommandExecute);
                ClearCommand = new RelayCommand(ClearCommandExecute);

                // The account list is built before the configuration is read because the
                // AccountText setter validates the saved text against it. Any exception is
                // swallowed, leaving the instance partly set up.
                InitializeAccountList();
                InitializeConfig();
            }
            catch
            {
            }
        }

        public void LoadMainDataContext(AISettingViewModel aMainDataContext, System.Windows.Window aWindow = null)
        {
            this.MainDataContext = aMainDataContext;
            this.MainWindow = aWindow;
        }

        private void InitializeAccountList()
        {
            AccountList = new ObservableCollection<MultiItem>();
            // One unselected item per Outlook account, holding its SMTP address; an account whose
            // address cannot be read is skipped. Handling PropertyChanged lets each check-box
            // toggle rebuild AccountText.
            foreach (Account account in GlobalHelper.CurrentOutlook.OutlookNamespace.Accounts)
                try
                {
                    var accountEmail = new MultiItem { Content = account.SmtpAddress, Selected = false };
                    accountEmail.PropertyChanged += AccountEmail_PropertyChanged;

                    AccountList.Add(accountEmail);
                }
                catch
                {
                }
        }

        private void AccountEmail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // When SkipPropertyChanged is set, selection changes are not copied into
                // AccountText.
                if (SkipPropertyChanged) return;
                AccountText = GetSelectedItemText(AccountList);
            }
            catch
            {
            }
        }

        public string RegConfigPath { get; set; }

        public void SetRegConfigPath()
        {
            // The path is the registry window path plus the feature name. It stays unset without a
            // registry helper, and InitializeConfig sets it first because both reads depend on it.
            if (GlobalHelper.CurrentRegistry != null)
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature;
        }

        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();

                AutoUpload = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(
                    RegConfigPath,
                    $"{Feature}AutoUpload",
                    GlobalHelper.CurrentRegistry.DefaultBoolFalse);
                // AutoUpload is assigned before AccountText, so its setter compares against
                // whatever text is held at that moment rather than the saved text.
                AccountText = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(
                    RegConfigPath,
                    $"{Feature}AccountText",
                    string.Empty);
                // The stored text, or the all-accounts label for an empty saved value, is pushed
                // back onto the check boxes so the list matches it.
                UpdateItemSelections(AccountText, AccountList);
            }
            catch
            {
            }
        }

        public void SaveConfig()
        {
            try
            {
                GlobalHelper.CurrentRegistry.WriteValueToRegistry(
                    RegConfigPath,
                    $"{Feature}AutoUpload",
                    AutoUpload);

                // The all-accounts label is saved as an empty string so the stored value does not
                // depend on the display language; on load the AccountText setter turns the empty
                // value back into the label.
                GlobalHelper.CurrentRegistry.WriteValueToRegistry(
                    RegConfigPath,
                    $"{Feature}AccountText",
                    AccountText == GlobalHelper.CurrentLang.AllAccount ? "" : AccountText);
            }
            catch
            {
            }
        }

        //清除知识文本【来自APP主界面】
        public async void ClearCommandExecute()
        {
            if (!await MainDataContext.ShowAgreeMessageAsync("HintClearKnowledgeConfirmation", false, System.Windows.MessageBoxButton.YesNo))
            {
                return;
            }

            // The clear runs on a pool thread. The count is refreshed afterwards whether or not
            // the clear succeeded, so the shown figure reflects what the table now holds.
            if (await Task.Run(() => ClearEmbeddingsTableWithPython()))
            {
                await MainDataContext.ShowMessageAsync("HintKnowledgeCleared", false);
            }

            UpdateUploadMailCountWithPython();
        }

        //从邮件导入到知识【来自APP主界面】
        public async void UploadCommandExecute()
        {
            try
            {
                // Stops before any dialog opens if CheckOllama reports the embedding service as
                // unavailable.
                if (!await ZenveRo.Function.GlobalHelper.CurrentAIConfiguration.CheckOllama(false, true, true, false))
                {
                    return;
                }

                KnowledgeUploadView aKnowledgeUploadView = new KnowledgeUploadView(MainWindow);
                KnowledgeUploadViewModel aViewModel = aKnowledgeUploadView.DataContextViewModel;

                // The dialog opens only when the mail list loaded fully; a cancelled load returns
                // false and nothing is uploaded.
                if (await LoadUploadMailList(aViewModel))
                {
                    if (aKnowledgeUploadView.ShowDialog() == true)
                    {
                        try
                        {
                            bool isParallel = GlobalHelper.CurrentAIConfiguration.ParallelEmbedding;
                            // Progress is sized at two steps per checked mail. The loop below
                            // advances it once as each mail is queued, and UploadMailWithPython
                            // advances it again when that mail finishes; for example, 3 checked
                            // mails give DealCount 6.
                            int DealCount =
                                aViewModel.UploadMailList.SelectMany(account => account.CheckedChildrenIndexList).Count();
                            await MainDataContext.OnShowProgressAsync(new ProgressArgs
                            {
                                DealCount = DealCount * 2,
                                RunCount = 1,
                                TipProgressAction = "ProgressUploadMail",
                            });

                            // Counters, cancellation source and the prompt set are reset so that
                            // totals and repeat checks cover this batch only.
                            UploadMailI = UploadConversation = 0;
                            var uploadTasks = new List<Task>();
                            CancelSource = new CancellationTokenSource();

                            ProcessedPrompts.Clear();

                            bool isCancel = false;
                            foreach (var account in aViewModel.UploadMailList)
                            {
                                // Each index is the 1-based Outlook position that
                                // LoadUploadMailList stored for the mail in that account's sorted
                                // Sent Mail items.
                                var itemList = aViewModel.AccountMailItemList[account.SmtpAddress];
                                foreach (var index in account.CheckedChildrenIndexList)
                                {
                                    // A stop request from the progress view cancels the token, so
                                    // uploads already started end at their next message, and it
                                    // breaks out of both loops.
                                    if (await MainDataContext.OnUpdateProgressAsync())
                                    {
                                        CancelSource.Cancel();
                                        isCancel = true;
                                        break;
                                    }

                                    dynamic item = itemList[index];
                                    var uploadTask =
                                        UploadMailWithPython(item.Body, CancelSource.Token, MainDataContext);
                                    // With ParallelEmbedding the uploads are collected and awaited
                                    // together; otherwise each one finishes before the next mail's
                                    // progress step.
                                    if (isParallel)
                                    {
                                        uploadTasks.Add(uploadTask);
                                    }
                                    else
                                    {
                                        await uploadTask;
                                    }
                                }

                                if (isCancel) break;
                            }

                            // After a cancel, uploads already started are not awaited.
                            if (isParallel && !isCancel)
                            {
                                await Task.WhenAll(uploadTasks);
                            }
                        }
                        catch
                        {
                        }

                        await MainDataContext.OnCloseProgress(false);

                        // The totals message appears only if nothing cancelled the batch,
                        // including a cancel raised from inside UploadMailWithPython.
                        if (!CancelSource.Token.IsCancellationRequested)
                        {
                            await MainDataContext.ShowMessageAsync(Feature + "UploadMailISuccess"
                                , true
                                , UploadMailI
                                , UploadConversation
                            );
                        }

                        UpdateUploadMailCountWithPython();
                    }
                }

                aKnowledgeUploadView = null;
                aViewModel = null;
            }
            catch
            {
            }
        }

        public async Task UploadMailWithPython(string aCurrentBody, CancellationToken aCancelToken, AppViewModel aViewModel = null, ProgressView aProgress = null, string actionName = "")
        {
            try
            {
                // Without an action name the Reply action is used, so mail goes to the Reply
                // knowledge store unless the caller passes another name.
                if(string.IsNullOrEmpty(actionName))
                {
                    ActionViewModel.AIActionType actionTypeName = ActionViewModel.AIActionType.Reply;
                    actionName = actionTypeName.ToString();
                }

                // The embedding database path and prompt for the chosen action are merged into the
                // AI configuration before the action object is built.
                JObject aiConfigurationJSON = GlobalHelper.CurrentString.MergeJsonObjects(GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetEmbeddingDBNameJSON(actionName));

                var aiAction = new AIService.Action.AIActionFun(aiConfigurationJSON);

                var messages = AIMailActionViewModel.GetEmbeddingMessageListFromMail(aCurrentBody);

                bool hasUploadConversation = false;
                foreach (var message in messages)
                {
                    // Checked before each message, so a cancel can stop a mail part-way. Rows
                    // already added stay, and the final progress step for this mail is skipped.
                    if (aCancelToken.IsCancellationRequested) return;

                    // Repeated prompts are skipped only when a progress target is given, which is
                    // the batch case; a single sent mail through UploadWithPython is uploaded in
                    // full.
                    if ((aViewModel != null) || (aProgress != null))
                    {
                        // A message that cannot be parsed, or has no such field, throws, and the
                        // catch below then ends the whole mail silently without its final progress
                        // step.
                        var aCurrentPrompt = JObject.Parse(message)[GlobalHelper.CurrentAIConfiguration.EmbeddingPrompt].ToString();
                        if (ProcessedPrompts.ContainsKey(aCurrentPrompt)) continue;
                        // The prompt is recorded under AddMessageLock, and the upload then goes on
                        // whether or not this call was the one that recorded it.
                        lock (AddMessageLock)
                        {
                            if (!ProcessedPrompts.ContainsKey(aCurrentPrompt))
                                ProcessedPrompts[aCurrentPrompt] = true;
                        }
                    }

                    // Each accepted row adds one to UploadConversation, while UploadMailI grows
                    // once per mail, after the loop, if any row was accepted. For example, a mail
                    // split into 4 messages with 3 accepted adds 3 and 1.
                    var addResponse = await aiAction.AddKnowledgeRow(message);
                    if (addResponse.Response)
                    {
                        lock (UploadLock)
                        {
                            UploadConversation++;
                        }
                        hasUploadConversation = true;
                    }
                }

                if (hasUploadConversation)
                {
                    lock (UploadLock)
                    {
                        UploadMailI++;
                    }
                }

                // This is the mail's second progress step. A stop answered here cancels the shared
                // source and closes the progress, and other running uploads then end at their next
                // message.
                if (aViewModel != null)
                {
                    if (await aViewModel.OnUpdateProgressAsync(aExternalProgress: -1))
                    {
                        CancelSource?.Cancel();
                        await aViewModel.OnCloseProgress(false);
                        return;
                    }
                }
                else if (aProgress != null)
                {
                    if (await GlobalHelper.CurrentWindow.UpdateProgress(aProgress, aExternalProgress: -1))
                    {
                        CancelSource?.Cancel();
                        GlobalHelper.CurrentWindow.CloseProgressHandler(aProgress, false);
                        return;
                    }
                }
            }
            catch
            {
            }
        }

        public async Task<bool> LoadUploadMailList(KnowledgeUploadViewModel aViewModel)
        {
            // Returns false only when the user cancels the loading progress; failures within one
            // account are skipped.
            bool result = true;
            int TotalMailCount = 0;

            aViewModel.PreviewText = string.Empty;
            aViewModel.UploadMailList = new ObservableCollection<UploadMailModel>();
            aViewModel.AccountMailItemList = new Dictionary<string, Items>();


            foreach (Account account in GlobalHelper.CurrentOutlook.OutlookNamespace.Accounts)
            {
                try
                {
                    // Uses each account's Sent Mail folder, sorted newest first by ReceivedTime.
                    // The sorted collection is kept under the account's SMTP address so
                    // UploadCommandExecute indexes into the same order.
                    var itemList = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
                    // The total across all accounts sizes the loading progress at one step per
                    // item.
                    TotalMailCount += itemList.Count;

                    itemList.Sort("[ReceivedTime]", true);
                    aViewModel.AccountMailItemList[account.SmtpAddress] = itemList;

                }
                catch
                {;
                }

            }

            await MainDataContext.OnShowProgressAsync(new ProgressArgs
            {
                DealCount = TotalMailCount,
                RunCount = GlobalHelper.CurrentWindow.RunProgressLevel2,
                TipProgressAction = "ProgressLoadMail",
            });


            //发件邮箱调用API获取返回该账户所有邮件
            foreach (var keyValuePair in aViewModel.AccountMailItemList)
            {
                var smtpAddress = keyValuePair.Key;
                var itemList = keyValuePair.Value;
                try
                {
                    var uploadAccount =
                        new UploadMailModel
                        (
                            smtpAddress,
                            UploadMailType.Account,
                            itemList
                        );

                    // Outlook collections are 1-based, so i runs from 1 to Count and is stored as
                    // the child's index. Items of other types still take a progress step but get
                    // no child.
                    for (int i = 1; i <= itemList.Count; i++)
                    {
                        dynamic item = itemList[i];
                        if (await MainDataContext.OnUpdateProgressAsync())
                        {
                            result = false;
                            break;
                        }

                        if (item is MailItem)
                        {
                            var mailItem =
                                new UploadMailModel
                                (
                                    UploadMailType.MailItem,
                                    uploadAccount,
                                    i
                                );

                            uploadAccount.Children.Add(mailItem);
                        }
                    }

                    if (!result) break;

                    // Accounts without any mail item are left out of the list shown in the dialog.
                    if (uploadAccount.Children.Count > 0)
                    {
                        aViewModel.UploadMailList.Add(uploadAccount);
                    }
                }
                catch
                {
                    ;
                }
            }

            // The progress closes both after a full load and after a cancel.
            await MainDataContext.OnCloseProgress(false);
            return result;
        }

        //检查账户是否允许上传
        public bool CheckAccountAllowUpload(string aSenderAddress)
        {
            try
            {
                // With auto-upload off, every sender is rejected; the all-accounts label accepts
                // every sender; otherwise the sender must be one of the selected addresses. Any
                // exception counts as not allowed.
                if (!AutoUpload) return false;
                if (AccountText == GlobalHelper.CurrentLang.AllAccount) return true;

                return GetSelectedItemList(AccountText).Contains(aSenderAddress);
            }
            catch { }

            return false;
        }

        //仅邮件上传【来自邮件发送】
        public async void UploadWithPython(MailItem aMailItem)
        {
            // The sender check runs first, so nothing further is done for accounts not chosen for
            // auto-upload.
            if (!GlobalHelper.CurrentKnowledge.CheckAccountAllowUpload(ZenveRo.Function.GlobalHelper.CurrentOutlook.GetSenderSmtpAddress(aMailItem))) return;

            string currentBody = aMailItem.Body;
            // This local source hides the field and is never cancelled, so the upload runs to its
            // end. With no progress target, no repeat check or progress step is made, though the
            // shared counters still grow.
            CancellationTokenSource CancelSource = new CancellationTokenSource();
            if (!await ZenveRo.Function.GlobalHelper.CurrentAIConfiguration.CheckOllama(false, true, false, false))
            {
                return;
            }

            await UploadMailWithPython(
                aCurrentBody: currentBody,
                aCancelToken: CancelSource.Token
                );
            return;
        }

        public void UpdateUploadMailCountWithPython()
        {
            // The count stays 0 if reading the Reply knowledge table fails, so a failure shows as
            // an empty store.
            var tblCount = 0;
            try
            {
                tblCount = new AIService.Action.AIActionFun(GlobalHelper.CurrentString.MergeJsonObjects(GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetEmbeddingDBNameJSON(ActionViewModel.AIActionType.Reply.ToString()))).GetKnowledgeRowCount();
            }
            catch { }
            UploadMailCount = tblCount;
        }

        public bool ClearEmbeddingsTableWithPython()
        {
            try
            {
                ActionViewModel.AIActionType actionTypeName = ActionViewModel.AIActionType.Reply;
                // Clears the Reply store only; any exception gives false.
                return new AIService.Action.AIActionFun(GlobalHelper.CurrentString.MergeJsonObjects(GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetEmbeddingDBNameJSON(actionTypeName.ToString()))).ClearKnowledgeTable();
            }
            catch { }

            return false;
        }

        public static JObject GetEmbeddingDBNameJSON(string actionName)
        {
            // The database path is the Outlook application data path plus the name built from the
            // action name, so Reply and AIChat uploads resolve their stores separately. The
            // embedding prompt comes from the localized resources.
            return new JObject
            {
                [GlobalHelper.CurrentAIConfiguration.EmbeddingDBName] = GlobalHelper.CurrentOutlook.ApplicationDataPath + AIMailActionViewModel.AIMailActionEmbeddingDBName(actionName),
                [GlobalHelper.CurrentAIConfiguration.AIEmbeddingPrompt] = GlobalHelper.CurrentLang.GetXMLText("HintAIMailActionEmbeddingPrompt"),
            };
        }

        //上传选中邮件【来自邮件浏览界面】
        public async Task UploadSelectMailList(string aFeatureName)
        {
            string featureText = GlobalHelper.CurrentLang.GetXMLText(aFeatureName);

            // Returns at once if a manual upload is already running; the early returns inside try
            // still pass through finally, which clears the flag.
            if (ManualThreadIsRun)
                return;

            ManualThreadIsRun = true;

            try
            {
                if (!await ZenveRo.Function.GlobalHelper.CurrentAIConfiguration.CheckOllama(false, true, true, false))
                {
                    return;
                }

                // Works on the active explorer's current selection, which is 1-based; an empty
                // selection shows a hint and ends.
                var explorer = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveExplorer();
                Selection selection = explorer.Selection;
                int selectionCount = selection.Count;

                if (selectionCount == 0)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage($"HintUploadMailINotSelect", aTitleText: featureText);
                    return;
                }

                if (!await GlobalHelper.CurrentDialog.ShowAgreeMessage($"HintUploadMailIConfirmation"
                        , null
                        , featureText
                        , false
                        , System.Windows.MessageBoxButton.YesNo
                        , selectionCount))
                {
                    return;
                }

                bool isParallel = GlobalHelper.CurrentAIConfiguration.ParallelEmbedding;
                // Two steps per selected item, as in UploadCommandExecute, but a selected item
                // that is not a MailItem advances the progress only once. Example: 5 selected with
                // 4 mails gives DealCount 10, of which at most 9 steps are taken.
                ProgressView progress = GlobalHelper.CurrentWindow.ShowProgress(new ProgressArgs
                {
                    DealCount = selectionCount * 2,
                    RunCount = 1,
                    TipProgressAction = "ProgressUploadMail",
                    Title = aFeatureName,
                });

                UploadMailI = UploadConversation = 0;

                var uploadTasks = new List<Task>();
                CancelSource = new CancellationTokenSource();

                ProcessedPrompts.Clear();

                bool isCancel = false;
                for (int i = 1; i <= selectionCount; i++)
                {
                    if (await GlobalHelper.CurrentWindow.UpdateProgress(progress))
                    {
                        CancelSource.Cancel();
                        isCancel = true;
                        break;
                    }

                    try
                    {
                        // An item that cannot be read is skipped and the loop moves to the next
                        // selection.
                        MailItem item = selection[i] as MailItem;
                        if (item != null)
                        {
                            var currentBody = item.Body;
                            var uploadTask =
                                UploadMailWithPython(
                                    aCurrentBody: currentBody,
                                    aCancelToken: CancelSource.Token,
                                    aProgress: progress
                                    );
                            if (isParallel)
                            {
                                uploadTasks.Add(uploadTask);
                            }
                            else
                            {
                                await uploadTask;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // After a cancel, started uploads are not awaited before the progress closes.
                if (isParallel && !isCancel)
                {
                    await Task.WhenAll(uploadTasks);
                }

                GlobalHelper.CurrentWindow.CloseProgressHandler(progress, false);

                if (!CancelSource.Token.IsCancellationRequested)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage(Feature + "UploadMailISuccess"
                        , aTitleText: featureText
                        , args: new object[] { UploadMailI, UploadConversation }
                    );
                }
                return;
            }
            catch
            {
            }
            finally
            {
                ManualThreadIsRun = false;
            }
        }

        public async Task UploadDirectoryTxtFiles(string aDirectoryPath)
        {
            // Shares the same guard as UploadSelectMailList, so only one manual upload of either
            // kind runs at a time.
            if (ManualThreadIsRun)
                return;
            ManualThreadIsRun = true;

            try
            {
                // 获取目录下所有的文本文件
                IEnumerable<string> txtFiles = Directory.EnumerateFiles(aDirectoryPath, "*.txt");
                // Count walks the directory once and the foreach walks it again; EnumerateFiles
                // without a SearchOption lists only top-level .txt files.
                int fileCount = txtFiles.Count();

                if (fileCount == 0)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage("没有找到任何.txt文件进行上传。", null, "", false);
                    return;
                }

                if (!await GlobalHelper.CurrentDialog.ShowAgreeMessageText($"确认要上传目录{aDirectoryPath}下的{fileCount}个文本文件吗？"
                        , null
                        , ""
                        , false
                        , System.Windows.MessageBoxButton.YesNo))
                {
                    return;
                }


                // Two steps per file: one as it is queued and one when its upload finishes.
                ProgressView progress = GlobalHelper.CurrentWindow.ShowProgress(new ProgressArgs
                {
                    DealCount = fileCount * 2,
                    RunCount = 1,
                });

                var uploadTasks = new List<Task>();
                CancelSource = new CancellationTokenSource();

                // Only the prompt set is reset; this method reports unreadable files rather than
                // the mail and row totals.
                ProcessedPrompts.Clear();
                int unreadCount = 0;

                // 遍历所有文件
                foreach (var filePath in txtFiles)
                {
                    if (await GlobalHelper.CurrentWindow.UpdateProgress(progress))
                    {
                        CancelSource.Cancel();
                        break;
                    }

                    try
                    {
                        // 读取文本文件的内容
                        string currentBody = File.ReadAllText(filePath);
                        // Text files always upload in parallel, whatever ParallelEmbedding says,
                        // under the AIChat action and its own store path.
                        var uploadTask =
                            UploadMailWithPython(
                                aCurrentBody: currentBody,
                                aCancelToken: CancelSource.Token,
                                aProgress: progress,
                                actionName: ActionViewModel.AIActionType.AIChat.ToString()
                                );
                        uploadTasks.Add(uploadTask);
                    }
                    catch
                    {
                        // A file that cannot be read is counted and skipped; its first progress
                        // step has already been taken.
                        unreadCount++;
                    }
                }

                // Unlike the mail batches, started uploads are awaited even after a cancel, so the
                // progress closes only once they have stopped.
                await Task.WhenAll(uploadTasks);

                GlobalHelper.CurrentWindow.CloseProgressHandler(progress, false);

                if (!CancelSource.Token.IsCancellationRequested)
                {
                    await GlobalHelper.CurrentDialog.ShowMessageText(unreadCount == 0 ? "文本文件全部上传成功" : $"有{unreadCount}个文本文件无法读取，未上传");
                }

                return;
            }
            catch
            {
            }
            finally
            {
                ManualThreadIsRun = false;
            }
        }
    }
}
