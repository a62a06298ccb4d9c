/*
 * Hosts the AI mail action panel inside an Outlook custom task pane and keeps that pane in step
 * with its Outlook window. On load it looks up the pane for the active window, subscribes to pane
 * and window events, and syncs the ribbon and expander arrow once. Release undoes those
 * subscriptions and hides the pane. Expand and collapse both go through ToggleTaskPane, which
 * keeps the last expanded width in LastTaskPaneWidth so that a collapse followed by an expand
 * restores it. FeatureTaskPaneSizeChanged reuses ToggleTaskPane when the user drags the pane
 * across the collapsed width.
 */
using CytaNo.Controls;
using CytaNo.Models;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;

namespace ZenveRo.Controls
{
    /// <summary>
    /// AIMailActionView.xaml 的交互逻辑
    /// </summary>
    internal partial class AIMailActionView : BaseControl
    {
        /// <summary>
        /// Pane that hosts this control for WindowInfo; it stays null when the lookup at load finds
        /// none, and each method that uses it checks for null first.
        /// </summary>
        private CustomTaskPane AIMailActionTaskPane;

        public AIMailActionViewModel DataContextViewModel;

        /// <summary>
        /// Outlook window that was active when the control loaded; it is passed back to the helper
        /// to find, open or delete this window's pane, and BindEvent casts it to an inspector or
        /// explorer event source.
        /// </summary>
        public object WindowInfo;

        public InspectorEvents_10_Event InspectorEventInfo;

        public ExplorerEvents_10_Event ExplorerEventInfo;

        /// <summary>
        /// Width to restore on the next full expand; -1 means none is saved, and since -1 is never
        /// above the collapsed width, ToggleTaskPane then falls back to the default expanded width.
        /// </summary>
        public int LastTaskPaneWidth = -1;

        public AIMailActionView()
        {
            InitializeComponent();

            // The view model must exist before SetTabItemProperties, which reads its TitleList,
            // and before it becomes the DataContext; any exception leaves the control partly set
            // up without being reported.
            try
            {
                Feature = RibbonHelper.RibbonFeature.tbtnAIMailAction.ToString();

                DataContextViewModel = new AIMailActionViewModel();

                ConfigControlSkipList.Add(Answer);

                SetTabItemProperties(ActionTabControl);

                DataContext = DataContextViewModel;

                this.Loaded += AIMailAction_Loaded;
            }
            catch
            {

            }
        }

        public override void Release()
        {
            // Events are removed before base cleanup so no pane or window event reaches a control
            // being torn down; the pane is only hidden here, not deleted.
            UnbindEvent();

            base.Release();

            if (AIMailActionTaskPane != null)
            {
                AIMailActionTaskPane.Visible = false;
            }
        }

        public void UpdateControlText(bool aOnlyUpdateSetting)
        {
            try
            {
                GlobalHelper.CurrentWindow.UpdateControlText(Feature, ContentControlList, AutoExtractList);

                DataContextViewModel.UpdateText(aOnlyUpdateSetting);
            }
            catch
            {
            }
        }

        public void LoadCurrentTheme()
        {
            try
            {
                GlobalHelper.CurrentTheme.LoadCurrentTheme(this);
            }
            catch
            {
            }
        }

        public void SetNavigatorEnable(bool aEnable)
        {
        }

        /// <summary>
        /// Gives each tab header a fixed 42 by 42 size with 3-unit left and right margins, and
        /// labels it from TitleList at the same index, both as tooltip and as the item's Tag.
        /// TitleList needs an entry for every tab index; a shorter list throws at the first missing
        /// index, and the catch leaves the remaining tabs unstyled. Items that are not
        /// MetroTabItem, or whose header is not a ContentControl, are skipped but still use up
        /// their index.
        /// </summary>
        private void SetTabItemProperties(MahApps.Metro.Controls.MetroTabControl tabControl)
        {
            try
            {
                double tabWidth = 42;
                double tabHeight = 42;
                Thickness border = new Thickness(3, 0, 3, 0);

                var titleList = DataContextViewModel.TitleList;

                for (int i = 0; i < tabControl.Items.Count; i++)
                {
                    var item = tabControl.Items[i] as MahApps.Metro.Controls.MetroTabItem;

                    if (item != null)
                    {
                        if (item.Header is ContentControl header)
                        {
                            header.Height = tabHeight;

                            header.Width = tabWidth;

                            header.Margin = border;

                            GlobalHelper.CurrentWindow.AddToolTipText(header, titleList[i]);

                            item.Tag = titleList[i];
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void AIMailAction_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The active window is captured once, so later events stay tied to this window
                // even after another one becomes active.
                WindowInfo = GlobalHelper.CurrentOutlook.ActiveWindow;

                AIMailActionTaskPane = GlobalHelper.CurrentOutlook.GetTaskPane(Feature, WindowInfo);

                if (AIMailActionTaskPane != null)
                {
                    BindEvent();

                    // After binding, both handlers are called directly once so the ribbon and
                    // arrow match the pane's current visibility and dock position without waiting
                    // for a change.
                    FeatureTaskPane_VisibleStateChange(AIMailActionTaskPane);

                    FeatureTaskPane_DockPositionStateChange(AIMailActionTaskPane);
                }

                GlobalHelper.CurrentWindow.AddToolTip(BtnSetting, RibbonHelper.RibbonFeature.BtnAIConfiguration.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when the captured window is activated and asks the helper to open the AI mail
        /// action pane for WindowInfo.
        /// </summary>
        private void FeatureTaskPane_Activate()
        {
            GlobalHelper.CurrentOutlook.OpenAIMailActionTaskPane(false, true, WindowInfo);
        }

        private void FeatureTaskPane_Close()
        {
            try
            {
                // When the captured window closes, its pane is deleted through the helper; any
                // failure is ignored.
                GlobalHelper.CurrentOutlook.DeleteAIMailActionTaskPane(WindowInfo);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Requires AIMailActionTaskPane to be non-null. WindowInfo is tried as both an inspector
        /// and an explorer event source, so a window that is neither gets only the pane events;
        /// calling this twice without UnbindEvent adds each handler twice.
        /// </summary>
        private void BindEvent()
        {
            AIMailActionTaskPane.VisibleStateChange += FeatureTaskPane_VisibleStateChange;
            AIMailActionTaskPane.DockPositionStateChange += FeatureTaskPane_DockPositionStateChange;
            InspectorEventInfo = WindowInfo as InspectorEvents_10_Event;
            ExplorerEventInfo = WindowInfo as ExplorerEvents_10_Event;
            if (InspectorEventInfo != null)
            {
                InspectorEventInfo.Activate += FeatureTaskPane_Activate;
                InspectorEventInfo.Close += FeatureTaskPane_Close;
            }
            if (ExplorerEventInfo != null)
            {
                ExplorerEventInfo.Activate += FeatureTaskPane_Activate;
                ExplorerEventInfo.Close += FeatureTaskPane_Close;
            }
        }

        /// <summary>
        /// Mirrors BindEvent and nulls the window event references, so a repeated call skips the
        /// window part; it can run before any binding because every reference is null-checked
        /// first.
        /// </summary>
        private void UnbindEvent()
        {
            if (AIMailActionTaskPane != null)
            {
                AIMailActionTaskPane.VisibleStateChange -= FeatureTaskPane_VisibleStateChange;
                AIMailActionTaskPane.DockPositionStateChange -= FeatureTaskPane_DockPositionStateChange;
            }
            if (InspectorEventInfo != null)
            {
                InspectorEventInfo.Activate -= FeatureTaskPane_Activate;
                InspectorEventInfo.Close -= FeatureTaskPane_Close;
                InspectorEventInfo = null;
            }
            if (ExplorerEventInfo != null)
            {
                ExplorerEventInfo.Activate -= FeatureTaskPane_Activate;
                ExplorerEventInfo.Close -= FeatureTaskPane_Close;
                ExplorerEventInfo = null;
            }
        }

        public int GetExpandedTaskPaneWidth()
        {
            return GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(this);
        }

        public int GetExpandedTaskPaneHeight()
        {
            return GlobalHelper.CurrentOutlook.ExpandedTaskPaneHeight(this);
        }

        private void FeatureTaskPane_VisibleStateChange(CustomTaskPane CustomTaskPaneInst)
        {
            // A visibility change only triggers a ribbon refresh, so the ribbon's state follows
            // the pane.
            GlobalHelper.CurrentRibbon.UpdateRibbonUI();
        }

        /// <summary>
        /// When expanded, the arrow points toward the docked edge, and when collapsed it points
        /// away; for example, docked right and expanded gives RightArrow. Floating hides the
        /// expander, while top or bottom leave the arrow and visibility unchanged.
        /// </summary>
        private void FeatureTaskPane_DockPositionStateChange(CustomTaskPane CustomTaskPaneInst)
        {
            switch (CustomTaskPaneInst.DockPosition)
            {
                case MsoCTPDockPosition.msoCTPDockPositionLeft:
                    DataContextViewModel.ArrowImageName = DataContextViewModel.IsExpanded ? "LeftArrow" : "RightArrow";
                    DataContextViewModel.ExpanderVisibility = Visibility.Visible;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionRight:
                    DataContextViewModel.ArrowImageName = DataContextViewModel.IsExpanded ? "RightArrow" : "LeftArrow";
                    DataContextViewModel.ExpanderVisibility = Visibility.Visible;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionFloating:
                    DataContextViewModel.ExpanderVisibility = Visibility.Collapsed;
                    break;
                case MsoCTPDockPosition.msoCTPDockPositionTop:
                case MsoCTPDockPosition.msoCTPDockPositionBottom:
                    break;
            }
        }

        /// <summary>
        /// Turns manual resizing into collapse or expand. With a collapsed width of 60, dragging an
        /// expanded pane to 55 collapses it and saves 55 as LastTaskPaneWidth. Dragging a collapsed
        /// pane out to 300 expands it with aExpandedSize false, so the dragged 300 is kept rather
        /// than replaced.
        /// </summary>
        public void FeatureTaskPaneSizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (AIMailActionTaskPane == null)
                {
                    return;
                }

                if (AIMailActionTaskPane.Width <= GlobalHelper.CurrentOutlook.CollapsedTaskPaneWidth(this))
                {
                    if (DataContextViewModel.IsExpanded && DataContextViewModel.IsExpanderVisibility)
                    {
                        ToggleTaskPane(false);
                    }
                }
                else
                {
                    if (!DataContextViewModel.IsExpanded)
                    {
                        ToggleTaskPane(true, false);
                    }
                }
            }
            catch
            {
            }
        }


        public async void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            AISettingViewModel.RunJalbetorAIGuideSetting();

            DataContextViewModel.RunAISettingAfter();
        }

        /// <summary>
        /// Starts a hidden cmd.exe on a thread-pool task, feeds it commands through standard input
        /// and waits for it to exit; the caller is not told when this finishes, and exceptions stay
        /// inside the task.
        /// </summary>
        public void RunOllama()
        {
            Task.Run(() =>
            {
                Process p = new Process();

                p.StartInfo.FileName = "cmd.exe";

                //设置外壳程序
                p.StartInfo.Verb = "runas";

                //静默执行
                p.StartInfo.CreateNoWindow = true;

                //重定向标准输入
                p.StartInfo.RedirectStandardInput = true;

                //重定向标准输出
                p.StartInfo.RedirectStandardOutput = true;

                //重定向错误输出    
                p.StartInfo.RedirectStandardError = true;

                //不使用外壳程序
                p.StartInfo.UseShellExecute = false;

                p.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;

                p.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                //启动命令行程序
                p.Start();

                // Disposing the writer closes standard input, so cmd.exe reaches the end of its
                // input after the queued lines.
                using (StreamWriter sw = p.StandardInput)
                {
                    sw.WriteLine($"ollama run llama3");

                    sw.WriteLine("/ bye");

                    sw.WriteLine("exit");
                }

                // Standard error drains in the background while standard output is read to the
                // end, so neither pipe can fill up and block the child while the other one is
                // being read.
                Task<string> lErrorTask = p.StandardError.ReadToEndAsync();

                string sr = p.StandardOutput.ReadToEnd();

                string error = lErrorTask.Result;

                // Waiting comes after both streams are fully read; waiting first could stall if
                // the child were blocked on a full pipe.
                p.WaitForExit();

                p.Close();
            });
        }


        public void ItemSelectionChange(MailItem aMailItem)
        {
            DataContextViewModel.AutoFillEmailBody(aMailItem);
        }

        /// <summary>
        /// Converts the control's top-left corner to screen coordinates: TranslatePoint with null
        /// gives a point relative to the root visual, and the root's PointToScreen maps that point
        /// to the screen. A control outside a presented visual tree makes FromVisual return null,
        /// and the catch then yields (0, 0).
        /// </summary>
        private System.Windows.Point GetControlScreenPosition(UIElement aControl)
        {
            try
            {
                System.Windows.Point controlPos = aControl.TranslatePoint(new System.Windows.Point(0, 0), null);

                return PresentationSource.FromVisual(aControl).RootVisual.PointToScreen(controlPos);
            }
            catch
            {
            }

            return new System.Windows.Point(0, 0);
        }

        /// <summary>
        /// Preview handler, so a collapsed pane expands before the tab control processes the click;
        /// the event is not marked handled, so the tab still gets selected.
        /// </summary>
        private void MetroTab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!DataContextViewModel.IsExpanded)
            {
                ToggleTaskPane(true);
            }
        }

        private async void BtnExpander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContextViewModel.IsExpanded)
                {
                    ToggleTaskPane(false);
                }
                else
                {
                    ToggleTaskPane(true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expanding shows the content and sets the arrow, and with aExpandedSize it also restores
        /// a width. Collapsing hides the content, saves the current width and shrinks the pane to
        /// MinTaskPaneWidth. Example: a collapse at 400 stores 400 and shrinks the pane; the next
        /// full expand sets the width back to 400 and resets the saved width to -1.
        /// </summary>
        public void ToggleTaskPane(bool aExpanded, bool aExpandedSize = true)
        {
            try
            {
                if (AIMailActionTaskPane == null)
                {
                    return;
                }

                if (aExpanded)
                {
                    DataContextViewModel.ArrowImageName = AIMailActionTaskPane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? "LeftArrow" : "RightArrow";

                    DataContextViewModel.ControlVisibility = Visibility.Visible;

                    if(aExpandedSize)
                    { 
                        // A saved width no larger than the collapsed width, including -1, is
                        // replaced by the default expanded width.
                        if (LastTaskPaneWidth <= GlobalHelper.CurrentOutlook.CollapsedTaskPaneWidth(this))
                        {
                            LastTaskPaneWidth = GlobalHelper.CurrentOutlook.ExpandedTaskPaneWidth(this);
                        }

                        AIMailActionTaskPane.Width = LastTaskPaneWidth;

                        // Cleared so that a later expand with no collapse in between uses the
                        // default width.
                        LastTaskPaneWidth = -1;
                    }
                }
                else
                {
                    DataContextViewModel.ArrowImageName = AIMailActionTaskPane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? "RightArrow" : "LeftArrow";

                    DataContextViewModel.ControlVisibility = Visibility.Collapsed;

                    // Saved before shrinking so the next full expand can restore it.
                    LastTaskPaneWidth = AIMailActionTaskPane.Width;

                    AIMailActionTaskPane.Width = GlobalHelper.CurrentOutlook.MinTaskPaneWidth;
                }
            }
            catch
            {
            }
        }
    }
}
