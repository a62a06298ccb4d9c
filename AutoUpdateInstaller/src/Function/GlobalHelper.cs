/*
 * Holds the process-wide helper instances and creates them all in one call. Each instance is
 * stored in this class's static fields and, except for the ribbon helper, also in the matching
 * GlobalHelperBase slot, so shared base code sees the same objects. Every field stays null until
 * InitializeGlobal runs, and the view model calls it only when arguments were parsed.
 */
using CytaNo.Function;
using System;

namespace AutoUpdateInstaller.Function
{
    internal class GlobalHelper
    {
        public static RibbonHelper CurrentRibbon;
        public static LangHelper CurrentLang;
        public static DialogHelper CurrentDialog;
        public static StringHelper CurrentString;
        public static ThemeHelper CurrentTheme;
        public static RegistryHelper CurrentRegistry;
        public static WindowHelper CurrentWindow;

        /// <summary>
        /// The language helper takes the app language id and the window helper takes the Office
        /// handle. The theme helper casts the integer Office type straight to its enum.
        /// </summary>
        public static void InitializeGlobal(int aOfficeType, int aVersion, nint aOfficeHwnd, int appLangID)
        {
            CurrentString = new StringHelper();
            GlobalHelperBase.CurrentString = CurrentString;
            CurrentRegistry = new RegistryHelper();
            GlobalHelperBase.CurrentRegistry = CurrentRegistry;
            CurrentRibbon = new RibbonHelper();
            CurrentLang = new LangHelper(appLangID);
            GlobalHelperBase.CurrentLang = CurrentLang ;
            CurrentDialog = new DialogHelper();
            GlobalHelperBase.CurrentDialog = CurrentDialog;
            CurrentWindow = new WindowHelper(aOfficeHwnd);
            GlobalHelperBase.CurrentWindow = CurrentWindow;
            CurrentTheme = new ThemeHelper((ThemeHelper.OfficeType)aOfficeType, aVersion);
            GlobalHelperBase.CurrentTheme = CurrentTheme;
        }
    }
}
