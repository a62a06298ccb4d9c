/*
 * Builds the add-in's shared helpers once from the Outlook application and the add-in instance,
 * and keeps them in static fields. Most of them are also copied into GlobalHelperBase, so code in
 * the base library works on the same objects; the ribbon, Word, action and knowledge entries are
 * not copied. Every field stays null until InitializeGlobal runs.
 */
using CytaNo.Function;
using CytaNo.ViewModels;
using System.Diagnostics;
using System.Globalization;
using ZenveRo.ViewModels;

namespace ZenveRo.Function
{
    internal class GlobalHelper
    {
        public static OutlookHelper CurrentOutlook;
        public static RibbonHelper CurrentRibbon;
        public static LangHelper CurrentLang;
        public static StringHelper CurrentString;
        public static RegistryHelper CurrentRegistry;
        public static WindowHelper CurrentWindow;
        public static ThemeHelper CurrentTheme;
        public static DialogHelper CurrentDialog;
        public static AIConfigurationViewModel CurrentAIConfiguration;
        public static KnowledgeViewModel CurrentKnowledge;
        public static ActionViewModel CurrentAction;
        public static WordHelper CurrentWord;

        /// <summary>
        /// The order matters: the window helper reads CurrentOutlook.Hwnd, so the Outlook helper
        /// must be created first.
        /// </summary>
        public static void InitializeGlobal(Microsoft.Office.Interop.Outlook.Application aApplication, object aAddInInst)
        {
            CurrentOutlook = new OutlookHelper(aApplication);
            CurrentString = new StringHelper();
            GlobalHelperBase.CurrentString = CurrentString;
            CurrentRegistry = new RegistryHelper();
            GlobalHelperBase.CurrentRegistry = CurrentRegistry;
            CurrentLang = new LangHelper(CultureInfo.CurrentUICulture.LCID, aAddInInst);
            GlobalHelperBase.CurrentLang = CurrentLang;
            CurrentDialog = new DialogHelper();
            GlobalHelperBase.CurrentDialog = CurrentDialog;
            CurrentWindow = new WindowHelper(CurrentOutlook.Hwnd);
            GlobalHelperBase.CurrentWindow = CurrentWindow;
            // Only the major part of the host executable's file version is passed, so a file
            // version of 16.0.x.y gives 16.
            CurrentTheme = new ThemeHelper(ThemeHelper.OfficeType.Outlook, Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart);
            GlobalHelperBase.CurrentTheme = CurrentTheme;
            CurrentRibbon = new RibbonHelper();
            CurrentWord = new WordHelper();
            // The view models come from their static DataContext properties instead of being
            // constructed here.
            CurrentAIConfiguration = AIConfigurationViewModel.AIConfigurationDataContext;
            GlobalHelperBase.CurrentAIConfiguration = CurrentAIConfiguration;
            CurrentAction = ActionViewModel.ActionDataContext;
            CurrentKnowledge = KnowledgeViewModel.KnowledgeDataContext;
            CurrentOutlook.Initialize();
        }
    }
}
