/*
 * Holds the application's shared helper objects in static fields that other code reads directly.
 * InitializeGlobal must run first, because until then the fields are null. It builds each helper
 * from the host Office type, version, window handle and language ID.
 */
using CytaNo.ViewModels;
using System;

namespace CytaNo.Function
{
    public class GlobalHelperBase
    {
        // 全局变量模块
        public static StringHelperBase CurrentString;
        public static RegistryHelperBase CurrentRegistry;
        public static LangHelperBase CurrentLang;
        public static DialogHelper CurrentDialog;
        public static WindowHelperBase CurrentWindow;
        public static ThemeHelper CurrentTheme;
        public static AIConfigurationViewModel CurrentAIConfiguration;
        public static string ApplicationDataPath
        {
            get
            {
                // Null until CurrentString exists. Otherwise it is the local application data
                // folder plus a fixed two-level subpath ending in a backslash.
                return CurrentString == null ? null : CurrentString.GetSpecialFolderDir(Environment.SpecialFolder.LocalApplicationData) + "\\ZallaRix\\CytaNo\\";
            }
        }

        public static string OllamaPath
        {
            get
            {
                // Inherits the null case from ApplicationDataPath and appends one more subfolder.
                return ApplicationDataPath == null ? null : ApplicationDataPath + "Ollama\\";
            }
        }
        public static void InitializeGlobal(Int32 aOfficeType, Int32 aVersion, IntPtr aOfficeHwnd, Int32 appLangID)
        {
            // 初始化静态对象
            CurrentString = new StringHelperBase();
            CurrentRegistry = new RegistryHelperBase();
            CurrentLang = new LangHelperBase(appLangID);
            CurrentDialog = new DialogHelper();
            CurrentWindow = new WindowHelperBase(aOfficeHwnd);
            // The integer Office type is cast straight to ThemeHelper.OfficeType.
            CurrentTheme = new ThemeHelper((ThemeHelper.OfficeType)aOfficeType, aVersion);
            CurrentAIConfiguration = AIConfigurationViewModel.AIConfigurationDataContext;
        }
    }

}
