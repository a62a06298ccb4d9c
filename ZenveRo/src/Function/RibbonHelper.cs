using CytaNo.Views;
using ZenveRo.TaskPane;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using stdole;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

namespace ZenveRo.Function
{
    /// <summary>
    /// Helper class for managing Ribbon UI components in the Jalbetor AI Add-in.
    /// This class provides methods for handling Ribbon interactions, including
    /// button actions, toggle buttons, and updating the Ribbon UI based on user actions.
    /// It also contains enums for RibbonFeature and RibbonFeatureType, which categorize
    /// different UI elements within the Ribbon. Additionally, this class includes methods
    /// for updating UI elements, managing tooltips, and handling feature activations
    /// related to email management and knowledge uploads.
    /// </summary>
    internal class RibbonHelper
    {
        public string CustomUI { get { return Properties.Resources.Ribbon; } }
        public readonly string NodeID = "id";
        public readonly string Tabs = "tabs";

        public static readonly string Tab = "Tab";
        public static readonly string Gp = "Gp";
        public static readonly string Menu = "Menu";
        public static readonly string Tgb = "Tgb";
        public static readonly string Btn = "Btn";
        public IRibbonUI RibbonUI;
        public XmlDocument RibbonUIDoc;


        public RibbonHelper()
        {
            try
            {
                RibbonUIDoc = new XmlDocument();
                RibbonUIDoc.LoadXml(CustomUI);
            }
            catch { }
        }
        public void UpdateRibbonUI()
        {
            if (RibbonUI != null)
            {
                RibbonUI.Invalidate();
            }
        }
        public void UpdateRibbonUI(string aControlID)
        {
            if (RibbonUI != null)
            {
                RibbonUI.InvalidateControl(aControlID);
            }
        }
        /// <summary>
        /// Retrieves the RibbonFeature based on the specified feature name.
        /// This process involves string matching for accurate enum resolution.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature to retrieve.</param>
        /// <param name="aFeature">When this method returns, contains the RibbonFeature associated with the specified name, if found; otherwise, default.</param>
        /// <returns>True if the specified feature name is found; otherwise, false.</returns>
        public bool GetFeatureByName(string aFeatureName, out RibbonFeature aFeature)
        {
            if (Enum.TryParse(aFeatureName, out aFeature))
            {
                return true;
            }
            aFeature = RibbonFeature.unSpecified;
            return false;
        }

        /// <summary>
        /// Retrieves the label for the specified Ribbon control.
        /// </summary>
        /// <param name="aRibbonControl">The Ribbon control for which to retrieve the label.</param>
        /// <returns>The label of the specified Ribbon control.</returns>
        public string Controls_GetLabel(IRibbonControl aRibbonControl)
        {
            var aFeatureName = JalbetorControlId(aRibbonControl.Id);
            return GetLabel(aFeatureName);
        }
        /// <summary>
        /// Retrieves the label for a specified feature name.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature for which to retrieve the label..</param>
        /// <returns>The label of the specified feature.</returns>
        public string GetLabel(string aFeatureName)
        {
            return GlobalHelper.CurrentLang.GetXMLText(aFeatureName, false);
        }
        public bool Controls_GetVisible(IRibbonControl aRibbonControl)
        {
            string aFeatureName = JalbetorControlId(aRibbonControl.Id);
            return true;
        }
        /// <summary>
        /// Retrieves the super tip for the specified Ribbon control.
        /// </summary>
        /// <param name="aRibbonControl">The Ribbon control for which to retrieve the super tip.</param>
        /// <returns>The super tip of the specified Ribbon control.</returns>
        public string Controls_GetSupertip(IRibbonControl aRibbonControl)
        {
            var aFeatureName = JalbetorControlId(aRibbonControl.Id);
            return GetSupertip(aFeatureName);
        }

        /// <summary>
        /// Retrieves the super tip for a specified feature name.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature for which to retrieve the super tip.</param>
        /// <returns>The super tip of the specified feature.</returns>
        public string GetSupertip(string aFeatureName)
        {
            var aValue = GlobalHelper.CurrentLang.GetXMLText(aFeatureName + GlobalHelper.CurrentLang.SuperTip, false);
            if (aValue.Length > 1024)
            {
                aValue = aValue.Substring(0, 1021) + "...";
            }
            return aValue;
        }

        /// <summary>
        /// Retrieves the screen tip for the specified Ribbon control.
        /// </summary>
        /// <param name="aRibbonControl">The Ribbon control for which to retrieve the screen tip.</param>
        /// <returns>The screen tip of the specified Ribbon control.</returns>
        public string Controls_GetScreentip(IRibbonControl aRibbonControl)
        {
            var aFeatureName = JalbetorControlId(aRibbonControl.Id);
            return GetScreentip(aFeatureName);
        }
        /// <summary>
        /// Retrieves the screen tip for a specified feature name.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature for which to retrieve the screen tip.</param>
        /// <returns>The screen tip of the specified feature.</returns>
        public string GetScreentip(string aFeatureName, bool aSkipNull = true)
        {
            var aValue = GlobalHelper.CurrentLang.GetXMLText(aFeatureName + GlobalHelper.CurrentLang.Screentip, false);
            if (aValue == "" && !aSkipNull)
            {
                aValue = GetLabel(aFeatureName);
            }
            return aValue;
        }
        /// <summary>
        /// Determines the RibbonFeatureType based on the provided feature name.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature whose type is to be determined.</param>
        /// <returns>A RibbonFeatureType indicating the type of the feature.</returns>
        public RibbonFeatureType GetFeatureType(string aFeatureName)
        {
            if (string.IsNullOrEmpty(aFeatureName))
            {
                return RibbonFeatureType.UnSpecified;
            }
            else if (aFeatureName.StartsWith(Tab))
            {
                return RibbonFeatureType.Tab;
            }
            else if (aFeatureName.StartsWith(Gp))
            {
                return RibbonFeatureType.Group;
            }
            else if (aFeatureName.StartsWith(Menu))
            {
                return RibbonFeatureType.Menu;
            }
            else if (aFeatureName.StartsWith(Tgb))
            {
                return RibbonFeatureType.ToggleButton;
            }
            else if (aFeatureName.StartsWith(Btn))
            {
                return RibbonFeatureType.Button;
            }
            return RibbonFeatureType.UnSpecified;
        }
        /// <summary>
        /// Handles the action event for a specified Ribbon button.
        /// </summary>
        /// <param name="aRibbonControl">The Ribbon control that triggered the action.</param>
        public void Button_OnAction(IRibbonControl aRibbonControl)
        {
            var aFeatureName = JalbetorControlId(aRibbonControl.Id);
            ButtonAction(aFeatureName);
        }
        public bool FeatureRun;
        public async void ButtonAction(string aFeatureName)
        {
            if (FeatureRun) return;
            try
            {
                FeatureRun = true;
                if (GetFeatureByName(aFeatureName, out RibbonFeature aFeature))
                {
                    switch (aFeature)
                    {
                        case RibbonFeature.btnUploadMailI:
                            GlobalHelper.CurrentKnowledge.UploadSelectMailList(aFeature.ToString());
                            break;
                        case RibbonFeature.btnUpdate:
                            PromptManagerView promptManagerView = new PromptManagerView();
                            promptManagerView.ShowDialog();
                            break;
                        default:
                            GlobalHelper.CurrentDialog.ShowMessage("JalbetorAIFeatureStatus");
                            break;
                    }
                }
                else
                {
                    GlobalHelper.CurrentDialog.ShowMessage("JalbetorAIFeatureStatus");
                }

            }
            catch (Exception ex)
            {
                await GlobalHelper.CurrentDialog.ShowMessageText(ex.Message);
            }
            finally
            {
                FeatureRun = false;
            }
        }
        public string CheckUpdate(string aUpdateApp, string aLangID, string aVersion, string aUpdateUrl, string aLocalFiles, int aOfficeType, int aOfficeVersion, string aOfficeHwnd)
        {
            var aValue = CytaNo.Function.UpdaterHelper.CheckUpdateAsync(aUpdateApp, aLangID, aVersion, aUpdateUrl, aLocalFiles, aOfficeType, aOfficeVersion, aOfficeHwnd).GetAwaiter().GetResult();
            return JsonConvert.SerializeObject(aValue);
        }
        /// <summary>
        /// Processes actions based on toggle button interactions within the Ribbon.
        /// </summary>
        /// <param name="aRibbonControl">The Ribbon control that triggered the action.</param>
        /// <param name="aPressed">The current pressed state of the toggle button.</param>
        public void ToggleButton_OnAction(IRibbonControl aRibbonControl, bool aPressed)
        {
            var aFeatureName = JalbetorControlId(aRibbonControl.Id);
            ToggleButtonAction(aFeatureName, aPressed);
        }
        /// <summary>
        /// Handles actions triggered by toggle buttons in the Ribbon UI.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature associated with the toggle button.</param>
        /// <param name="aPressed">The current state of the toggle button.</param>
        public void ToggleButtonAction(string aFeatureName, bool aPressed)
        {
            try
            {
                if (GetFeatureByName(aFeatureName, out RibbonFeature aFeature))
                {
                    switch (aFeature)
                    {
                        case RibbonFeature.tbtnAIMailAction:
                            ShowTaskPane(aFeatureName, aPressed, true);
                            break;
                        case RibbonFeature.tbtnAIChatAction:
                            ShowTaskPane(aFeatureName, aPressed, true);
                            break;
                    }
                }
                else
                {
                    GlobalHelper.CurrentDialog.ShowMessage("JalbetorAIFeatureStatus");
                }
            }
            catch { }
        }
        /// <summary>
        /// Toggles the visibility of the task pane associated with the specified feature.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature for which to show or hide the task pane.</param>
        /// <param name="aPressed">A boolean value indicating whether the toggle button is pressed.</param>
        /// <param name="aRibbonAction">A boolean value indicating whether the action originated from the Ribbon.</param>
        public void ShowTaskPane(string aFeatureName, bool aPressed, bool aRibbonAction, object aWindow = null)
        {
            try
            {
                if (aWindow == null)
                {
                    aWindow = GlobalHelper.CurrentOutlook.ActiveWindow;
                }
                var aTaskPaneKey = GlobalHelper.CurrentOutlook.GetTaskPaneKey(aFeatureName, aWindow);

                if (!GlobalHelper.CurrentRibbon.GetFeatureByName(aFeatureName, out RibbonFeature aFeature)) { return; }

                if (aPressed)
                {
                    if (!GlobalHelper.CurrentOutlook.ShowTaskPaneDic.ContainsKey(aTaskPaneKey))
                    {
                        var aTitle = GlobalHelper.CurrentLang.GetXMLText(aFeature.ToString(), true);
                        CustomTaskPane aCtp = null;
                        switch (aFeature)
                        {
                            case RibbonFeature.tbtnAIMailAction:
                                if (!GlobalHelper.CurrentAIConfiguration.HideJalbetorAIGuide
                                    && aRibbonAction && !ViewModels.AISettingViewModel.RunJalbetorAIGuideSetting())
                                {
                                    GlobalHelper.CurrentRibbon.UpdateRibbonUI();
                                    return;
                                }
                                aCtp = CreateTaskPane(AIMailActionTaskPane.AIMailActionTaskPaneCTPID, aTitle, aWindow);
                                GlobalHelper.CurrentOutlook.AIMailActionTaskPaneData.InitializeTaskPane(aCtp);
                                GlobalHelper.CurrentOutlook.ShowTaskPaneDic.Add(aTaskPaneKey, aCtp);
                                break;
                            case RibbonFeature.tbtnAIChatAction:
                                aCtp = CreateTaskPane(AIChatActionTaskPane.AIChatActionTaskPaneCTPID, aTitle, aWindow);
                                GlobalHelper.CurrentOutlook.AIChatActionTaskPaneData.InitializeTaskPane(aCtp);
                                GlobalHelper.CurrentOutlook.ShowTaskPaneDic.Add(aTaskPaneKey, aCtp);
                                break;
                        }

                    }
                }
                switch (aFeature)
                {
                    case RibbonFeature.tbtnAIMailAction:
                        GlobalHelper.CurrentOutlook.AIMailActionTaskPaneData.SetCurrentTaskPane(aWindow);
                        break;
                    case RibbonFeature.tbtnAIChatAction:
                        GlobalHelper.CurrentOutlook.AIChatActionTaskPaneData.SetCurrentTaskPane(aWindow);
                        break;
                }
                if (GlobalHelper.CurrentOutlook.ShowTaskPaneDic.ContainsKey(aTaskPaneKey))
                {
                    GlobalHelper.CurrentOutlook.ShowTaskPaneDic[aTaskPaneKey].Visible = aPressed;
                }
            }
            catch { }
        }
        /// <summary>
        /// Creates a new CTP (Custom Task Pane) with the specified title.
        /// </summary>
        /// <param name="aTaskPaneCTPID">The unique identifier for the Custom Task Pane.</param>
        /// <param name="aTitle">The title of the CTP.</param>
        /// <returns>The created CustomTaskPane instance, or null if creation fails.</returns>
        public CustomTaskPane CreateTaskPane(string aTaskPaneCTPID, string aTitle, object aWindow)
        {
            CustomTaskPane aCTP = null;
            try
            {
                if (aWindow == null)
                {
                    aCTP = GlobalHelper.CurrentOutlook.OutlookCTPFactory.CreateCTP(aTaskPaneCTPID, aTitle, Type.Missing);
                }
                else
                {
                    aCTP = GlobalHelper.CurrentOutlook.OutlookCTPFactory.CreateCTP(aTaskPaneCTPID, aTitle, aWindow);
                }
            }
            catch { }
            return aCTP;
        }
        /// <summary>
        /// Determines whether the toggle button associated with the specified Ribbon control is pressed.
        /// </summary>
        /// <param name="aRibbonControl">The Ribbon control associated with the toggle button.</param>
        /// <returns>True if the toggle button is pressed, otherwise false.</returns>
        public bool ToggleButton_GetPressed(IRibbonControl aRibbonControl)
        {
            var aFeatureName = JalbetorControlId(aRibbonControl.Id);
            return GetPressed(aFeatureName);
        }

        /// <summary>
        /// Checks if a specified feature is currently pressed.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature to check.</param>
        /// <returns>True if the feature is pressed, otherwise false.</returns>
        public bool GetPressed(string aFeatureName)
        {
            try
            {
                if (GetFeatureByName(aFeatureName, out RibbonFeature aFeature))
                {
                    switch (aFeature)
                    {
                        case RibbonFeature.tbtnAIMailAction:
                            return GetTaskPanePressed(aFeatureName);
                        case RibbonFeature.tbtnAIChatAction:
                            return GetTaskPanePressed(aFeatureName);
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Checks if the task pane associated with the specified feature is currently visible.
        /// </summary>
        /// <param name="aFeatureName">The name of the feature associated with the task pane.</param>
        /// <returns>True if the task pane is visible, otherwise false.</returns>
        public bool GetTaskPanePressed(string aFeatureName)
        {
            bool rsBool = false;
            try
            {
                rsBool = GlobalHelper.CurrentOutlook.GetTaskPane(aFeatureName)?.Visible ?? false;
            }
            catch { }
            return rsBool;
        }
        #region Image

        // Method to get an icon for a specific control in the Ribbon UI
        public IPictureDisp Controls_GetImage(IRibbonControl aRibbonControl)
        {
            IPictureDisp aIPictureDisp = null;
            try
            {
                var aCleanedControlId = JalbetorControlId(aRibbonControl.Id);
                bool aBigSize = aRibbonControl.Tag?.ToString() == "large";
                Icon aIcon = GetIconByFunction(aCleanedControlId, aBigSize);
                if (aIcon == null) { return aIPictureDisp; }
                aIPictureDisp = AxHostConverter.ImageToPictureDisp(aIcon.ToBitmap());

            }
            catch { }
            return aIPictureDisp;
        }
        public Icon GetIconByFunction(string aFunctionName, bool aBigSize)
        {
            Icon aIcon = null;
            try
            {
                var aDpi = GetDpiFromWindow(GlobalHelper.CurrentOutlook.Hwnd);

                int aBaseIconSize = aBigSize ? 32 : 16;
                object aIconResource = Properties.Resources.ResourceManager.GetObject(aFunctionName);
                if (aIconResource == null) { return aIcon; }
                int aViewIconSize = GetRibbonIcoSizeByDpi(aBaseIconSize, aDpi);
                aIcon = new Icon((Icon)aIconResource, aViewIconSize, aViewIconSize);
                if (aIcon == null)
                {
                    aIcon = new Icon((Icon)aIconResource, aBaseIconSize, aBaseIconSize);
                }
            }
            catch { }
            return aIcon;
        }
        private static readonly int[] WindowImageDpiThresholds = { 192, 144 };
        private static readonly double[] WindowImageSizeMultipliers = { 2, 1.5 };

        private static readonly int[] RibbonIcoDpiThresholds = { 192, 144, 120 };
        private static readonly double[] RibbonIcoSizeMultipliers = { 2, 1.5, 1.25 };
        private int CalculateSizeByDpi(int aBaseSize, int aDPI, int[] aDPIThresholds, double[] aSizeMultipliers)
        {
            for (int i = 0; i < aDPIThresholds.Length; i++)
            {
                if (aDPI >= aDPIThresholds[i])
                {
                    return (int)(aBaseSize * aSizeMultipliers[i]);
                }
            }
            return aBaseSize;
        }

        public int GetViewImageSizeByDpi(int aBaseSize, int aDPI)
        {
            return CalculateSizeByDpi(aBaseSize, aDPI, WindowImageDpiThresholds, WindowImageSizeMultipliers);
        }

        public int GetRibbonIcoSizeByDpi(int aBaseSize, int aDPI)
        {
            return CalculateSizeByDpi(aBaseSize, aDPI, RibbonIcoDpiThresholds, RibbonIcoSizeMultipliers);
        }
        public int GetDpiFromWindow(IntPtr aHWND)
        {
            int dpi = 96; // Default DPI

            try
            {
                using (Graphics graphics = Graphics.FromHwnd(aHWND))
                {
                    dpi = (int)graphics.DpiY;
                }
            }
            catch { }

            return dpi;
        }
        #endregion

        /// <summary>
        /// Extracts the control ID from a modified control identifier by removing any prefix.
        /// </summary>
        /// <param name="controlID">The modified control identifier, possibly carrying a "KidQ_" prefix.</param>
        /// <returns>The extracted control ID without the "KidQ_" prefix.</returns>
        public string JalbetorControlId(string controlID)
        {
            // strip a leading "KidQ_" followed by one or more digits and an "_"
            string pattern = @"^KidQ_\d+_";
            return Regex.Replace(controlID, pattern, "");
        }
        /// <summary>
        /// Checks if a control identifier has the "KidQ_" prefix.
        /// </summary>
        /// <param name="aControlID">The control identifier to check.</param>
        /// <returns>True if the control identifier has the prefix, otherwise false.</returns>
        private bool IsKidQControl(string aControlID)
        {
            return aControlID.StartsWith("KidQ_");
        }


        public class AxHostConverter : AxHost
        {
            private AxHostConverter() : base("") { }
            public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
            {
                return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }
            public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp pictureDisp)
            {
                return AxHost.GetPictureFromIPicture(pictureDisp);
            }
        }
        /// <summary>
        /// Collects the localized texts of a node's ancestors by tracing back from the node.
        /// </summary>
        /// <param name="aNode">The current node in the hierarchy.</param>
        /// <returns>The texts of the node's ancestors, outermost first; tracing stops at the first ancestor without an id.</returns>
        public List<string> GetAllParents(XmlNode aNode)
        {
            var aValue = new List<string>();
            try
            {
                for (var aParentNode = aNode.ParentNode; aParentNode != null && aParentNode is XmlElement; aParentNode = aParentNode.ParentNode)
                {
                    var aParentID = ((XmlElement)aParentNode).GetAttribute(NodeID);
                    if (aParentID == "")
                    {
                        break;
                    }
                    var aText = GlobalHelper.CurrentLang.GetXMLText(aParentID, true);
                    aValue.Add(aText);
                }
                aValue.Reverse();
            }
            catch { }
            return aValue;
        }
        /// <summary>
        /// Finds a node in the Ribbon UI XML document by the specified name.
        /// </summary>
        /// <param name="aNodeID">The ID of the node to find.</param>
        /// <returns>The XmlNode associated with the specified name, or null if not found.</returns>
        public XmlNode FindNodeByName(string aNodeID)
        {
            try
            {
                return GlobalHelper.CurrentRibbon.RibbonUIDoc.SelectSingleNode($"//*[@{NodeID}=\'{aNodeID}\']");
            }
            catch { }
            return null;
        }
        public string GetNodePath(string aNodeID, string pFeatureName)
        {
            try
            {
                var aNode = FindNodeByName(aNodeID);
                if (aNode != null)
                {
                    var aParent = GetAllParents(aNode);
                    aParent.Add(pFeatureName);
                    return GlobalHelper.CurrentString.Join(aParent, " - ");
                }
            }
            catch { }
            return null;
        }
        public enum RibbonFeature
        {
            unSpecified = 0,
            btnSuperTip = 1,
            tabJalbetorAI = 2,
            tbtnAIMailAction = 3,
            tbtnAIChatAction = 4,
            btnUploadMailI = 5,
            BtnAISetting = 6,
            BtnAIConfiguration = 7,
            BtnKnowledge = 8,
            BtnAction = 9,
            BtnKnowledgeUpload = 10,
            BtnAIMailGuide = 11,
            BtnEmbeddedConversation = 12,
            btnUpdate = 13,
        }
        public enum RibbonFeatureType
        {
            UnSpecified = 0,
            Tab = 1,
            Group = 2,
            Menu = 3,
            Button = 4,
            ToggleButton = 5,
        }
    }
}
