/*
 * Holds the AI action settings as one lazily created instance: a list of actions, each with a
 * role, command text and target language index, plus the index of the action being edited.
 * Construction loads localized names and texts keyed by the feature name. It then restores the
 * list from the registry as JSON, or builds defaults from localized role and command templates.
 * The bound properties RoleValue, CommandValue and the language properties all read through the
 * action at ActionIndex, so changing that index re-announces them. SaveConfig writes the list and
 * index back under the same registry keys that InitializeConfig reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using CytaNo.ViewModels;
using ZenveRo.Function;
using Newtonsoft.Json;

namespace ZenveRo.ViewModels
{
    internal class ActionViewModel : ActionBaseViewModel, IRegistryBase
    {
        /// <summary>
        /// Lazy defers construction until the first read of ActionDataContext, and the private
        /// constructor makes this the only instance.
        /// </summary>
        private static readonly Lazy<ActionViewModel> _ActionDataContext = new Lazy<ActionViewModel>(() => new ActionViewModel());
        /// <summary>
        /// Assigned only by LoadMainDataContext; the reset confirmation dialog is shown through it,
        /// so it must be loaded before ResetCommand runs.
        /// </summary>
        public AISettingViewModel MainDataContext { get; private set; }

        public static ActionViewModel ActionDataContext
        {
            get { return _ActionDataContext.Value; }
        }

        public string RoleValue
        {
            get
            {
                return Action?.Role;
            }
            set
            {
                // Writes into the current action object itself, so the edit lands in the list that
                // SaveConfig serializes.
                if (Action.Role != value)
                {
                    Action.Role = value;
                    RaisePropertyChanged(nameof(RoleValue));
                }
            }
        }

        public string CommandValue
        {
            get
            {
                return Action?.Command;
            }
            set
            {
                if (Action.Command != value)
                {
                    Action.Command = value;
                    RaisePropertyChanged(nameof(CommandValue));
                }
            }
        }

        private int _ActionIndex;

        public int ActionIndex
        {
            get
            {
                return _ActionIndex;
            }
            // Every property below reads through Action, which is ActionList[ActionIndex], so they
            // are re-announced unconditionally, even when the index does not change;
            // ResetCommandExecute relies on this to refresh the view after editing the model
            // directly.
            set
            {
                Set(ref _ActionIndex, value);
                RaisePropertyChanged(nameof(RoleValue));
                RaisePropertyChanged(nameof(CommandValue));
                RaisePropertyChanged(nameof(LanguageVisibility));
                RaisePropertyChanged(nameof(Language));
                RaisePropertyChanged(nameof(LanguageIndex));
            }
        }

        public string ResetToolTip
        {
            get
            {
                return GlobalHelper.CurrentLang.GetXMLText($"{Feature}ResetToolTip", false);
            }
        }

        public int LanguageIndex
        {
            get
            {
                // Falls back to 0 when there is no current action.
                return Action?.LanguageIndex ?? 0;
            }
            set
            {
                if (Action.LanguageIndex != value)
                {
                    Action.LanguageIndex = value;
                    RaisePropertyChanged(nameof(LanguageIndex));
                }
            }
        }

        public List<string> _LanguageList;

        public List<string> LanguageList
        {
            get
            {
                return _LanguageList;
            }
            set
            {
                Set(ref _LanguageList, value);
            }
        }

        public Visibility LanguageVisibility
        {
            get
            {
                // Only Reply (Index 0) and Translate (Index 3) actions show the target language
                // choice.
                if (ReplyAction || TranslateAction)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        public string Language
        {
            get
            {
                return GlobalHelper.CurrentLang.FormatText($"{Feature}Language", Action.Tag);
            }
        }

        public bool ReplyAction
        {
            get
            {
                return Action.Type == AIActionType.Reply;
            }
        }

        public bool TranslateAction
        {
            get
            {
                return Action.Type == AIActionType.Translate;
            }
        }

        public AIAction Action
        {
            get
            {
                // Indexes the list directly, so ActionList must be set and ActionIndex in range;
                // InitializeActionList clamps the index for this.
                return ActionList[ActionIndex];
            }
        }

        public ObservableCollection<AIAction> ActionList { get; set; }

        public ICommand ResetCommand { get; private set; }

        public enum AIActionType
        {
            Reply = 0,
            Polish,
            Summary,
            Translate,
            AIChat
        }

        public class AIAction : AIActionBase
        {
            [JsonIgnore]
            public AIActionType Type
            {
                get
                {
                    // The type is derived by casting the stored Index, for example Index 3 gives
                    // Translate. JsonIgnore keeps it out of the registry JSON, since it can be
                    // recomputed.
                    return (AIActionType)Index;
                }
            }
        }

        private ActionViewModel()
        {
            try
            {
                // Feature is set first because every resource key and the registry path are built
                // from it.
                Feature = Function.RibbonHelper.RibbonFeature.BtnAction.ToString();

                // Must run before InitializeActionList, which sizes the list from NameList.
                InitializeActionText();
                ImageNameList = new string[] { "ReplyWithMail", "Pen", "Note", "Translate" };
                Image32NameList = new string[] { "ReplyWithMail32", "Pen32", "Note32", "Translate32" };
                ResetCommand = new RelayCommand<AIAction>(ResetCommandExecute);

                InitializeConfig();
                // InitializeConfig may already have restored a list; this call keeps it only if
                // its count matches the localized name count, otherwise it rebuilds defaults.
                InitializeActionList();
                LoadLanguageList();
            }
            catch
            {

            }
        }

        public void InitializeActionText()
        {
            NameList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Name");
            TagList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Tag");
            DescriptionList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Description");
            UrlList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Url");
        }

        public void LoadMainDataContext(AISettingViewModel aMainDataContext)
        {
            MainDataContext = aMainDataContext;
        }

        public void InitializeActionList()
        {
            var aCount = NameList.Count;
            // If NameList has 4 names and the registry held 4 actions, the stored ones are kept;
            // with 5 stored actions, all are replaced by defaults.
            if (ActionList == null || ActionList.Count != aCount)
            {
                ActionList = new ObservableCollection<AIAction>();
                var aRoleList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Role");
                var aCmdList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Command");

                for (int i = 0; i < aCount; i++)
                {
                    // Each command template has {0} replaced by the native title of the current UI
                    // language, and the language index starts at 0.
                    AIAction aiAction = new AIAction
                    {
                        Index = i,
                        Role = aRoleList[i],
                        Command = string.Format(aCmdList[i], GlobalHelper.CurrentLang.CurrentLanguageInfo.NativeTitle),
                        LanguageIndex = 0,
                    };
                    ActionList.Add(aiAction);
                }
            }
            // Resets an index restored from the registry that points past the list.
            if (ActionIndex >= ActionList.Count)
            {
                ActionIndex = 0;
            }
        }

        public string RegConfigPath { get; set; }
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                // When no registry object exists, RegConfigPath keeps its previous value.
                RegConfigPath = $"{GlobalHelper.CurrentRegistry.RegistryWindowPath}{Feature}";
            }
        }

        private async void ResetCommandExecute(AIAction aiAction)
        {
            try
            {
                // A null command parameter falls back to the selected action.
                aiAction = aiAction ?? ActionList[ActionIndex];
                // Declining the prompt returns with nothing changed; any exception, such as a
                // missing MainDataContext, is swallowed by the catch below.
                bool aAgree = await MainDataContext.ShowAgreeMessageAsync("HintActionResetConfirmation", false, MessageBoxButton.YesNo, aiAction.Name);

                if (!aAgree)
                {
                    return;
                }

                var roleList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Role");
                var cmdList = GlobalHelper.CurrentLang.GetXMLTextList($"{Feature}Command");

                string langName = GlobalHelper.CurrentLang.CurrentLanguageInfo.NativeTitle;

                // 替换命令中的语言
                for (int ci = 0; ci < cmdList.Count; ci++)
                {
                    cmdList[ci] = string.Format(cmdList[ci], langName);
                }
                // Defaults are picked by the action's own Index, so a reset yields the same role
                // and command that InitializeActionList builds for that slot.
                aiAction.Role = roleList[aiAction.Index];
                aiAction.Command = cmdList[aiAction.Index];
                aiAction.LanguageIndex = 0;

                // Role and Command were set on the model, bypassing the RoleValue and CommandValue
                // setters. Assigning the index selects the reset action and raises the change
                // notifications the view needs.
                ActionIndex = aiAction.Index;
            }
            catch
            {

            }
        }

        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
                // An empty default means no list has been saved yet, which leads to the else
                // branch.
                string aActionList = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, "ActionList", string.Empty);
                if (!string.IsNullOrEmpty(aActionList))
                {
                    ActionList = JsonConvert.DeserializeObject<ObservableCollection<AIAction>>(aActionList);
                    // The index key is prefixed with Feature while the list key is not; SaveConfig
                    // writes under the same two names.
                    ActionIndex = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, $"{Feature}ActionIndex", GlobalHelper.CurrentRegistry.DefaultIndex);
                }
                else
                {
                    // Clearing the list forces InitializeActionList to rebuild defaults whatever
                    // the counts are.
                    ActionList = null;
                    InitializeActionList();
                }
            }
            catch
            {

            }
        }

        public void SaveConfig()
        {
            try
            {
                // Index is stored with each action, while Type is left out and recomputed on load.
                string aActionList = JsonConvert.SerializeObject(ActionList);
                GlobalHelper.CurrentRegistry.WriteValueToRegistry(RegConfigPath, "ActionList", aActionList);
                GlobalHelper.CurrentRegistry.WriteValueToRegistry(RegConfigPath, $"{Feature}ActionIndex", ActionIndex);
            }
            catch
            {

            }
        }

        public void LoadLanguageList()
        {
            // Reads the target language choices from the localized TargetLanguage list, so they
            // follow the UI language current when this runs.
            LanguageList = GlobalHelper.CurrentLang.GetXMLTextList("TargetLanguage");
        }
    }
}
