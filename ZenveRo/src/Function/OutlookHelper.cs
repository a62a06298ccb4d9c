/*
 * Wraps the running Outlook application for the add-in. It keeps the session, the main window
 * handle and the task pane factory, and it creates the mail and chat pane view models. It
 * subscribes to send, new-window and selection events: sent mail goes to the knowledge view model,
 * and a selection change gives the mail pane view model the current mail item. New windows reopen
 * the panes that are visible in the active window. Task panes are looked up by feature name and
 * window. The expected order of calls is the constructor, then Initialize, then BindEvents, and
 * Shutdown last to save and unsubscribe.
 */
using CytaNo.Controls;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZenveRo.ViewModels;

namespace ZenveRo.Function
{
    internal class OutlookHelper
    {
        public static readonly string DLLKey = "JalbetorAI.OutlookAddin.{FF2EF241-2321-4D51-98DD-E205AF7C1336}";
        public readonly int MinTaskPaneWidth = 60;

        public Application OutlookApplication;
        public NameSpace OutlookNamespace;
        public ICTPFactory OutlookCTPFactory;
        public IntPtr Hwnd;
        /// <summary>
        /// The key is a Tuple, which compares its parts with Equals. The same feature therefore has
        /// a separate entry for each window.
        /// </summary>
        public Dictionary<Tuple<string, object>, CustomTaskPane> ShowTaskPaneDic = new Dictionary<Tuple<string, object>, CustomTaskPane>();
        public AIMailActionTaskPaneViewModel AIMailActionTaskPaneData;
        public AIChatActionTaskPaneViewModel AIChatActionTaskPaneData;
        private Explorers OutlookExplorers;
        private Inspectors OutlookInspectors;
        /// <summary>
        /// Tracks the explorers already subscribed to SelectionChange. This prevents double
        /// subscription and lets Shutdown detach each one.
        /// </summary>
        private readonly List<Explorer> SelectionExplorers = new List<Explorer>();

        /// <summary>
        /// Ends with a backslash so a file name can be appended directly.
        /// </summary>
        public string AppPath { get { return Path.GetDirectoryName(typeof(OutlookHelper).Assembly.Location) + "\\"; } }
        public string ApplicationDataPath { get { return GlobalHelper.CurrentString.GetSpecialFolderDir() + GlobalHelper.CurrentRegistry.AppNamePath; } }
        /// <summary>
        /// Gives either an Explorer or an Inspector, and serves as the default window for task pane
        /// keys.
        /// </summary>
        public object ActiveWindow { get { return OutlookApplication.ActiveWindow(); } }

        public OutlookHelper(Application aApplication)
        {
            OutlookApplication = aApplication;
            OutlookNamespace = aApplication.Session;
            // Captured once at construction; GlobalHelper passes it to WindowHelper.
            Hwnd = Process.GetCurrentProcess().MainWindowHandle;
        }

        // Needs the registry, language and theme helpers, so GlobalHelper calls it last.
        public void Initialize()
        {
            AIMailActionTaskPaneData = new AIMailActionTaskPaneViewModel();
            AIChatActionTaskPaneData = new AIChatActionTaskPaneViewModel();
            OutlookExplorers = OutlookApplication.Explorers;
            OutlookInspectors = OutlookApplication.Inspectors;
        }

        // Only when Outlook loads the add-in itself; a hosting program forwards these events through ObjectEvent.
        public void BindEvents()
        {
            ((ApplicationEvents_11_Event)OutlookApplication).ItemSend += OutlookApplicationEvents_ItemSend;
            ((ExplorersEvents_Event)OutlookExplorers).NewExplorer += BindSelectionChange;
            ((ExplorersEvents_Event)OutlookExplorers).NewExplorer += Explorers_NewExplorer;
            ((InspectorsEvents_Event)OutlookInspectors).NewInspector += Inspectors_NewInspector;
            // An explorer that is already open raised no NewExplorer event, so it is bound
            // directly here.
            if (OutlookApplication.ActiveExplorer() != null)
            {
                BindSelectionChange(OutlookApplication.ActiveExplorer());
            }
        }

        /// <summary>
        /// OutlookCTPFactory stays null until this is called.
        /// </summary>
        public void InitializeCTPFactory(ICTPFactory aCTPFactory)
        {
            OutlookCTPFactory = aCTPFactory;
        }

        public void Shutdown()
        {
            try
            {
                // If Initialize never ran, the null view model throws here. The catch swallows it
                // and skips all the unsubscribing below.
                foreach (BaseTaskPaneViewModel lData in new BaseTaskPaneViewModel[] { AIMailActionTaskPaneData, AIChatActionTaskPaneData })
                {
                    lData.SaveTaskPane();
                    lData.SaveConfig();
                }
                BaseTaskPaneViewModel.Release();
                ((ApplicationEvents_11_Event)OutlookApplication).ItemSend -= OutlookApplicationEvents_ItemSend;
                ((ExplorersEvents_Event)OutlookExplorers).NewExplorer -= BindSelectionChange;
                ((ExplorersEvents_Event)OutlookExplorers).NewExplorer -= Explorers_NewExplorer;
                ((InspectorsEvents_Event)OutlookInspectors).NewInspector -= Inspectors_NewInspector;
                // Every explorer recorded by BindSelectionChange is detached before the list is
                // cleared.
                foreach (Explorer lExplorer in SelectionExplorers)
                {
                    ((ExplorerEvents_10_Event)lExplorer).SelectionChange -= Item_SelectionChange;
                }
                SelectionExplorers.Clear();
            }
            catch { }
        }

        #region Outlook events
        /// <summary>
        /// Only MailItem objects are passed on; other item types are ignored. aCancel is never set,
        /// so the send always goes ahead.
        /// </summary>
        public void OutlookApplicationEvents_ItemSend(object aItem, ref bool aCancel)
        {
            MailItem lMailItem = aItem as MailItem;
            if (lMailItem != null)
            {
                GlobalHelper.CurrentKnowledge.UploadWithPython(lMailItem);
            }
        }

        public void Item_SelectionChange()
        {
            // Passes null when no mail item is current.
            AIMailActionTaskPaneData.ItemSelectionChange(GetCurrentMailItem());
        }

        public void Explorers_NewExplorer(Explorer aExplorer)
        {
            OpenTaskPanes(aExplorer);
        }

        public void Inspectors_NewInspector(Inspector aInspector)
        {
            OpenTaskPanes(aInspector);
        }

        private void BindSelectionChange(Explorer aExplorer)
        {
            // Skips an explorer that is already in the list, so a window raising NewExplorer after
            // a direct bind still gets only one handler.
            if (!SelectionExplorers.Contains(aExplorer))
            {
                ((ExplorerEvents_10_Event)aExplorer).SelectionChange += Item_SelectionChange;
                SelectionExplorers.Add(aExplorer);
            }
        }

        // A new window gets the panes that are open in the active window.
        private void OpenTaskPanes(object aWindow)
        {
            // A missing pane counts as not visible, and with no window given the lookup uses the
            // active window.
            if (GetTaskPane(AIMailActionTaskPaneData.Feature)?.Visible ?? false)
            {
                OpenAIMailActionTaskPane(false, true, aWindow);
            }
            if (GetTaskPane(AIChatActionTaskPaneData.Feature)?.Visible ?? false)
            {
                GlobalHelper.CurrentRibbon.ShowTaskPane(AIChatActionTaskPaneData.Feature, true, false, aWindow);
            }
        }
        #endregion

        #region Task panes
        /// <summary>
        /// A null window falls back to ActiveWindow, so the same feature resolves to a different
        /// pane as the focus moves.
        /// </summary>
        public Tuple<string, object> GetTaskPaneKey(string aFeatureName, object aWindow)
        {
            return Tuple.Create(aFeatureName, aWindow ?? ActiveWindow);
        }

        public CustomTaskPane GetTaskPane(string aFeatureName, object aWindow = null)
        {
            // On a miss TryGetValue leaves lTaskPane null, so callers must handle null.
            ShowTaskPaneDic.TryGetValue(GetTaskPaneKey(aFeatureName, aWindow), out CustomTaskPane lTaskPane);
            return lTaskPane;
        }

        // Makes the window's mail pane the current one; a pane the window already has keeps its visibility.
        public void OpenAIMailActionTaskPane(bool aRibbonAction, bool aPressed, object aWindow)
        {
            string lFeature = AIMailActionTaskPaneData.Feature;
            // If the window has no pane, aPressed is used. If it has a hidden pane, false is used
            // whatever aPressed is.
            GlobalHelper.CurrentRibbon.ShowTaskPane(lFeature, GetTaskPane(lFeature, aWindow)?.Visible ?? aPressed, aRibbonAction, aWindow);
        }

        public void DeleteAIMailActionTaskPane(object aWindow)
        {
            // The window's pane is made current before Release is called on it.
            AIMailActionTaskPaneData.SetCurrentTaskPane(aWindow);
            AIMailActionTaskPaneData.Release(aWindow);
        }

        public int ExpandedTaskPaneWidth(BaseControl aControl)
        {
            // The base sizes of 400, 600 and 100 pass through AdjustValueByDPI, and the cast to
            // int drops any fraction.
            return (int)GlobalHelper.CurrentWindow.AdjustValueByDPI(400, aControl);
        }

        public int ExpandedTaskPaneHeight(BaseControl aControl)
        {
            return (int)GlobalHelper.CurrentWindow.AdjustValueByDPI(600, aControl);
        }

        public int CollapsedTaskPaneWidth(BaseControl aControl)
        {
            return (int)GlobalHelper.CurrentWindow.AdjustValueByDPI(100, aControl);
        }
        #endregion

        #region Mail
        /// <summary>
        /// An Inspector gives its open item. An Explorer gives its first selected item, with index
        /// 1 because Outlook collections are 1-based. A non-mail item, an empty selection or any
        /// exception gives null.
        /// </summary>
        public MailItem GetCurrentMailItem()
        {
            try
            {
                object lWindow = ActiveWindow;
                if (lWindow is Inspector lInspector)
                {
                    return lInspector.CurrentItem as MailItem;
                }
                Selection lSelection = (lWindow as Explorer)?.Selection;
                if (lSelection != null && lSelection.Count > 0)
                {
                    return lSelection[1] as MailItem;
                }
            }
            catch { }
            return null;
        }

        public string GetSenderSmtpAddress(MailItem aMailItem)
        {
            try
            {
                // Uses the sending account's SMTP address when there is one, and otherwise the
                // sender address on the item. It returns null if the access throws.
                return aMailItem.SendUsingAccount?.SmtpAddress ?? aMailItem.SenderEmailAddress;
            }
            catch { }
            return null;
        }
        #endregion
    }
}
