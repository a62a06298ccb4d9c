/*
 * Backs the AI settings dialog and holds static helpers that open the settings dialog or the
 * JalbetorAIGuide dialog modally. Accepting a dialog saves the shared configurations on
 * GlobalHelper, and any other result reloads them through InitializeConfig. The view model keeps
 * only the selected menu index, which it restores from and writes to the registry under a key
 * built from Feature.
 */
using System;
using System.Collections.ObjectModel;

using System.ServiceModel.Configuration;
using System.Threading.Tasks;
using System.Windows;
using CytaNo.ViewModels;
using CytaNo.Views;
using ZenveRo.Function;
using ZenveRo.TaskPane;

using ZenveRo.Views;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// AI配置
    /// </summary>
    internal class AISettingViewModel : AppViewModel, IRegistryBase
    {
        #region 绑定属性
        /// <summary>
        /// Backing field for SettingIndex, which InitializeConfig loads from the registry and
        /// SaveConfig writes back under the value name Feature plus "SettingIndex".
        /// </summary>
        private int _SettingIndex;
        public int SettingIndex
        {
            get
            {
                return _SettingIndex;
            }
            set
            {
                Set(ref _SettingIndex, value);
            }
        }
        /// <summary>
        /// Both visibility properties read the same AllowRunAI flag, and nothing in this class
        /// raises a change notification for them.
        /// </summary>
        public bool ActionVisibility
        {
            get
            {
                return GlobalHelper.CurrentAIConfiguration.AllowRunAI;
            }
        }
        public bool KnowledgeVisibility
        {
            get
            {
                return GlobalHelper.CurrentAIConfiguration.AllowRunAI;
            }
        }
        #endregion

        #region Model View
        public AISettingViewModel() : base()
        {
            try
            {
                // Feature must be assigned before InitializeConfig, because both the registry path
                // and the value name are built from it; any failure is swallowed so construction
                // still completes.
                Feature = RibbonHelper.RibbonFeature.BtnAISetting.ToString();
                InitializeConfig();
            }
            catch { }
        }
        #endregion

        #region AIConfiguration
        /// <summary>
        /// Returns true without a dialog when AI is already allowed, or when CheckAppRegistration
        /// passes, in which case the configuration is saved first; otherwise it asks for agreement
        /// and, if given, returns the settings dialog's result, while declining or an exception
        /// gives false.
        /// </summary>
        public static async Task<bool> CheckAIConfigurationInitialize()
        {
            if (!GlobalHelper.CurrentAIConfiguration.AllowRunAI)
            {
                if (GlobalHelper.CurrentAIConfiguration.CheckAppRegistration())
                {
                    GlobalHelper.CurrentAIConfiguration.SaveConfig();
                }
                else
                {
                    try
                    {
                        if (await GlobalHelper.CurrentDialog.ShowAgreeMessage("HintAIConfigurationInitialize"))
                        {
                            return RunAISetting();
                        }
                    }
                    catch { }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 显示AI设置
        /// </summary>
        /// <param name="aSettingIndex">索引菜单位置: -1上次页面 0AI配置 1操作 2知识库</param>
        public static bool RunAISetting(int aSettingIndex = -1)
        {

            try
            {
                // ShowDialog returns a nullable bool; only true counts as accepted, so false or
                // null re-initializes all three configurations and drops unsaved in-memory
                // changes.
                var lAISettingView = new AISettingView(aSettingIndex);
                var dialogResult = lAISettingView.ShowDialog();
                if (dialogResult == true)
                {
                    GlobalHelper.CurrentAIConfiguration.SaveConfig();
                    GlobalHelper.CurrentKnowledge.SaveConfig();
                    GlobalHelper.CurrentAction.SaveConfig();
                    return true;
                }
                else
                {
                    GlobalHelper.CurrentAIConfiguration.InitializeConfig();
                    GlobalHelper.CurrentKnowledge.InitializeConfig();
                    GlobalHelper.CurrentAction.InitializeConfig();
                    return false;
                }
            }
            catch { }
            // Reached when constructing, showing or saving throws, so a failed save reports false.
            return false;
        }
        /// <summary>
        /// 弹出JalbetorAIGuide欢迎界面
        /// </summary>
        public static bool RunJalbetorAIGuideSetting()
        {
            try
            {
                // Builds a separate collection with the same items in the same order, so adding or
                // removing entries in the guide leaves ActionList itself unchanged.
                var lActionList = new ObservableCollection<ActionBaseViewModel.AIActionBase>();
                for (var cAactionIndex = 0; cAactionIndex < GlobalHelper.CurrentAction.ActionList.Count; cAactionIndex++)
                {
                    var lActionItem = GlobalHelper.CurrentAction.ActionList[cAactionIndex];
                    lActionList.Add(lActionItem);
                }
                var lGuideView = new JalbetorAIGuideView(lActionList);
                var dialogResult = lGuideView.ShowDialog();
                if (dialogResult == true)
                {
                    GlobalHelper.CurrentAIConfiguration.SaveConfig();
                    return true;
                }
                else
                {
                    GlobalHelper.CurrentAIConfiguration.InitializeConfig();
                    return false;
                }
            }
            catch { }
            return false;
        }
        #endregion

        #region IRegistryBase 属性与方法
        /// <summary>
        /// 注册表路径
        /// </summary>
        public string RegConfigPath
        {
            get;
            set;
        }
        /// <summary>
        /// 设置注册表路径
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                // No separator is inserted between RegistryWindowPath and Feature; if
                // CurrentRegistry is null, RegConfigPath keeps its previous value.
                RegConfigPath = $"{GlobalHelper.CurrentRegistry.RegistryWindowPath}{Feature}";
            }
        }
        /// <summary>
        /// 初始化配置文件
        /// </summary>
        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
                // Falls back to DefaultIndex when the value is absent; if CurrentRegistry is null
                // the call throws, the exception is swallowed and SettingIndex stays 0.
                SettingIndex = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, $"{Feature}SettingIndex", GlobalHelper.CurrentRegistry.DefaultIndex);
            }
            catch { }
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                // Depends on RegConfigPath having been set by InitializeConfig, which the
                // constructor calls.
                GlobalHelper.CurrentRegistry.WriteValueToRegistry<int>(RegConfigPath, $"{Feature}SettingIndex", SettingIndex);
            }
            catch { }
        }
        #endregion
    }
}
