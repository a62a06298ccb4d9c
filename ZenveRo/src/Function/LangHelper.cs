/*
 * Supplies the add-in's own language data to LangHelperBase. It picks the add-in instance as the
 * COM object and reads the stored language ID from the registry. It also maps each language ID to
 * a resource pack and two display titles, and fills the common UI strings and the reply-header
 * separators. It reads the registry through GlobalHelper, so GlobalHelper must create the registry
 * helper first.
 */
using ZenveRo.Properties;
using System.Collections.Generic;
using System.Linq;

namespace ZenveRo.Function
{
    internal class LangHelper : CytaNo.Function.LangHelperBase
    {
        /// <summary>
        /// Set by reflection in InitializeCommonString, so the property name must match the string
        /// "AllAccount" in that list.
        /// </summary>
        public string AllAccount { get; set; }
        /// <summary>
        /// Null until InitializeCommonString assigns it.
        /// </summary>
        public string[] Separators;
        public LangHelper(int appLangID, object addInInst)
            : base(appLangID, addInInst)
        {

        }
        /// <summary>
        /// Both values are reset before the try block. If the registry read throws, the exception
        /// is swallowed: MainCOMAddInObject keeps the add-in instance and CurrentLangID stays 0.
        /// </summary>
        public override void GetMainCOMAddInObject()
        {
            MainCOMAddInObject = null;
            CurrentLangID = 0;
            try
            {
                MainCOMAddInObject = AddInInst;

                // The value named "LCIDDec" is read as an int under the registry base path, with
                // DefaultIndex passed as the third argument.
                CurrentLangID = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(GlobalHelper.CurrentRegistry.RegistryBasePath, "LCIDDec", GlobalHelper.CurrentRegistry.DefaultIndex);
            }
            catch { }
        }

        /// <summary>
        /// The base-language fallback is a plain LangHelperBase created with no add-in instance.
        /// </summary>
        public override void GetBaseLange(int appLangID)
        {
            BaseLang = new CytaNo.Function.LangHelperBase(appLangID, null);
        }


        /// <summary>
        /// Keyed by LCID, with an English title and a native title. The collection initializer uses
        /// Add, so a repeated key throws ArgumentException. 1034 and 3082 deliberately carry the
        /// same titles. Only 1033 and 2052 are given their own resources.
        /// </summary>
        public override Dictionary<int, LanguageInfo> GetLangResources()
        {
            var lLangDic = new Dictionary<int, LanguageInfo>
            {
                //English (United States) 
                { 1033, new LanguageInfo(Resources.English__United_States_, "English (United States)", "English (United States)") },

                //English (United Kingdom) 
                { 2057, new LanguageInfo(null, "English (United Kingdom)", "English (United Kingdom)") },

                //French (France) 
                { 1036, new LanguageInfo(null, "French (France)", "Français (France)") },
                //French (Canada) 
                { 3084, new LanguageInfo(null, "French (Canada)", "Français (Canada)") },

                //German 
                { 1031, new LanguageInfo(null, "German", "Deutsch") },
                //Dutch 
                { 1043, new LanguageInfo(null, "Dutch", "Nederlands") },
                //Italian 
                { 1040, new LanguageInfo(null, "Italian", "Italiano") },
                //Hebrew 
                { 1037, new LanguageInfo(null, "Hebrew", "עברית") },
                //Arabic 
                { 1025, new LanguageInfo(null, "Arabic", "العربية") },
                //Spanish (Mexico) 
                { 2058, new LanguageInfo(null, "Spanish (Mexico)", "Español (México)") },
                //Spanish (Traditional Sort) 
                { 1034, new LanguageInfo(null, "Spanish (Spain)", "Español (España)") },
                //Spanish (Modern Sort) 
                { 3082, new LanguageInfo(null, "Spanish (Spain)", "Español (España)") },

                //Chinese (PRC) 
                { 2052, new LanguageInfo(Resources.Simplified_Chinese, "Simplified Chinese", "简体中文") },
                //Chinese (Taiwan) 
                { 1028, new LanguageInfo(null, "Traditional Chinese", "繁體中文") },

                //Bulgarian 
                { 1026, new LanguageInfo(null, "Bulgarian", "български") },
                //Catalan 
                { 1027, new LanguageInfo(null, "Catalan", "Català") },
                //Czech 
                { 1029, new LanguageInfo(null, "Czech", "Čeština") },
                //Danish 
                { 1030, new LanguageInfo(null, "Danish", "Dansk") },
                //Estonian 
                { 1061, new LanguageInfo(null, "Estonian", "Eesti") },
                //Finnish 
                { 1035, new LanguageInfo(null, "Finnish", "Suomi") },
                //Greek 
                { 1032, new LanguageInfo(null, "Greek", "Ελληνικά") },
                //Hungarian 
                { 1038, new LanguageInfo(null, "Hungarian", "Magyar") },
                //Hindi 
                { 1081, new LanguageInfo(null, "Hindi", "हिन्दी") },
                //Irish 
                { 2108, new LanguageInfo(null, "Irish", "Gaeilge") },
                //Japanese 
                { 1041, new LanguageInfo(null, "Japanese", "日本語") },
                //Kazakh 
                { 1087, new LanguageInfo(null, "Kazakh", "Қазақ тілі") },
                //Korean 
                { 1042, new LanguageInfo(null, "Korean", "한국어") },
                //Latvian 
                { 1062, new LanguageInfo(null, "Latvian", "Latviešu") },
                //Lithuanian 
                { 1063, new LanguageInfo(null, "Lithuanian", "Lietuvių") },
                //Malay 
                { 1086, new LanguageInfo(null, "Malay", "Bahasa Melayu") },
                //Polish 
                { 1045, new LanguageInfo(null, "Polish", "Polski") },
                //Portuguese (Brazil) 
                { 1046, new LanguageInfo(null, "Portuguese (Brazil)", "Português (Brasil)") },
                //Portuguese (Portugal) 
                { 2070, new LanguageInfo(null, "Portuguese (Portugal)", "Português (Portugal)") },
                //Russian 
                { 1049, new LanguageInfo(null, "Russian", "Русский") },
                //Serbian - Latin 
                { 2074, new LanguageInfo(null, "Serbian (Latin)", "Srpski (latinica)") },
                //Slovak 
                { 1051, new LanguageInfo(null, "Slovak", "Slovenčina") },
                //Slovenian 
                { 1060, new LanguageInfo(null, "Slovenian", "Slovenščina") },
                //Swedish 
                { 1053, new LanguageInfo(null, "Swedish", "Svenska") },
                //Thai 
                { 1054, new LanguageInfo(null, "Thai", "ไทย") },
                //Turkish 
                { 1055, new LanguageInfo(null, "Turkish", "Türkçe") },
                //Ukrainian 
                { 1058, new LanguageInfo(null, "Ukrainian", "Українська") },
                //Vietnamese 
                { 1066, new LanguageInfo(null, "Vietnamese", "Tiếng Việt") },
                //Indonesian (Indonesia) 
                { 1057, new LanguageInfo(null, "Indonesian", "Bahasa Indonesia") },

                //Romanian 
                { 1048, new LanguageInfo(null, "Romanian", "Română") },
                //Croatian 
                { 1050, new LanguageInfo(null, "Croatian", "Hrvatski") },
                //Norwegian (Bokmål) 
                { 1044, new LanguageInfo(null, "Norwegian", "Norsk") },
            };
            // A language without a pack of its own shows the English texts.
            foreach (int lLangID in lLangDic.Keys.ToList())
            {
                // The loop walks a ToList copy of the keys because assigning into the dictionary
                // while enumerating Keys itself would throw InvalidOperationException. For
                // example, 1036 has a null resource, so it receives the English resource and keeps
                // "French (France)" and "Français (France)".
                if (lLangDic[lLangID].Resource == null)
                {
                    // A new LanguageInfo is built, so only the resource changes and both titles
                    // are carried over.
                    lLangDic[lLangID] = new LanguageInfo(Resources.English__United_States_, lLangDic[lLangID].Title, lLangDic[lLangID].NativeTitle);
                }
            }
            return lLangDic;
        }

        /// <summary>
        /// Each name must be a public, settable property reachable from LangHelper. For a missing
        /// name GetProperty returns null, and the resulting NullReferenceException lands in the
        /// empty catch. That stops the loop, so the remaining names stay unset and Separators stays
        /// null.
        /// </summary>
        public override void InitializeCommonString()
        {
            try
            {
                foreach (string name in new string[] { "JalbetorAITitle", "Hours", "Minutes", "Seconds", "BtnOK", "BtnCancel", "BtnYes", "BtnNo", "BtnHelp", "AllAccount" })
                {
                    typeof(LangHelper).GetProperty(name).SetValue(this, GetXMLText(name));
                }
                // These mark a "From:" header line in English and in Chinese, each preceded by a
                // CRLF.
                Separators = new string[] { "\r\nFrom:", "\r\n发件人:" };
            }
            catch { }
        }
    }
}
