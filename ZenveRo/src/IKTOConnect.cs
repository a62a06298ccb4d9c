/*
 * Declares the add-in's interface: lifecycle calls, Office ribbon callbacks, update and download
 * helpers, AI setting and model checks, token counting, embeddings and chat.
 */
using CytaNo.Models;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using stdole;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace ZenveRo
{
    /// <summary>
    /// The GUID fixes the interface's COM identity; changing it breaks any client that binds to the
    /// interface by this identifier.
    /// </summary>
    [GuidAttribute("8C8FA715-569D-46A4-BD7F-43B4F18DD016")]          //要求指定一个新的GUID给代理接口
    public interface IKTOConnect
    {
        void Startup(Microsoft.Office.Interop.Outlook.Application application, object addInInst, string aPassword);
        void Shutdown();
        void CTPFactoryAvailable(Microsoft.Office.Core.ICTPFactory CTPFactoryInst);

        //Outlook ribbon interface
        string Controls_GetLabel(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        bool Controls_GetEnabled(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        bool Controls_GetVisible(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        stdole.IPictureDisp Controls_GetImage(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        string Controls_GetSupertip(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        string Controls_GetScreentip(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        /// <summary>
        /// The toggle variant receives the new pressed state, and ToggleButton_GetPressed reports
        /// that state back whenever the ribbon asks for it.
        /// </summary>
        void Button_OnAction(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        void ToggleButton_OnAction(Microsoft.Office.Core.IRibbonControl aRibbonControl, bool aPressed);
        bool ToggleButton_GetPressed(Microsoft.Office.Core.IRibbonControl aRibbonControl);
        /// <summary>
        /// Receives the IRibbonUI object, which is what allows ribbon controls to be invalidated
        /// and redrawn later.
        /// </summary>
        void onLoad(IRibbonUI aRibbonUI);
        void RefreshUI(int aLCID);
        /// <summary>
        /// cancel is passed by reference so the implementation can cancel the event it is handling.
        /// </summary>
        void ObjectEvent(object item1, object item2, ref bool cancel, string wideStr, int eventType);
        string CheckUpdate(string aUpdateApp, string aLangID, string aVersion, string aUpdateUrl, string aLocalFiles, int aOfficeType, int aOfficeVersion, string aOfficeHwnd);
        bool DownloadFile(string aUrl, string aDestinationPath);

        bool RunAISetting();
        bool RunJalbetorAIGuideSetting();

        string GetAISettingJson();

        /// <summary>
        /// The flags choose whether the chat and embedding models are checked, whether missing ones
        /// are downloaded, and whether success is shown.
        /// </summary>
        bool CheckOllama(string aChatModelName, bool aCheckChat, bool aCheckEmbedding, bool aDownload, bool aShowSuccessHint);

        int GetTokenCount(string aConversationJSON, string aMessage, string aModelName);

        float[] GetEmbedding(string aConversationJSON, string aMessage);

        string ActionChat(string aConversationJSON, string aCurrentMessage);

        /// <summary>
        /// Streaming form of ActionChat: output goes to the handler instead of coming back as one
        /// returned string.
        /// </summary>
        void ActionChatStream(string aConversationJSON, string aCurrentMessage, CytaNo.IActionStreamHandler handler);
    }
}
