/*
 * Keeps the layout of an Outlook custom task pane for one feature: CurrentArgs holds visibility,
 * dock position, width and, for a floating pane, height. InitializeConfig reads these from the
 * registry under the common path plus Feature. InitializeTaskPane applies them to a newly created
 * pane, SaveTaskPane copies the live pane's state back into CurrentArgs, and SaveConfig writes
 * CurrentArgs to the registry. So Feature must be set before InitializeConfig, and SaveTaskPane
 * must run before SaveConfig for the user's changes to be stored. The static members walk the pane
 * dictionary shared through GlobalHelper.CurrentOutlook, whose content controls may be mail or
 * chat panes, and most methods swallow exceptions, so a failure leaves fields partly updated
 * without notice.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CytaNo.Function;
using CytaNo.ViewModels;
using CytaNo.Views;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.TaskPane;
using ZenveRo.Views;
using Markdig;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.CodeDom;
using System.Collections.Generic;

using System.Linq.Expressions;
using System.Windows;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// TaskPane参数
    /// </summary>
    internal class TaskPaneArgs
    {
        /// <summary>
        /// 显示TaskPane
        /// </summary>
        public bool Visible;
        /// <summary>
        /// 停靠位置
        /// </summary>
        public MsoCTPDockPosition DockPosition;
        /// <summary>
        /// 宽度
        /// </summary>
        public int Width;
        /// <summary>
        /// 高度
        /// </summary>
        public int Height;

    }

    /// <summary>
    /// TaskPane基类
    /// </summary>
    internal abstract class BaseTaskPaneViewModel : FeatureViewModel, IRegistryBase
    {
        #region 属性
        /// <summary>
        /// 当前参数
        /// </summary>
        public TaskPaneArgs CurrentArgs;
        /// <summary>
        /// 当前窗格
        /// </summary>
        public CustomTaskPane CurrentTaskPane;
        /// <summary>
        /// 默认显示TaskPane
        /// </summary>
        public bool DefaultTaskPaneVisible = false;
        /// <summary>
        /// 默认TaskPane停靠位置
        /// </summary>
        public int DefaultTaskPaneDockPosition;
        /// <summary>
        /// 获取展开TaskPane宽度
        /// </summary>
        public abstract int GetExpandedTaskPaneWidth(CustomTaskPane aFeatureTaskPane);
        /// <summary>
        /// 获取展开TaskPane高度
        /// </summary>
        public abstract int GetExpandedTaskPaneHeight(CustomTaskPane aFeatureTaskPane);
        #endregion

        #region Model View
        public BaseTaskPaneViewModel() : base()
        {
            // Created here, before any subclass constructor body runs, so a subclass constructor
            // can call InitializeConfig, which writes into it; until then every field holds its
            // type default.
            CurrentArgs = new TaskPaneArgs();
        }
        #endregion

        #region Common
        /// <summary>
        /// Releases the content of every pane in the shared dictionary and then empties it; no
        /// instance's CurrentTaskPane is touched, so each keeps pointing at its released pane.
        /// </summary>
        public static void Release()
        {
            try
            {
                foreach (var lCurrentTaskPaneKey in GlobalHelper.CurrentOutlook.ShowTaskPaneDic.Keys)
                {
                    var lCurrentTaskPane = GlobalHelper.CurrentOutlook.ShowTaskPaneDic[lCurrentTaskPaneKey];
                    // The inner try lets a pane whose release throws be skipped while the others
                    // are still released; an exception from the loop itself is swallowed by the
                    // outer try and skips the Clear.
                    try
                    {
                        var lCurrentMailTaskPane = lCurrentTaskPane.ContentControl as AIMailActionTaskPane;
                        if (lCurrentMailTaskPane != null)
                        {
                            lCurrentMailTaskPane.Release();
                        }
                        (lCurrentTaskPane.ContentControl as AIChatActionTaskPane)?.Release();
                    }
                    catch { }
                    lCurrentTaskPane = null;
                }
                GlobalHelper.CurrentOutlook.ShowTaskPaneDic.Clear();
            }
            catch { }
        }
        /// <summary>
        /// Releases this feature's pane in the given window: the content is released as a mail
        /// pane, or else as a chat pane, CurrentTaskPane is cleared and the dictionary entry is
        /// removed. Because CurrentTaskPane becomes null, a later SaveTaskPane or
        /// SynchronizeTaskPane does nothing, so the layout must be saved before this call.
        /// </summary>
        public void Release(object aWindow)
        {
            try
            {
                if (CurrentTaskPane != null)
                {
                    var lCurrentMailTaskPane = CurrentTaskPane.ContentControl as AIMailActionTaskPane;
                    if (lCurrentMailTaskPane != null)
                    {
                        lCurrentMailTaskPane.Release();
                    }
                    else
                    {
                        var lCurrentChatTaskPane = CurrentTaskPane.ContentControl as AIChatActionTaskPane;
                        if (lCurrentChatTaskPane != null)
                        {
                            lCurrentChatTaskPane.Release();
                        }
                    }
                    CurrentTaskPane = null;
                }
                // Runs even when CurrentTaskPane was already null, so the entry for Feature and
                // aWindow is dropped in either case; an exception during the release above skips
                // it.
                DeleteTaskPane(Feature, aWindow);
            }
            catch { }
        }
        /// <summary>
        /// 更新控件文本
        /// </summary>
        public static void UpdateControlText(bool aOnlyUpdateSetting)
        {
            // aOnlyUpdateSetting reaches only mail panes, because the chat pane's
            // UpdateControlText takes no argument; the dictionary is only read here, never
            // changed.
            try
            {
                foreach (var lCurrentTaskPaneKey in GlobalHelper.CurrentOutlook.ShowTaskPaneDic.Keys)
                {
                    var lCurrentTaskPane = GlobalHelper.CurrentOutlook.ShowTaskPaneDic[lCurrentTaskPaneKey];
                    try
                    {
                        var lCurrentMailTaskPane = lCurrentTaskPane.ContentControl as AIMailActionTaskPane;
                        if (lCurrentMailTaskPane != null)
                        {
                            lCurrentMailTaskPane.UpdateControlText(aOnlyUpdateSetting);
                        }
                        (lCurrentTaskPane.ContentControl as AIChatActionTaskPane)?.UpdateControlText();
                    }
                    catch { }
                    lCurrentTaskPane = null;
                }
            }
            catch { }
        }
        #endregion

        #region Custom TaskPane
        /// <summary>
        /// 保存窗格
        /// </summary>
        public void SaveTaskPane()
        {
            try
            {
                if (CurrentTaskPane != null)
                {
                    // Height is copied only while the pane floats, so a docked pane leaves the
                    // earlier Height in CurrentArgs; nothing reaches the registry until
                    // SaveConfig.
                    CurrentArgs.Visible = CurrentTaskPane.Visible;
                    CurrentArgs.DockPosition = CurrentTaskPane.DockPosition;
                    CurrentArgs.Width = CurrentTaskPane.Width;
                    if (CurrentArgs.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                    {
                        CurrentArgs.Height = CurrentTaskPane.Height;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// 同到窗格
        /// </summary>
        public void SynchronizeTaskPane()
        {
            try
            {
                if (CurrentTaskPane != null)
                {
                    // The reverse of SaveTaskPane, again setting Height only for a floating pane;
                    // with no bound pane nothing happens.
                    CurrentTaskPane.Visible = CurrentArgs.Visible;
                    CurrentTaskPane.DockPosition = CurrentArgs.DockPosition;
                    CurrentTaskPane.Width = CurrentArgs.Width;
                    if (CurrentArgs.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                    {
                        CurrentTaskPane.Height = CurrentArgs.Height;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// 设置当前窗格
        /// </summary>
        public void SetCurrentTaskPane(object aWindow)
        {
            // SaveTaskPane, SynchronizeTaskPane and ItemSelectionChange act only on the pane bound
            // here, so they do nothing until this has run for a window.
            this.CurrentTaskPane = GlobalHelper.CurrentOutlook.GetTaskPane(Feature, aWindow);
        }
        /// <summary>
        /// 删除窗格
        /// </summary>
        public void DeleteTaskPane(string aFunctionName, object aWindow)
        {
            // Only the dictionary entry is removed; the pane content is not released here, which
            // Release(object) does before calling this.
            var lTaskPaneKey = GlobalHelper.CurrentOutlook.GetTaskPaneKey(aFunctionName, aWindow);
            if (GlobalHelper.CurrentOutlook.ShowTaskPaneDic.ContainsKey(lTaskPaneKey))
            {
                GlobalHelper.CurrentOutlook.ShowTaskPaneDic.Remove(lTaskPaneKey);
            }
        }
        /// <summary>
        /// 初始化窗格(必须在修改过TaskPane之后调用)
        /// </summary>
        /// <param name="aFeatureTaskPane"></param>
        public void InitializeTaskPane(CustomTaskPane aFeatureTaskPane)
        {
            try
            {
                // Forbids docking at the top or bottom of the window.
                aFeatureTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
                aFeatureTaskPane.DockPosition = CurrentArgs.DockPosition;
                // InitializeConfig passes DefaultInteger as the default for Width, so that value
                // means no width was stored and the content's expanded width is used. For example,
                // on first start the pane opens at GetExpandedTaskPaneWidth, while a stored 350 is
                // applied as is. Visible is not set by this method.
                aFeatureTaskPane.Width = CurrentArgs.Width == GlobalHelper.CurrentRegistry.DefaultInteger ? GetExpandedTaskPaneWidth(aFeatureTaskPane) : CurrentArgs.Width;
                if (CurrentArgs.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    // Same fallback for Height, applied only to a floating pane; in the mail
                    // subclass the getters cast the content, and a throw lands in the catch below,
                    // leaving later settings unapplied.
                    aFeatureTaskPane.Height = CurrentArgs.Height == GlobalHelper.CurrentRegistry.DefaultInteger ? GetExpandedTaskPaneHeight(aFeatureTaskPane) : CurrentArgs.Height;
                }
            }
            catch { }
        }
        #endregion

        #region IRegistryItem 属性与方法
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
                // Plain concatenation with Feature, so Feature must be set first; with no
                // CurrentRegistry the path keeps its previous value.
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryCommonPath + Feature;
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
                // Each value falls back to the feature's defaults when the registry holds none; if
                // CurrentRegistry is null this read throws, the catch swallows it, and CurrentArgs
                // keeps its type defaults.
                CurrentArgs.Visible = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<bool>(RegConfigPath, "Visible", DefaultTaskPaneVisible);
                CurrentArgs.DockPosition = (MsoCTPDockPosition)GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, "DockPosition", DefaultTaskPaneDockPosition);
                CurrentArgs.Width = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, "Width", GlobalHelper.CurrentRegistry.DefaultInteger);
                // Height is read only when the stored dock position is floating; otherwise
                // CurrentArgs.Height keeps its previous value.
                if (CurrentArgs.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    CurrentArgs.Height = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, "Height", GlobalHelper.CurrentRegistry.DefaultInteger);
                }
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
                // A floating position is never written; it is replaced by the default dock
                // position. CurrentArgs itself is changed, so a later SynchronizeTaskPane docks
                // the pane there as well; for example, a floating mail pane is stored as docked
                // right.
                if (CurrentArgs.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    CurrentArgs.DockPosition = (MsoCTPDockPosition)DefaultTaskPaneDockPosition;
                }
                GlobalHelper.CurrentRegistry.WriteValueToRegistry<bool>(RegConfigPath, "Visible", CurrentArgs.Visible);
                GlobalHelper.CurrentRegistry.WriteValueToRegistry<int>(RegConfigPath, "DockPosition", (int)CurrentArgs.DockPosition);
                GlobalHelper.CurrentRegistry.WriteValueToRegistry<int>(RegConfigPath, "Width", CurrentArgs.Width);
                if (CurrentArgs.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    GlobalHelper.CurrentRegistry.WriteValueToRegistry<int>(RegConfigPath, "Height", CurrentArgs.Height);
                }
            }
            catch { }
        }
        #endregion
    }

    /// <summary>
    /// AIMail操作窗格
    /// </summary>
    internal class AIMailActionTaskPaneViewModel : BaseTaskPaneViewModel
    {
        #region 属性
        /// <summary>
        /// Asks the mail pane control for its own preferred width; the cast throws if the pane
        /// holds any other content.
        /// </summary>
        public override int GetExpandedTaskPaneWidth(CustomTaskPane aFeatureTaskPane)
        {
            return ((AIMailActionTaskPane)aFeatureTaskPane.ContentControl).GetExpandedTaskPaneWidth();
        }
        public override int GetExpandedTaskPaneHeight(CustomTaskPane aFeatureTaskPane)
        {
            return ((AIMailActionTaskPane)aFeatureTaskPane.ContentControl).GetExpandedTaskPaneHeight();
        }
        #endregion

        #region Model View
        public AIMailActionTaskPaneViewModel() : base()
        {
            // Feature comes from the ribbon toggle's name and is set before InitializeConfig,
            // which builds the registry path from it; the pane starts hidden and docked right when
            // the registry has no values.
            this.Feature = RibbonHelper.RibbonFeature.tbtnAIMailAction.ToString();
            this.DefaultTaskPaneVisible = false;
            this.DefaultTaskPaneDockPosition = (int)MsoCTPDockPosition.msoCTPDockPositionRight;
            InitializeConfig();
        }
        #endregion

        #region Outlook TaskPane
        public void ItemSelectionChange(Microsoft.Office.Interop.Outlook.MailItem aMailItem)
        {
            try
            {
                // Passes the newly selected mail to the pane's content only while a pane is bound,
                // that is, after SetCurrentTaskPane and before Release(object); errors are
                // swallowed.
                if (this.CurrentTaskPane != null)
                {
                    ((AIMailActionTaskPane)this.CurrentTaskPane.ContentControl).ItemSelectionChange(aMailItem);
                }
            }
            catch { }
        }
        #endregion
    }
}
