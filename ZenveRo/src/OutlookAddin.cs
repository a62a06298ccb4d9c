/*
 * Acts as the COM add-in that Outlook loads, and as an IKTOConnect endpoint that a hosting DLL can
 * call. Outlook's OnConnection runs Startup with the expected key, which initializes the
 * GlobalHelper state, and then binds Outlook events; every later callback reads that shared state.
 * Ribbon XML callbacks forward to GlobalHelper.CurrentRibbon, and task pane creation goes to
 * GlobalHelper.CurrentOutlook. The AI methods are synchronous wrappers over BaseConnect and
 * UpdaterHelper. ObjectEvent routes events passed in by a host to the matching Outlook helper
 * handler.
 */
using CytaNo;
using AIService;
using AIService.Embedding;
using CytaNo.Function;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.ViewModels;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Exception = System.Exception;
using Version = System.Version;

namespace ZenveRo
{
    /// <summary>
    /// The Guid and ProgId form the COM identity under which the add-in is registered, so changing
    /// them changes what Office looks up.
    /// </summary>
    [Guid("FF2EF241-2321-4D51-98DD-E205AF7C1336"), ProgId("JalbetorAI.OutlookAddin")]
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IKTOConnect))]
    public class OutlookAddin : IRibbonExtensibility, Extensibility.IDTExtensibility2, ICustomTaskPaneConsumer, IKTOConnect
    {
        /// <summary>
        /// Left empty; all setup runs in OnConnection through Startup.
        /// </summary>
        public OutlookAddin()
        {
        }

        public void OnConnection(object Application, Extensibility.ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom)
        {
            // Outlook's COMAddIn has no GetLanguageDataFromMainDLL; only a hosting main DLL passes itself to Startup.
            Startup((Microsoft.Office.Interop.Outlook.Application)Application, null, OutlookHelper.DLLKey);
            // Skips event binding when no current Outlook helper exists, for example when Startup
            // threw before creating one.
            GlobalHelper.CurrentOutlook?.BindEvents();
            // Outside an ext_cm_Startup connection, such as enabling from the COM Add-ins dialog,
            // OnStartupComplete is called here by hand.
            if (ConnectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
            {
                this.OnStartupComplete(ref custom);
            }
        }

        //Does last minute clean-up before Add-In is unloaded
        public void OnDisconnection(Extensibility.ext_DisconnectMode RemoveMode, ref System.Array custom)
        {
            // Delegates to Shutdown, which tolerates a missing Outlook helper.
            Shutdown();
        }

        //Occurs when the COM Add-Ins dialog box is closed by the user or when there is a change in the installed add-ins
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        //Occurs when the host application is loaded, but after it is available to process events.
        public void OnStartupComplete(ref System.Array custom)
        {

        }

        //Occurs before the host application unloads the COM add-in.
        public void OnBeginShutdown(ref System.Array custom)
        {
        }

        /// <summary>
        /// Any key other than OutlookHelper.DLLKey returns without initializing anything. All
        /// exceptions are swallowed, so the caller gets no sign that setup failed.
        /// </summary>
        public void Startup(Microsoft.Office.Interop.Outlook.Application application, object addInInst, string aPassword)
        {
            try
            {
                if (aPassword != OutlookHelper.DLLKey)
                {
                    return;
                }

                GlobalHelper.InitializeGlobal(application, addInInst);

                // The assignment replaces the whole process-wide protocol set, allowing TLS 1.0,
                // 1.1 and 1.2. It affects every ServicePointManager-based request in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                       SecurityProtocolType.Tls11 |
                                                       SecurityProtocolType.Tls12;
            }
            catch
            {
            }
        }

        public void Shutdown()
        {
            GlobalHelper.CurrentOutlook?.Shutdown();
        }

        /// <summary>
        /// The ribbon callbacks below have no null check, so they rely on Startup having set
        /// GlobalHelper.CurrentRibbon.
        /// </summary>
        public string Controls_GetLabel(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            return GlobalHelper.CurrentRibbon.Controls_GetLabel(aRibbonControl);
        }

        public bool Controls_GetEnabled(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            // Every control is reported enabled; no state is consulted.
            return true;
        }

        public bool Controls_GetVisible(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            return GlobalHelper.CurrentRibbon.Controls_GetVisible(aRibbonControl);
        }

        public stdole.IPictureDisp Controls_GetImage(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            return GlobalHelper.CurrentRibbon.Controls_GetImage(aRibbonControl);
        }

        public string Controls_GetSupertip(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            return GlobalHelper.CurrentRibbon.Controls_GetSupertip(aRibbonControl);
        }

        public string Controls_GetScreentip(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            return GlobalHelper.CurrentRibbon.Controls_GetScreentip(aRibbonControl);
        }

        public void Button_OnAction(Microsoft.Office.Core.IRibbonControl aRibbonControl)
        {
            GlobalHelper.CurrentRibbon.Button_OnAction(aRibbonControl);
        }

        public void ToggleButton_OnAction(IRibbonControl aRibbonControl, bool aPressed)
        {
            GlobalHelper.CurrentRibbon.ToggleButton_OnAction(aRibbonControl, aPressed);
        }

        public bool ToggleButton_GetPressed(IRibbonControl aRibbonControl)
        {
            return GlobalHelper.CurrentRibbon.ToggleButton_GetPressed(aRibbonControl);
        }

        public void onLoad(IRibbonUI aRibbonUI)
        {
            // Stores the ribbon UI handle on the ribbon helper for later use.
            GlobalHelper.CurrentRibbon.RibbonUI = aRibbonUI;
        }

        /// <summary>
        /// The LCID is set before the language node is reloaded, so the reload reads the new
        /// language. Task pane text is refreshed last, from that node.
        /// </summary>
        public void RefreshUI(int aLCID)
        {
            GlobalHelper.CurrentLang.CurrentLangID = aLCID;

            GlobalHelper.CurrentLang.RefreshCurrentLangNode();

            BaseTaskPaneViewModel.UpdateControlText(false);
        }
        
        public string CheckUpdate(string aUpdateApp, string aLangID, string aVersion, string aUpdateUrl, string aLocalFiles, int aOfficeType, int aOfficeVersion, string aOfficeHwnd)
        {
            return GlobalHelper.CurrentRibbon.CheckUpdate(aUpdateApp, aLangID, aVersion, aUpdateUrl, aLocalFiles, aOfficeType, aOfficeVersion, aOfficeHwnd);
        }

        /// <summary>
        /// Blocks the calling thread until the async download finishes.
        /// </summary>
        public bool DownloadFile(string aUrl, string aDestinationPath)
        {
            bool result = UpdaterHelper.DownloadFileAsync(aUrl, aDestinationPath).GetAwaiter().GetResult();
            if (!result)
            {
                // On failure the destination is deleted, so no partial file is left behind;
                // File.Delete does not throw if the file is absent.
                File.Delete(aDestinationPath);
            }

            return result;
        }
        
        public bool RunAISetting()
        {
            // Opens the settings at page index 0, then refreshes control text whatever the dialog
            // returned.
            bool result = AISettingViewModel.RunAISetting(0);

            BaseTaskPaneViewModel.UpdateControlText(true);

            return result;
        }

        public bool RunJalbetorAIGuideSetting()
        {
            bool result = AISettingViewModel.RunJalbetorAIGuideSetting();

            BaseTaskPaneViewModel.UpdateControlText(true);

            return result;
        }

        public string GetAISettingJson()
        {
            return GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON.ToString();
        }
        
        public bool CheckOllama(string aChatModelName, bool aCheckChat, bool aCheckEmbedding, bool aDownload, bool aShowSuccessHint)
        {
            return BaseConnect.CheckOllamaMain(aChatModelName, aCheckChat, aCheckEmbedding, aDownload, aShowSuccessHint);
        }

        /// <summary>
        /// GetTokenCount, GetEmbedding and ActionChat block the calling thread until the underlying
        /// call completes.
        /// </summary>
        public int GetTokenCount(string aConversationJSON, string aMessage, string aModelName)
        {
            return BaseConnect.GetTokenCountMain(aConversationJSON, aMessage, aModelName);
        }
        
        public float[] GetEmbedding(string aConversationJSON, string aMessage)
        {
            return BaseConnect.GetEmbeddingAsync(aConversationJSON, aMessage).GetAwaiter().GetResult();
        }

        public string ActionChat(string aConversationJSON, string aCurrentMessage)
        {
            return BaseConnect.ActionChatAsync(aConversationJSON, aCurrentMessage).GetAwaiter().GetResult();
        }

        public void ActionChatStream(string aConversationJSON, string aCurrentMessage, IActionStreamHandler handler)
        {
            // Streaming uses a new BaseConnect instance rather than a static call, and output
            // reaches the caller only through the handler.
            new BaseConnect().ActionChatStream(aConversationJSON, aCurrentMessage, handler);
        }

        public string GetCustomUI(string RibbonID)
        {
            // RibbonID is ignored, so the same custom UI XML is returned for every ribbon.
            return GlobalHelper.CurrentRibbon.CustomUI;
        }

        public void CTPFactoryAvailable(Microsoft.Office.Core.ICTPFactory CTPFactoryInst)
        {
            GlobalHelper.CurrentOutlook?.InitializeCTPFactory(CTPFactoryInst);
        }

        /// <summary>
        /// Dispatches on eventType: 2 goes to item send, which may set cancel; 6 to selection
        /// change; 8 to a new explorer; 16 to a new inspector. Other codes are ignored, and so are
        /// all events before an Outlook helper exists.
        /// </summary>
        public void ObjectEvent(object item1, object item2, ref bool cancel, string wideStr, int eventType)
        {
            if (GlobalHelper.CurrentOutlook == null)
            {
                return;
            }

            switch (eventType)
            {
                case 2:
                    GlobalHelper.CurrentOutlook.OutlookApplicationEvents_ItemSend(item1, ref cancel);
                    return;

                case 6:
                    GlobalHelper.CurrentOutlook.Item_SelectionChange();
                    return;

                case 8:
                    {
                        // If item1 is not of the expected Explorer or Inspector type, the event is
                        // dropped without error.
                        Explorer explorer = item1 as Explorer;
                        if (explorer != null)
                        {
                            GlobalHelper.CurrentOutlook.Explorers_NewExplorer(explorer);
                        }

                        return;
                    }

                case 16:
                    {
                        Inspector inspector = item1 as Inspector;
                        if (inspector != null)
                        {
                            GlobalHelper.CurrentOutlook.Inspectors_NewInspector(inspector);
                        }

                        return;
                    }
            }
        }
    }
}
