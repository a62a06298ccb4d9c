/*
 * Shared WPF window helper that finds a window's controls, replaces their captions with
 * language-resource text while recording the original captions, restores and saves control state
 * in the registry, and attaches tooltips, help icons and context menus; it also drives a progress
 * window and wraps DPI scaling, text measurement and process launching. TraverseChildControls
 * walks the visual tree through FindVisualChildren and splits the controls into a content list and
 * a config list. UpdateControlText consumes the content list, and InitializeControlConfig and
 * SaveControlConfig consume the config list, all keyed by control Name. Each registry value name
 * is the control Name plus a suffix from GlobalHelperBase.CurrentRegistry, so load and save must
 * use the same path and names. Progress runs as ShowProgress, then UpdateProgress once per step,
 * then CloseProgressHandler, with one ProgressArgs object carrying counters and timestamps between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using CytaNo.Controls;
using CytaNo.Models;
using System.IO;
using Binding = System.Windows.Data.Binding;
using System.Collections.ObjectModel;
using System.Threading;
using CytaNo.ViewModels;
using Window = System.Windows.Window;
using CytaNo.Function;
using System.Net.NetworkInformation;
using System.Net.Http;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using System.Windows.Data;
using System.Globalization;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Media.Animation;
using Paragraph = System.Windows.Documents.Paragraph;
using CytaNo.Views;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using DrawingColor = System.Drawing.Color;
using GalaSoft.MvvmLight.Messaging;

namespace CytaNo.Function
{
    /// <summary>
    /// Instance state is limited to OfficeHwnd, UIContext, the stopwatch and its ShowTip flag.
    /// Tooltip and elapsed-time calls made from UpdateControlText, AddToolTipIcon and SetProgress
    /// go through GlobalHelperBase.CurrentWindow, so they run on whichever instance that points to,
    /// not necessarily this one.
    /// </summary>
    public class WindowHelperBase
    {
        #region Predefined configuration control lists
        /// <summary>
        /// Static, so one list is shared by every instance and lives for the whole process.
        /// </summary>
        static public List<string> OnlyConfigList = new List<string>();
        #endregion

        #region  Resource keys
        //索引
        public readonly string BtnAIConfiguration = "btnAIConfig"; //AI 配置按钮索引
        public readonly string BtnJalbetorAIGuide = "btnJalbetorAIGuide"; //jalbetor ai 指南按钮索引
        public readonly string BtnPromptManager = "btnPromptManager"; //提示词管理按钮索引
        public readonly string DataContext = "DataContext"; //绑定用的数据源
        public readonly string JalbetorAITitle = "JalbetorAITitle"; //jalbetor AI 前面部分
        public readonly string JalbetorAITitleSummarized = "JalbetorAITitleSummarized"; //jalbetor AI 前面部分，简化版
        public readonly string JalbetorAIFeatureStatus = "JalbetorAIFeatureStatus"; //jalbetor ai 功能状态
        public readonly string JalbetorAIPreview = "JalbetorAIPreview"; //jalbetor AI 预览

        //进度条
        public readonly string ProgressCancel = "ProgressCancel";
        public readonly string ProgressPreparing = "ProgressPreparing";
        public readonly string ProgressPreparingLoadMail = "ProgressPreparingLoadMail";
        public readonly string ProgressPreparingConnect = "ProgressPreparingConnect";
        /// <summary>
        /// ProgressMarquee and ProgressContinuous are the default TipProgress keys chosen by
        /// NeedShowProgress. The text they resolve to is used as a composite format string in
        /// SetProgress: the continuous one receives three arguments (action, percent, elapsed) and
        /// the marquee one receives two (action, elapsed).
        /// </summary>
        public readonly string ProgressMarquee = "ProgressMarquee";
        public readonly string ProgressContinuous = "ProgressContinuous";
        public readonly string ProgressHandle = "ProgressHandle";
        public readonly string ProgressCheck = "ProgressCheck";
        public readonly string ProgressChange = "ProgressChange";
        public readonly string ProgressRemove = "ProgressRemove";
        public readonly string ProgressReverse = "ProgressReverse";
        public readonly string ProgressAdd = "ProgressAdd";
        public readonly string ProgressUndo = "ProgressUndo";
        public readonly string ProgressDownload = "ProgressDownload";
        public readonly string Direction = "Direction";
        public readonly string ToolTip = "ToolTip";
        public readonly string IconToolTip = "IconToolTip";
        /// <summary>
        /// Appended to a feature name by GetHelpURL to form a lookup key; for example, feature
        /// "Ocr" gives "OcrHelpUrl".
        /// </summary>
        public readonly string HelpUrl = "HelpUrl"; //帮助的URL地址
        public readonly string BtnNext = "btnNext"; //下一步按钮索引
        public readonly string BtnBack = "btnBack"; //返回按钮索引
        public readonly string Recommend = "Recommend"; //推荐标记
        public readonly string Free = "Free"; //免费功能标记
        public readonly string LocalFree = "LocalFree"; //本地免费标记
        public readonly string Introduction = "Introduction"; //介绍
        public readonly string BtnClear = "BtnClear"; //清除

        public readonly string Header = "Header"; //标题   

        public readonly string TargetLanguage = "TargetLanguage"; //翻译目标语言
        public readonly string ImportDocuments = "ImportDocuments"; //导入文档
        public readonly string IntelPreview = "IntelPreview"; //智能助手预览
                                                              //帮助
        public virtual string MainAppHelpURL { get { return "https://www.vendor.example/"; } }

        #endregion
        #region Constant definition
        /// <summary>
        /// Composite format used by SetAutoExtractList: {0} receives the lookup ID and {1} the
        /// control's current caption, so each entry is one context element.
        /// </summary>
        public readonly string LangNode = "<context name=\"{0}\">{1}</context>";
        public readonly string AutoExtractFile = "AutoExtract.txt";
        /// <summary>
        /// Accumulates time between ToggleTimer(true) and ToggleTimer(false); it is reset after
        /// each stop, and ShowTip decides whether the measured time is shown.
        /// </summary>
        Stopwatch CurrentStopwatch = new Stopwatch();
        bool ShowTip;
        #endregion

        //运行运行速度级别
        public readonly int RunProgressLevel0 = 10;
        public readonly int RunProgressLevel1 = 100;
        public readonly int RunProgressLevel2 = 1000;
        public readonly int RunProgressLevel3 = 10000;
        public readonly int RunProgressLevel4 = 100000;
        public readonly int RunProgressLevel5 = 500000;

        //Office窗口句柄
        public IntPtr OfficeHwnd;

        //当前UI线程
        public SynchronizationContext UIContext;

        //窗口构造函数
        public WindowHelperBase(IntPtr aOfficeHwnd)
        {
            // Stores the host window handle as given.
            OfficeHwnd = aOfficeHwnd;

            LoadControl Controls = new LoadControl();
            // Captures the synchronization context of the constructing thread; a thread without
            // one yields null, so construct on the UI thread if UIContext is meant to post back to
            // it.
            UIContext = SynchronizationContext.Current;
        }

        #region  Window initialization
        //检查窗口是否第一次初始化
        public bool WindowIsFristinitialize(string aRegConfigPath)
        {
            // True when the registry path is missing, meaning no configuration was ever saved
            // under it; InitializeControlConfig uses this flag to leave XAML defaults in place on
            // a first run.
            return !GlobalHelperBase.CurrentRegistry.DoesRegistryPathExist(aRegConfigPath);
        }
        #endregion

        #region  Controls
        /// <summary>
        /// Traverse all child controls
        /// </summary>
        /// <param name="aParent"></param>
        public void TraverseChildControls(DependencyObject aParent, List<Control> aConfigControlSkipList,
         ref List<Control> aContentControlList, ref List<Control> aConfigControlList)
        {
            // 获取所有子控件
            var lAllChildControls = FindVisualChildren<Control>(aParent).ToList();

            //获取标题，内容子控件
            aContentControlList = lAllChildControls.Where((c => c is Label || c is CheckBox || c is Button ||
            c is RadioButton || c is Expander)).ToList();
            //获取配置子控件
            aConfigControlList = lAllChildControls.Where((c => (c is TextBox || c is CheckBox || c is RichTextBox ||
            c is RadioButton || c is TabControl || c is PasswordBox || c is ComboBox || c is NumericUpDown || c is Expander)
             && !aConfigControlSkipList.Contains(c))).ToList();
        }

        //递归查找可视子控件
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject aReference) where T : DependencyObject
        {
            // Yields matches lazily in depth-first order, each child before its own descendants; a
            // null reference yields nothing.
            if (aReference != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(aReference); i++)
                {
                    DependencyObject lChild = VisualTreeHelper.GetChild(aReference, i);
                    if (lChild != null && lChild is T)
                    {
                        yield return (T)lChild;
                    }

                    //只深入布局容器
                    if (lChild is Grid || lChild is StackPanel || lChild is TabControl || lChild is TabItem ||
                        lChild is ScrollViewer || lChild is ScrollContentPresenter)
                    {
                        // Only Grid, StackPanel, TabControl, TabItem, ScrollViewer and
                        // ScrollContentPresenter are descended into, so controls nested under any
                        // other element type are not returned. A TabControl is both yielded (when
                        // T matches) and searched.
                        foreach (T lChildOfChild in FindVisualChildren<T>(lChild))
                        {
                            yield return lChildOfChild;
                        }
                    }
                }
            }
        }

        //获取控件内容
        public string GetControlContent(Control aControl)
        {
            // Maps the control type to its caption: a Button goes through GetButtonText, a
            // CheckBox, RadioButton or Label uses Content, and an Expander uses Header. Other
            // types, and any exception such as a null Content, give the empty string.
            string lResultText = "";

            try
            {
                if (aControl is Button)
                {
                    // The result of GetButtonText is returned unchanged, so it can be null when
                    // the button's Content is null.
                    lResultText = GetButtonText((Button)aControl);
                    return lResultText;
                }
                else if (aControl is CheckBox)
                {
                    lResultText = ((CheckBox)aControl).Content.ToString();
                    return lResultText;
                }
                else if (aControl is RadioButton)
                {
                    lResultText = ((RadioButton)aControl).Content.ToString();
                    return lResultText;
                }
                else if (aControl is Label)
                {
                    lResultText = ((Label)aControl).Content.ToString();
                    return lResultText;
                }
                else if (aControl is Expander)
                {
                    lResultText = ((Expander)aControl).Header.ToString();
                    return lResultText;
                }
            }
            catch
            {

            }
            return lResultText;
        }

        //更新控件标题
        public void UpdateControlText(string aFeature, List<Control> aContentControlList, List<string> aAutoExtractList)
        {
            #region 更新标题
            // The control list is only read here; the auto-extract list grows by one entry for
            // each named control that has a caption.
            if (aContentControlList == null) { return; }

            //更换标题语言
            foreach (Control lControl in aContentControlList)
            {
                // The lookup runs before the caption is replaced, so the entry recorded through
                // GetControlText holds the caption from XAML, not the translated one.
                string lControlText = GetControlText(lControl, aFeature, aAutoExtractList);
                // An empty lookup leaves the control's existing caption in place.
                if (!string.IsNullOrEmpty(lControlText))
                {
                    if (lControl is Button)
                    {
                        SetButtonText((Button)lControl, lControlText);
                    }
                    else if (lControl is CheckBox)
                    {
                        ((CheckBox)lControl).Content = lControlText;
                    }
                    else if (lControl is RadioButton)
                    {
                        ((RadioButton)lControl).Content = lControlText;
                    }
                    else if (lControl is Label)
                    {
                        ((Label)lControl).Content = lControlText;
                    }
                    else if (lControl is Expander)
                    {
                        ((Expander)lControl).Header = lControlText;
                    }
                }

                // Tooltip sources are tried in a fixed order and only the first one present is
                // applied: Tag (as an image resource name), then feature+Name+"ToolTip",
                // Name+"ToolTip", feature+Name+"IconToolTip" and Name+"IconToolTip". With feature
                // "Ocr" and control "chkAuto", "OcrchkAutoToolTip" is tried before
                // "chkAutoToolTip".
                if (lControl.Tag != null)
                {
                    GlobalHelperBase.CurrentWindow.AddToolTipIcon(lControl, lControl.Tag.ToString(), true);
                }
                else if (!string.IsNullOrEmpty(GlobalHelperBase.CurrentLang.GetXMLText(aFeature + lControl.Name + "ToolTip", false)))
                {
                    GlobalHelperBase.CurrentWindow.AddToolTipText(lControl, GlobalHelperBase.CurrentLang.GetXMLText(aFeature + lControl.Name + "ToolTip", false));
                }
                else if (!string.IsNullOrEmpty(GlobalHelperBase.CurrentLang.GetXMLText(lControl.Name + "ToolTip", false)))
                {
                    GlobalHelperBase.CurrentWindow.AddToolTipText(lControl, GlobalHelperBase.CurrentLang.GetXMLText(lControl.Name + "ToolTip", false));
                }
                else if (!string.IsNullOrEmpty(GlobalHelperBase.CurrentLang.GetXMLText(aFeature + lControl.Name + "IconToolTip", false)))
                {
                    // The IconToolTip variants add a clickable help icon whose dialog title is the
                    // caption just resolved; that title is empty when no translation was found.
                    GlobalHelperBase.CurrentWindow.AddToolTipIcon(lControl, GlobalHelperBase.CurrentLang.GetXMLText(aFeature + lControl.Name + "IconToolTip", false), false, lControlText);
                }
                else if (!string.IsNullOrEmpty(GlobalHelperBase.CurrentLang.GetXMLText(lControl.Name + "IconToolTip", false)))
                {
                    GlobalHelperBase.CurrentWindow.AddToolTipIcon(lControl, GlobalHelperBase.CurrentLang.GetXMLText(lControl.Name + "IconToolTip", false), false, lControlText);
                }
            }
            #endregion
        }

        //初始化配置
        public void InitializeControlConfig(bool aFristinitialize, string aRegConfigPath, List<Control> aConfigControlList)
        {
            // On a first run nothing is read, so the controls keep their XAML defaults until
            // SaveControlConfig writes them.
            if (aFristinitialize) { return; }
            if (aConfigControlList == null) { return; }

            // Scratch index shared by the TabControl branch and the non-editable ComboBox branch;
            // each branch reassigns it before use.
            int lIndex = 0;

            foreach (Control lControl in aConfigControlList)
            {
                // Each control is handled in its own try, so a bad or missing value skips only
                // that control.
                try
                {
                    // CheckBox, RadioButton and Expander state are each stored under Name plus
                    // RegistrySelectedKey, with false as the default.
                    if (lControl is CheckBox)
                    {
                        var lCheckBox = (CheckBox)lControl;
                        lCheckBox.IsChecked = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lCheckBox.Name + GlobalHelperBase.CurrentRegistry.RegistrySelectedKey, GlobalHelperBase.CurrentRegistry.DefaultBoolFalse);
                    }
                    else if (lControl is RadioButton)
                    {
                        var lRadioButton = (RadioButton)lControl;
                        lRadioButton.IsChecked = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lRadioButton.Name + GlobalHelperBase.CurrentRegistry.RegistrySelectedKey, GlobalHelperBase.CurrentRegistry.DefaultBoolFalse);
                    }
                    else if (lControl is Expander)
                    {
                        var lExpander = (Expander)lControl;
                        lExpander.IsExpanded = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lExpander.Name + GlobalHelperBase.CurrentRegistry.RegistrySelectedKey, GlobalHelperBase.CurrentRegistry.DefaultBoolFalse);
                    }
                    else if (lControl is TabControl)
                    {
                        var lBaseTabControl = (TabControl)lControl;

                        if (lControl is MetroTabControl)
                        {
                            #region 读取选项卡可见性
                            MetroTabControl lTabControl = lControl as MetroTabControl;
                            // Tab visibility is a positional bool list written by
                            // SaveControlConfig. The loop stops at the shorter of tab count and
                            // list length, so tabs beyond the saved list keep their current
                            // visibility.
                            List<bool> lConfigList = GlobalHelperBase.CurrentRegistry.ReadListFromRegistry<bool>(aRegConfigPath, lTabControl.Name + GlobalHelperBase.CurrentRegistry.RegistryVisibilityKey);
                            for (int key = 0; key < lTabControl.Items.Count && key < lConfigList.Count; key++)
                            {
                                if (lTabControl.Items[key] is MetroTabItem)
                                {
                                    var item = (MetroTabItem)lTabControl.Items[key];
                                    // Only closable MetroTabItems take the stored visibility;
                                    // other tabs stay as declared even though the list holds
                                    // entries for them.
                                    if (item.CloseButtonEnabled)
                                    {
                                        item.Visibility = lConfigList[key] ? Visibility.Visible : Visibility.Collapsed;
                                    }
                                }
                            }
                            #endregion
                        }

                        lIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lBaseTabControl.Name + GlobalHelperBase.CurrentRegistry.RegistryIndex, GlobalHelperBase.CurrentRegistry.DefaultIndex);
                        // A stored index outside 0..Items.Count-1, for example after tabs were
                        // removed, is ignored and the current selection stays.
                        if (lIndex >= 0 && lIndex < lBaseTabControl.Items.Count)
                        {
                            lBaseTabControl.SelectedIndex = lIndex;
                        }
                    }
                    else if (lControl is NumericUpDown)
                    {
                        var lNumericUpDown = lControl as NumericUpDown;
                        // NumericUpDown uses RegistryValueKey with the integer default.
                        lNumericUpDown.Value = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lNumericUpDown.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, GlobalHelperBase.CurrentRegistry.DefaultInteger);
                    }
                    else if (lControl is TextBox)
                    {
                        var lTextBox = (TextBox)lControl;
                        lTextBox.Text = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lTextBox.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, GlobalHelperBase.CurrentRegistry.DefaultString);
                    }
                    else if (lControl is PasswordBox)
                    {
                        var lPasswordBox = (PasswordBox)lControl;
                        lPasswordBox.Password = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lPasswordBox.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, GlobalHelperBase.CurrentRegistry.DefaultString);
                    }
                    else if (lControl is RichTextBox)
                    {
                        var lRichTextBox = (RichTextBox)lControl;
                        var lRichValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lRichTextBox.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, GlobalHelperBase.CurrentRegistry.DefaultString);
                        //使用 FlowDocument 的内容直接替代 RichTextBox 中的当前内容，这种方法在不重建对象的情况下维护 XAML 绑定
                        lRichTextBox.Document.Blocks.Clear(); // 移除所有现有的块
                        // Each stored line becomes its own Paragraph. SaveControlConfig reads the
                        // document back as plain text, so line structure survives but formatting
                        // does not.
                        foreach (string lLine in GlobalHelperBase.CurrentString.Split(lRichValue, GlobalHelperBase.CurrentString.NewLineBreak))
                        {
                            lRichTextBox.Document.Blocks.Add(new Paragraph(new Run(lLine)));
                        }
                    }
                    else if (lControl is ComboBox)
                    {
                        var lComboBox = (ComboBox)lControl;
                        // Editable combo boxes persist their whole item list, the recent-values
                        // list built by AddComboBoxItems; non-editable ones persist only the
                        // selected index.
                        if (lComboBox.IsEditable)
                        {
                            var lSaveList = GlobalHelperBase.CurrentRegistry.ReadListFromRegistry<string>(aRegConfigPath, lComboBox.Name + GlobalHelperBase.CurrentRegistry.RegistryParts);
                            // Filled in place so bindings to this ObservableCollection instance
                            // keep working; an ItemsSource of any other type is left alone.
                            ObservableCollection<string> lLastList = lComboBox.ItemsSource as ObservableCollection<string>; //读取列表控件
                            if (lLastList != null)
                            {
                                // An empty saved list leaves the current items and text untouched.
                                if (lSaveList.Count > 0)
                                {
                                    if (lLastList.Count > 0)
                                    {
                                        lLastList.Clear();
                                    }

                                    foreach (var item in lSaveList)
                                    {
                                        lLastList.Add(item);
                                    }
                                    // Index 0 is the most recent value, because AddComboBoxItems
                                    // always inserts at the front.
                                    lComboBox.Text = lLastList[0];
                                }
                            }
                        }
                        else
                        {
                            lIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry(aRegConfigPath, lComboBox.Name + GlobalHelperBase.CurrentRegistry.RegistryIndex, GlobalHelperBase.CurrentRegistry.DefaultIndex);
                            if (lIndex >= 0 && lIndex < lComboBox.Items.Count)
                            {
                                lComboBox.SelectedIndex = lIndex;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        //保存控件配置
        public void SaveControlConfig(string aRegConfigPath, List<Control> aConfigControlList)
        {
            // Mirror of InitializeControlConfig: each branch writes the value that the matching
            // load branch reads, under the same Name plus suffix.
            if (aConfigControlList == null) { return; }

            foreach (Control lControl in aConfigControlList)
            {
                try
                {
                    if (lControl is CheckBox)
                    {
                        var lCheckBox = (CheckBox)lControl;
                        // IsChecked is a nullable bool and is passed as it is, so an indeterminate
                        // three-state CheckBox passes null.
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lCheckBox.Name + GlobalHelperBase.CurrentRegistry.RegistrySelectedKey, lCheckBox.IsChecked);
                    }
                    else if (lControl is RadioButton)
                    {
                        var lRadioButton = (RadioButton)lControl;
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lRadioButton.Name + GlobalHelperBase.CurrentRegistry.RegistrySelectedKey, lRadioButton.IsChecked);
                    }
                    else if (lControl is Expander)
                    {
                        var lExpander = (Expander)lControl;
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lExpander.Name + GlobalHelperBase.CurrentRegistry.RegistrySelectedKey, lExpander.IsExpanded);
                    }
                    else if (lControl is TabControl)
                    {
                        var lBaseTabControl = (TabControl)lControl;
                        if (lControl is MetroTabControl)
                        {
                            MetroTabControl lTabControl = lControl as MetroTabControl;
                            List<bool> lConfigList = new List<bool>();
                            // Visibility is recorded for every tab, closable or not, so list
                            // positions line up with Items indexes on load.
                            foreach (TabItem item in lTabControl.Items)
                            {
                                lConfigList.Add(item.Visibility == Visibility.Visible);
                            }

                            GlobalHelperBase.CurrentRegistry.WriteListToRegistry<bool>(aRegConfigPath, lTabControl.Name + GlobalHelperBase.CurrentRegistry.RegistryVisibilityKey, lConfigList);
                        }

                        // Written as a string, while the load side reads it through
                        // ReadValueFromRegistry with an integer default.
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lBaseTabControl.Name + GlobalHelperBase.CurrentRegistry.RegistryIndex, lBaseTabControl.SelectedIndex.ToString());
                    }
                    else if (lControl is NumericUpDown)
                    {
                        var lNumericUpDown = lControl as NumericUpDown;
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lNumericUpDown.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, lNumericUpDown.Value);
                    }
                    else if (lControl is TextBox)
                    {
                        var lTextBox = (TextBox)lControl;
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lTextBox.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, lTextBox.Text);
                    }
                    else if (lControl is PasswordBox)
                    {
                        var lPasswordBox = (PasswordBox)lControl;
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lPasswordBox.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, lPasswordBox.Password);
                    }
                    else if (lControl is RichTextBox)
                    {
                        var lRichTextBox = (RichTextBox)lControl;
                        string lRichTextBoxContents = new TextRange(lRichTextBox.Document.ContentStart, lRichTextBox.Document.ContentEnd).Text;
                        // TextRange.Text ends with a line break after the last paragraph. Removing
                        // one trailing NewLineBreak keeps each save-and-load cycle from adding an
                        // empty paragraph: when NewLineBreak is "\r\n", paragraphs "a" and "b"
                        // read as "a\r\nb\r\n" and are stored as "a\r\nb".
                        if (lRichTextBoxContents.EndsWith(GlobalHelperBase.CurrentString.NewLineBreak))
                        {
                            lRichTextBoxContents = lRichTextBoxContents.Substring(0, lRichTextBoxContents.Length - GlobalHelperBase.CurrentString.NewLineBreak.Length);
                        }
                        GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lRichTextBox.Name + GlobalHelperBase.CurrentRegistry.RegistryValueKey, lRichTextBoxContents);
                    }
                    else if (lControl is ComboBox)
                    {
                        var lComboBox = (ComboBox)lControl;
                        if (lComboBox.IsEditable)
                        {
                            ObservableCollection<string> lLastList = lComboBox.ItemsSource as ObservableCollection<string>; //读取列表控件
                            // An empty list, or one that is not an ObservableCollection, writes
                            // nothing, so an earlier saved list stays in the registry.
                            if (lLastList != null && lLastList.Count > 0)
                            {
                                List<string> lSaveList = new List<string>(lLastList);
                                GlobalHelperBase.CurrentRegistry.WriteListToRegistry(aRegConfigPath, lComboBox.Name + GlobalHelperBase.CurrentRegistry.RegistryParts, lSaveList);
                            }
                        }
                        else
                        {
                            GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(aRegConfigPath, lComboBox.Name + GlobalHelperBase.CurrentRegistry.RegistryIndex, lComboBox.SelectedIndex.ToString());
                        }
                    }
                }
                catch { }
            }
        }

        //获取控件文本
        public string GetControlText(Control aControl, string aTitleID, List<string> aAutoExtractList)
        {
            string lControlText = "";

            // A control without a Name gets no text and no auto-extract entry, because both are
            // keyed by the name.
            string lControlName = aControl.Name;
            if (lControlName == "") { return lControlText; }

            // Title ID "Ocr" and name "btnStart" give "OcrbtnStart". If that key has no text, the
            // plain "btnStart" key is tried, so a shared caption can be defined once for all
            // features.
            string lControlNameID = aTitleID + lControlName;
            SetAutoExtractList(aControl, lControlNameID, aAutoExtractList);

            lControlText = GlobalHelperBase.CurrentLang.GetXMLText(lControlNameID, false);

            if (lControlText == "")
            {
                lControlText = GlobalHelperBase.CurrentLang.GetXMLText(lControlName, false);
            }

            return lControlText;
        }

        //自动抽取控件内容
        private void SetAutoExtractList(Control aControl, string aID, List<string> aAutoExtractList)
        {
            try
            {
                // Records the control's current caption as a context node: ID "OcrbtnStart" with
                // caption "Start" becomes a context element named OcrbtnStart wrapping Start.
                // Failures, such as a null list, are swallowed so extraction never stops
                // localization.
                string lContent = GetControlContent(aControl);
                if (!string.IsNullOrEmpty(lContent))
                {
                    aAutoExtractList.Add(string.Format(LangNode, aID, lContent));
                }
            }
            catch
            {

            }
        }

        //设置按钮宽度
        public void FitButtonWidth(Button aButton)
        {
            // The fixed padding of 32 is scaled by the display DPI inside
            // GetControlWidthBasedOnText.
            FitControlToTextWidth(aButton, 32);
        }

        //根据按钮长度能大优先原则使控件宽度
        public void FitControlToTextWidth(Control aControl, double aExtraPadding)
        {
            try
            {
                string lButtonText = GetControlContent(aControl);
                if (!string.IsNullOrEmpty(lButtonText))
                {
                    double lTextWidth = GetControlWidthBasedOnText(aControl, lButtonText, aExtraPadding);
                    // The control only ever grows: a measured width at or below ActualWidth leaves
                    // Width unset. Before the first layout ActualWidth is 0, so any non-empty
                    // caption sets Width.
                    if (lTextWidth > aControl.ActualWidth)
                    {
                        aControl.Width = lTextWidth;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Measures the caption with the control's own font family, style, weight, stretch and
        /// size, then adds the padding after DPI scaling. Text measuring 60 with padding 32 at a
        /// DPI scale of 1.5 gives 60 + 48 = 108. Any failure returns 0.
        /// </summary>
        public double GetControlWidthBasedOnText(Control aControl, string aControlText, double aExtraPadding)
        {
            double lTextWidth = 0;
            try
            {
                // 使用控件样式信息初始化 Typeface
                Typeface typeface = new Typeface(aControl.FontFamily, aControl.FontStyle, aControl.FontWeight, aControl.FontStretch);

                // 创建 FormattedText 对象，用于测量文本宽度
                FormattedText formattedText = new FormattedText(
                    aControlText,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    aControl.FontSize,
                    (System.Windows.Media.Brush)aControl.GetValue(Control.ForegroundProperty)
                );

                // 计算文本宽度，考虑 DPI 缩放和 FontSize 变化的影响
                lTextWidth = formattedText.Width + AdjustValueByDPI(aExtraPadding, aControl);
            }
            catch { }

            return lTextWidth;
        }

        //计算最大标签宽度
        public double CalculateMaxLabelWidth(double aExtraPadding, params string[] aTextList)
        {
            // Measures each string with a fresh Label's default font settings and keeps the
            // largest width; with no strings the result is 0.
            double maxWidth = 0;

            foreach (var text in aTextList)
            {
                Label label = new Label();

                double lTextWidth = GetControlWidthBasedOnText(label, text, aExtraPadding);

                if (lTextWidth > maxWidth)
                {
                    maxWidth = lTextWidth;
                }
            }

            return maxWidth;
        }

        //获取按钮文本
        public string GetButtonText(Button aButton)
        {
            // Check if aButton.Content is ContentControl, return empty if true
            if (aButton.Content is ContentControl)
            {
                // Content that is itself a ContentControl yields an empty caption, so such buttons
                // are neither extracted nor resized by their text.
                return "";
            }

            // Handle the case where the Content is a StackPanel
            if (aButton.Content is StackPanel stackPanel)
            {
                // Only the first TextBlock in a StackPanel is read. A StackPanel without one falls
                // through to Content.ToString(), which gives the panel's type name.
                foreach (var child in stackPanel.Children)
                {
                    if (child is TextBlock tb)
                    {
                        return tb.Text;
                    }
                }
            }

            // Directly return the content if it's not a ContentControl or StackPanel
            return aButton.Content?.ToString();
        }

        //设置按钮文本
        public bool SetButtonText(Button aButton, string aNewText)
        {
            // Check if aButton.Content is ContentControl, return false if true
            if (aButton.Content is ContentControl)
            {
                return false;
            }

            // Handle the case where the Content is a StackPanel
            if (aButton.Content is StackPanel stackPanel)
            {
                // Every TextBlock in the StackPanel receives the new text, unlike GetButtonText,
                // which reads only the first.
                foreach (var child in stackPanel.Children)
                {
                    if (child is TextBlock tb)
                    {
                        tb.Text = aNewText;
                    }
                }

                // True is returned only in this StackPanel case. ContentControl content is left
                // unchanged and plain content is replaced; both of those paths return false.
                return true;
            }

            // Otherwise replace the content directly
            aButton.Content = aNewText;

            return false;
        }
        #endregion

        #region ComboBox
        //添加控件项目
        public string AddComboBoxItems(string aValue, ExtendedObservableCollection<string> aList)
        {
            // Maintains a most-recent-first list capped at 10 entries and returns the value now at
            // the front. [a, b, c] with "c" becomes [c, a, b]; adding "a" to [a, b, c] leaves it
            // unchanged; an eleventh distinct value pushes the oldest off the end.
            string lResult = aValue;

            try
            {
                // Null or empty input changes nothing and is returned as given.
                if (string.IsNullOrEmpty(aValue))
                {
                    return lResult;
                }

                if (aList.Contains(aValue))
                {
                    // When the value is already first, the method returns before any
                    // remove-and-insert, so the collection raises no change notifications.
                    if (aList.IndexOf(aValue) == 0)
                    {
                        return lResult;
                    }

                    aList.Remove(aValue);
                }

                aList.Insert(0, aValue);

                while (aList.Count > 10)
                {
                    aList.RemoveAt(aList.Count - 1);
                }

                lResult = aList[0];
            }
            catch { }

            return lResult;
        }
        #endregion

        #region  UserControls
        //添加说明提示
        public void AddToolTipIcon(FrameworkElement aControl, string aToolTip, bool aImageToolTip = false, string aTitleText = "")
        {
            // Builds a small icon button and shows it through a ToolTipAdorner on the control. In
            // image mode its tooltip is the named image resource. Otherwise its tooltip is the
            // text, and clicking it opens a message dialog with the same text and aTitleText as
            // title, owned by the control's window.
            try
            {
                // An empty tooltip adds nothing.
                if (aToolTip == "") { return; }

                //创建可以单击的问号控件
                Button lToolTipControl = new Button()
                {
                    Style = GlobalHelperBase.CurrentTheme.GetGenericStyle("IconButtonStyle"),
                    ContentTemplate = GlobalHelperBase.CurrentTheme.GetImageTemplate("Information", false),
                };

                if (aImageToolTip)
                {
                    GlobalHelperBase.CurrentWindow.AddImageToolTip(lToolTipControl, aToolTip);
                }
                else
                {
                    AddToolTipText(lToolTipControl, aToolTip);
                    lToolTipControl.Click += (sender, e) =>
                    {
                        GlobalHelperBase.CurrentDialog.ShowMessageText(aToolTip, Window.GetWindow(aControl), aTitleText);
                    };
                }

                //增加问号图标和右下角显示提示
                var lAdornerLayer = AdornerLayer.GetAdornerLayer(aControl);
                // When there is no adorner layer above the control, no icon is added and the call
                // does nothing visible. Each call adds another adorner, so two calls on one
                // control show two icons.
                if (lAdornerLayer != null)
                {
                    var lToolTipAdorner = new ToolTipAdorner(aControl, lToolTipControl);
                    lAdornerLayer.Add(lToolTipAdorner);
                }
            }
            catch { }
        }

        //添加说明图片
        public void AddImageToolTip(FrameworkElement aControl, string aResourceName)
        {
            try
            {
                if (aResourceName == "") { return; }

                var lToolTip = new System.Windows.Controls.ToolTip();
                // Any existing ToolTip on the control is replaced, not merged; an empty resource
                // name leaves it as it is.
                lToolTip.Content = GlobalHelperBase.CurrentTheme.GetViewImageControl(aResourceName);

                aControl.ToolTip = lToolTip;
            }
            catch { }
        }

        //添加说明提示
        public void AddToolTip(FrameworkElement aControl, string aContentID, params object[] args)
        {
            try
            {
                // aContentID is a language key formatted with args by CurrentLang.FormatText; if
                // formatting throws, no tooltip is set.
                string lResult = GlobalHelperBase.CurrentLang.FormatText(aContentID, args);

                AddToolTipText(aControl, lResult);
            }
            catch { }
        }

        //添加说明提示
        public void AddToolTipText(FrameworkElement aControl, string aContent)
        {
            try
            {
                // Empty text leaves any existing tooltip; otherwise that tooltip is replaced.
                if (aContent == "") { return; }

                var lToolTip = new System.Windows.Controls.ToolTip();
                lToolTip.Content = aContent;

                aControl.ToolTip = lToolTip;
            }
            catch { }
        }

        //添加右键菜单
        public void AddContextMenu(string aFeature, Control aControl, RoutedEventHandler aClickedHandler, Func<object, Control> aGetIconFunc = null)
        {
            try
            {
                // Menu item texts come from a language list keyed by feature plus control name; an
                // empty list leaves any existing ContextMenu untouched.
                List<string> lMenuItemList = GlobalHelperBase.CurrentLang.GetXMLTextList(aFeature.ToString() + aControl.Name);
                if (lMenuItemList.Count == 0) { return; }

                ContextMenu lContextMenu = new ContextMenu();

                // Tag numbers count only real items, not separators, so [Copy, separator, Paste]
                // gets tags 0 and 1; the one shared handler tells items apart by Tag.
                int lTagID = 0;
                foreach (string item in lMenuItemList)
                {
                    if (item == GlobalHelperBase.CurrentLang.SeparatorChar)
                    {
                        lContextMenu.Items.Add(new Separator());
                    }
                    else
                    {
                        MenuItem lMenuItem = new MenuItem();
                        lMenuItem.Header = item;
                        lMenuItem.Click += aClickedHandler; // 添加点击事件处理器
                        lMenuItem.Tag = lTagID++;

                        if (aGetIconFunc != null)
                        {
                            // The icon factory is called with the MenuItem after Header and Tag
                            // are set, so it can choose an icon by either.
                            lMenuItem.Icon = aGetIconFunc(lMenuItem);
                        }

                        lContextMenu.Items.Add(lMenuItem);
                    }
                }

                // Replaces any ContextMenu the control already had.
                aControl.ContextMenu = lContextMenu;
            }
            catch { }
        }

        //显示进度条
        public ProgressView ShowProgress(ProgressArgs aProgressArgs, Window aParent = null)
        {
            //加载进度条控件
            if (NeedShowProgress(ref aProgressArgs))
            {
                // Shown non-modally with Show, so the calling code keeps running its loop and
                // reports each step through UpdateProgress.
                ProgressView lProgressView = new ProgressView(aProgressArgs, aParent);
                lProgressView.Show();

                return lProgressView;
            }

            // Null means the job is below the display threshold. UpdateProgress and
            // CloseProgressHandler both accept null, so callers can pass this result along
            // unchanged.
            return null;
        }

        //App自定义的进度条是否需要显示
        public bool NeedShowProgress(ref ProgressArgs aProgressArgs)
        {
            bool lResult = false;
            try
            {
                // Null args are replaced by a marquee-style default; because the parameter is ref,
                // the caller sees the new object.
                if (aProgressArgs == null)
                {
                    aProgressArgs = new ProgressArgs();
                    aProgressArgs.IsMarquee = true;
                }

                // The window is wanted only when DealCount is at least RunCount: DealCount 50 with
                // RunCount 100 returns false and shows nothing.
                if (aProgressArgs.DealCount >= aProgressArgs.RunCount)
                {
                    aProgressArgs.ShowProgress = true;

                    // The defaults are key names, not display text: TipProgress falls back to the
                    // marquee or continuous key, and Title falls back to JalbetorAITitle.
                    if (aProgressArgs.TipProgress == "")
                    {
                        aProgressArgs.TipProgress = aProgressArgs.IsMarquee ? ProgressMarquee : ProgressContinuous;
                    }

                    if (aProgressArgs.Title == "")
                    {
                        aProgressArgs.Title = JalbetorAITitle;
                    }

                    // From here on these fields hold resolved text in place of the keys they held.
                    // Passing the same ProgressArgs through again would look that text up as a
                    // key.
                    aProgressArgs.TipProgressPreparing = GlobalHelperBase.CurrentLang.GetXMLText(aProgressArgs.TipProgressPreparing, false);
                    aProgressArgs.TipProgress = GlobalHelperBase.CurrentLang.GetXMLText(aProgressArgs.TipProgress, false);
                    aProgressArgs.TipProgressAction = GlobalHelperBase.CurrentLang.GetXMLText(aProgressArgs.TipProgressAction, false);
                    aProgressArgs.Title = GlobalHelperBase.CurrentLang.GetXMLText(aProgressArgs.Title, true);

                    lResult = true;
                }
            }
            catch { }
            return lResult;
        }

        //app的进度条更新
        public async Task<bool> UpdateProgress(ProgressView aProgress, long aExternalProgress = -1)
        {
            bool lResult = false;

            try
            {
                if (aProgress != null)
                {
                    // Returns true when the run was cancelled, so a caller's loop can stop on a
                    // true result. A null view or a progress that is not shown returns false and
                    // does nothing.
                    if (aProgress.ProgressArgsData.AlreadyCancel)
                    {
                        lResult = true;
                    }
                    else if (aProgress.ProgressArgsData.ShowProgress)
                    {
                        lResult = await SetProgress(aProgress.ProgressArgsData, aProgress, aExternalProgress);
                    }
                }
            }
            catch { }

            return lResult;
        }

        //设置进度条
        public async Task<bool> SetProgress<T>(ProgressArgs aProgressArgsData, T aProgress, long aExternalProgress = -1)
        {
            try
            {
                bool lConditionRefresh = false;
                // The message is refreshed at most about once a second unless the percentage
                // grows, which keeps UI updates cheap in fast loops.
                if ((DateTime.Now - aProgressArgsData.LastRefreshTime).TotalSeconds >= 1)
                {
                    lConditionRefresh = true;
                }

                if (!aProgressArgsData.IsMarquee)
                {
                    // An explicit position overrides the counter; with -1 the counter is instead
                    // advanced by one after the update.
                    if (aExternalProgress != -1)
                    {
                        aProgressArgsData.CurrentProgress = aExternalProgress;
                    }

                    // Maximum 100, DealCount 400 and CurrentProgress 50 give 12 after conversion;
                    // 400 of 400 gives 100.
                    int lNewValue = Convert.ToInt32(aProgressArgsData.Maximum * aProgressArgsData.CurrentProgress / aProgressArgsData.DealCount);

                    TimeSpan lTimeSpan = DateTime.Now - aProgressArgsData.StartTime;

                    //idle，避免点击取消按钮不起作用
                    int lElapsedTime = (int)lTimeSpan.TotalSeconds;
                    // && binds tighter than ||, so this reads as: refresh due, or first step, or
                    // (new value within Maximum and above the last shown value).
                    if (lConditionRefresh || aProgressArgsData.CurrentProgress == 0 || lNewValue <= aProgressArgsData.Maximum && lNewValue > aProgressArgsData.LastValue)
                    {
                        // The continuous format receives the action, the percent text and the
                        // elapsed time as {0}, {1} and {2}.
                        string mMessage = string.Format(aProgressArgsData.TipProgress, aProgressArgsData.TipProgressAction, Convert.ToString(lNewValue) + "%", GlobalHelperBase.CurrentWindow.FormatElapsedTime(lElapsedTime));

                        // T is left open so both ProgressDialogController and ProgressView can be
                        // driven; any other type gets no visible update, though counters and
                        // timestamps still change.
                        if (aProgress is ProgressDialogController)
                        {
                            var lProgress = aProgress as ProgressDialogController;
                            lProgress.SetProgress(lNewValue);
                            lProgress.SetMessage(mMessage);
                        }
                        else if (aProgress is ProgressView)
                        {
                            var lProgress = aProgress as ProgressView;
                            lProgress.SetProgress(lNewValue);
                            lProgress.SetMessage(mMessage);
                        }

                        aProgressArgsData.LastValue = lNewValue;

                        aProgressArgsData.LastRefreshTime = DateTime.Now;
                        // Pumping pending messages lets the Cancel button and repainting run while
                        // the caller's loop holds the UI thread.
                        ProcessWindowsMessages();
                    }
                    else if (lElapsedTime < 1)
                    {
                        // During the first second every call pumps messages, even when there is no
                        // visible update.
                        ProcessWindowsMessages();
                    }

                    if (aExternalProgress == -1)
                    {
                        aProgressArgsData.CurrentProgress++;
                    }
                }
                else
                {
                    if (lConditionRefresh)
                    {
                        TimeSpan lTimeSpan = DateTime.Now - aProgressArgsData.StartTime;
                        int lElapsedTime = (int)lTimeSpan.TotalSeconds;
                        // The marquee format receives only the action and the elapsed time, as {0}
                        // and {1}; no percentage is shown.
                        string mMessage = string.Format(aProgressArgsData.TipProgress, aProgressArgsData.TipProgressAction, GlobalHelperBase.CurrentWindow.FormatElapsedTime(lElapsedTime));

                        if (aProgress is ProgressDialogController)
                        {
                            var lProgress = aProgress as ProgressDialogController;
                            lProgress.SetMessage(mMessage);
                        }
                        else if (aProgress is ProgressView)
                        {
                            var lProgress = aProgress as ProgressView;
                            lProgress.SetMessage(mMessage);
                        }
                        aProgressArgsData.LastRefreshTime = DateTime.Now;
                    }

                    // Marquee mode pumps messages on every call, not only when the message is
                    // refreshed.
                    ProcessWindowsMessages();
                }
            }
            catch { }

            // The cancel flag is returned even when an exception above was swallowed.
            return aProgressArgsData.AlreadyCancel;
        }

        //关闭进度条
        public void CloseProgressHandler(ProgressView aProgress, bool aManually = false)
        {
            if (aProgress != null)
            {
                // ShowProgress is cleared before Close, so a second call does not close the view
                // again and UpdateProgress stops updating it.
                if (aProgress.ProgressArgsData.ShowProgress)
                {
                    aProgress.ProgressArgsData.ShowProgress = false;

                    aProgress.Close();
                }

                if (!aManually)
                {
                    aProgress = null;
                }
            }
        }

        //刷新界面响应
        public void ProcessWindowsMessages()
        {
            //刷新界面响应必须用System.Windows.Forms的DoEvents,才能立即响应。
            System.Windows.Forms.Application.DoEvents();
        }
        #endregion

        #region  Binding
        //创建绑定
        public Binding CreateBinding(string aBindingPath, Type aType, BindingMode mode = BindingMode.Default, int aLevel = 1)
        {
            // Binds to the aLevel-th ancestor of type aType: level 1 is the nearest such ancestor,
            // and level 2 skips one match.
            return new Binding(aBindingPath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, aType, aLevel),
                Mode = mode
            };
        }
        #endregion

        #region DPI conversion
        // 等比例放大
        public double AdjustValueByDPI(double aValue, Visual aVisual)
        {
            // Only the horizontal DPI scale is used; at 144 DPI the scale is 1.5, so 32 becomes
            // 48.
            DpiScale dpiScale = VisualTreeHelper.GetDpi(aVisual);
            double lDpiFactorX = dpiScale.DpiScaleX;
            return aValue * lDpiFactorX;
        }

        // 等比例缩小
        public double RecoverValueByDPI(double aValue, Visual aVisual)
        {
            double lValue = aValue;
            DpiScale lDpiScale = VisualTreeHelper.GetDpi(aVisual);
            double lDpiFactorX = lDpiScale.DpiScaleX;

            try
            {
                // Inverse of AdjustValueByDPI: 48 at scale 1.5 returns to 32.
                lValue = aValue / lDpiFactorX;
            }
            catch { }

            return lValue;
        }

        public void SetAppropriateDpiAwarenessContext()
        {
        }
        #endregion

        #region  Performance timer
        //切换计时器
        public void ToggleTimer(bool aStart, Window aParentWindow = null)
        {
            // Start resumes the stopwatch. Stop halts it, shows the elapsed time if ShowTip is
            // set, then resets it, so each start/stop pair measures one span.
            if (aStart)
            {
                CurrentStopwatch.Start();
            }
            else
            {
                CurrentStopwatch.Stop();

                if (ShowTip)
                {
                    // Uses this instance's FormatElapsedTime, so the message has whole-second
                    // precision.
                    string lMessage = FormatElapsedTime((int)CurrentStopwatch.Elapsed.TotalSeconds);
                    GlobalHelperBase.CurrentDialog.ShowMessageText(lMessage, aParentWindow);
                }

                CurrentStopwatch.Reset();
            }
        }

        //格式化时间
        public string FormatElapsedTime(int aSeconds)
        {
            // 3725 seconds gives 1 hour 2 minutes (seconds dropped), 125 gives 2 minutes 5
            // seconds, and 45 gives 45 seconds; the unit words come from CurrentLang.
            int hours = aSeconds / 3600;
            int minutes = (aSeconds % 3600) / 60;
            aSeconds = aSeconds % 60;

            if (hours > 0)
            {
                return $"{hours} {GlobalHelperBase.CurrentLang.Hours} {minutes} {GlobalHelperBase.CurrentLang.Minutes}";
            }
            else if (minutes > 0)
            {
                return $"{minutes} {GlobalHelperBase.CurrentLang.Minutes} {aSeconds} {GlobalHelperBase.CurrentLang.Seconds}";
            }
            else
            {
                return $"{aSeconds} {GlobalHelperBase.CurrentLang.Seconds}";
            }
        }
        #endregion

        //获取功能帮助的URL地址
        public string GetHelpURL(string aFeature)
        {
            // The feature-specific help address comes first, with a fallback to MainAppHelpURL,
            // which subclasses may override.
            string lValue = GlobalHelperBase.CurrentLang.GetXMLText(aFeature + HelpUrl, false);
            if (string.IsNullOrEmpty(lValue))
            {
                lValue = MainAppHelpURL;
            }
            return lValue;
        }

        //打开URL
        public void OpenURL(string aUrl)
        {
            try
            {
                // Tries Chrome first, passing the address in quotes with any embedded quote
                // encoded as %22 so it stays a single argument. If starting Chrome throws, the
                // address is handed to Process.Start directly.
                Process.Start("chrome.exe", "\"" + aUrl?.Replace("\"", "%22") + "\"");
            }
            catch
            {
                Process.Start(aUrl);
            }
        }

        //打开外部程序
        public void OpenApplication(string appPath, bool aCheckRun = false)
        {
            try
            {
                // With aCheckRun set, any running process whose name equals the file name without
                // its extension counts, even one started from another path, and nothing is
                // started.
                if (aCheckRun)
                {
                    //获取进程名（不包括.exe扩展名）
                    string processName = Path.GetFileNameWithoutExtension(appPath);

                    //检查是否已经有进程在运行
                    bool isRunning = Process.GetProcessesByName(processName).Any();

                    //如果程序已经运行，不执行任何操作
                    if (isRunning)
                    {
                        return;
                    }
                }

                // Shell execution lets documents and shortcuts open with their associated program;
                // all launch errors are swallowed.
                var startInfo = new ProcessStartInfo
                {
                    FileName = appPath,
                    UseShellExecute = true  //使用操作系统的Shell执行程序
                };
                Process.Start(startInfo);
            }
            catch { }
        }

        //打开文件夹
        public void OpenFolder(string folderPath)
        {
            try
            {
                // The folder is passed to Explorer as its argument; errors are swallowed.
                Process.Start(new ProcessStartInfo("explorer.exe")
                {
                    Arguments = folderPath,
                    UseShellExecute = true
                });
            }
            catch { }
        }

        //打开外部文本
        public void OpenTextFile(string filePath)
        {
            try
            {
                // Opened through the shell, so the program associated with the file's extension is
                // used.
                Process.Start(new ProcessStartInfo(filePath)
                {
                    UseShellExecute = true
                });
            }
            catch { }
        }

        //发送escape键
        public void SendEscapeKey()
        {
            // Synthesizes a key press and then a release, so the Escape goes to whichever window
            // has keyboard focus at that moment.
            WinAPI.keybd_event(WinAPI.VK_ESCAPE, 0, 0, 0);
            WinAPI.keybd_event(WinAPI.VK_ESCAPE, 0, WinAPI.KEYEVENTF_KEYUP, 0);
        }

        //按键的修饰键
        public bool IsModifierKeyPressed()
        {
            // Only Ctrl or Shift count; Alt and the Windows keys are ignored.
            return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control || (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
        }

        //手动垃圾回收
        public void ForceGarbageCollection()
        {
            try
            {
                // Objects with finalizers survive the first collection; their memory can only be
                // reclaimed by the second collection, after their finalizers have run.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // 第二次执行以确保所有的 finalizer 线程工作完成
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch { }
        }

        //查找控件父级
        public T FindParent<T>(DependencyObject aChild) where T : DependencyObject
        {
            // 获取父对象
            DependencyObject parentObject = VisualTreeHelper.GetParent(aChild);

            // 如果父对象为 null，表示已经到达了根或者没有找到指定类型的父对象
            if (parentObject == null) return null;

            // 检查父对象是否为指定类型
            T parent = parentObject as T;
            // Starts at the parent, never the child itself, and returns the nearest ancestor of
            // type T, or null once the root is passed.
            if (parent != null)
                return parent;
            else
                // 否则，继续向上遍历视觉树查找
                return FindParent<T>(parentObject);
        }

        //查找控件的指定子控件
        public T FindChildControl<T>(DependencyObject aParent, string aChildName) where T : FrameworkElement
        {
            // 如果传入的控件类型就是要查找的子控件，则直接返回
            if (aParent is T parentControl)
            {
                // The node itself is checked before its children, so aParent itself can be
                // returned; an empty name matches the first T in depth-first order.
                if (string.IsNullOrEmpty(aChildName) || parentControl.Name == aChildName)
                {
                    return parentControl;
                }
            }

            // 遍历子控件
            int childrenCount = VisualTreeHelper.GetChildrenCount(aParent);
            for (int i = 0; i < childrenCount; i++)
            {
                // 获取当前的子控件
                var childControl = VisualTreeHelper.GetChild(aParent, i);

                // 递归调用FindChild方法查找当前子控件中的指定子控件
                T result = FindChildControl<T>(childControl, aChildName);
                if (result != null)
                {
                    return result;
                }
            }

            // 如果在当前控件及其子控件中没有找到指定的子控件，则返回null
            return null;
        }

        //方法用于将Color结构体转换为整数RGB值
        public int ConvertToRGB(DrawingColor aColor)
        {
            // Packs the color as 0xRRGGBB and ignores alpha: R 255, G 128, B 0 gives 16711680 +
            // 32768 + 0 = 16744448.
            return (aColor.R << 16) | (aColor.G << 8) | aColor.B;
        }
    }
}
