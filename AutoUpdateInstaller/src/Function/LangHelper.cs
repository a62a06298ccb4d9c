/*
 * Supplies the installer's UI language table. For each Windows locale ID it supports, it reads the
 * matching XML text embedded in the assembly and pairs it with the language's English name and its
 * name in that language. The base class receives the app language ID in the constructor.
 * GetLangResources builds a fresh dictionary and reads every resource on each call. ReadResource
 * falls back to the US English resource when a name has no embedded file and returns an empty
 * string when nothing can be read, so no entry holds null text.
 */
using CytaNo.Function;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace AutoUpdateInstaller.Function
{
    /// <summary>
    /// Only the language table and the add-in object hook are overridden; ReadResource is static,
    /// so it can be called without an instance.
    /// </summary>
    internal class LangHelper : LangHelperBase
    {

        /// <summary>
        /// Passes the app language ID straight to the base; nothing else is set up here.
        /// </summary>
        public LangHelper(int appLangID) : base(appLangID)
        {

        }

        /*
         // https://www.science.co.il/language/Locale-codes.php
            HexId	Country/Region	               Language
                                                 
        1033	English (United States)	English (United States)
        2057	English (United Kingdom)	English (United Kingdom)
        1036	French (France)	French (France)
        3084	French (Canada)	French (Canada)
        1031	German	        German
        1043	Dutch	        Dutch
        1040	Italian	        Italian
        1037	Hebrew	        Hebrew
        1025	Arabic	        Arabic
        2058	Spanish (Mexico)	Spanish (Mexico)
        1034	Spanish (Spain)	Spanish (Spain)
        3082	Spanish (Spain)	Spanish (Spain)
        2052	Simplified Chinese	Simplified Chinese
        1028	Traditional Chinese	Traditional Chinese
        1026	Bulgarian	Bulgarian
        1027	Catalan	Catalan
        1029	Czech	Czech
        1030	Danish	Danish
        1061	Estonian	Estonian
        1035	Finnish	Finnish
        1032	Greek	Greek
        1038	Hungarian	Hungarian
        1081	Hindi	Hindi
        2108	Irish	Irish
        1041	Japanese	Japanese
        1087	Kazakh	Kazakh
        1042	Korean	Korean
        1062	Latvian	Latvian
        1063	Lithuanian	Lithuanian
        1086	Malay	Malay
        1045	Polish	Polish
        1046	Portuguese (Brazil)	Portuguese (Brazil)
        2070	Portuguese (Portugal)	Portuguese (Portugal)
       
        1049	Russian Russian
        2074	Serbian (Latin)	Serbian (Latin)
        1051	Slovak	Slovak
        1060	Slovenian	Slovenian
        1053	Swedish	Swedish
        1054	Thai	Thai
        1055	Turkish	Turkish
        1058	Ukrainian	Ukrainian
        1066	Vietnamese	Vietnamese
        1057	Indonesian	Indonesian
        1048	Romanian	Romanian
        1050	Croatian	Croatian
        1044	Norwegian	Norwegian

         */
        public override Dictionary<int, LanguageInfo> GetLangResources()
        {
            // Keys are Windows locale IDs (LCIDs); 1034 and 3082 are both Spanish (Spain) and read
            // the same resource. Keys must stay distinct, because a repeated key in a collection
            // initializer makes Add throw ArgumentException on every call. Each value gets the
            // resource text, then the English name, then the native name. The resource is looked
            // up by the English name, so renaming one without renaming its embedded file drops
            // that language to the US English text.
            return new Dictionary<int, LanguageInfo>()
            { 
                {  1033 , new LanguageInfo( ReadResource("English (United States)"), "English (United States)","English (United States)" ) },
                {  2057 , new LanguageInfo( ReadResource("English (United Kingdom)"),"English (United Kingdom)","English (United Kingdom)" ) },
                {  1036 , new LanguageInfo( ReadResource("French (France)"), "French (France)","Français (France)" ) },
                {  3084 , new LanguageInfo( ReadResource("French (Canada)"), "French (Canada)","Français (Canada)" ) },
                {  1031 , new LanguageInfo( ReadResource("German"), "German","Deutsch" ) },
                {  1043 , new LanguageInfo( ReadResource("Dutch"), "Dutch","Nederlands" ) },
                {  1040 , new LanguageInfo( ReadResource("Italian"), "Italian","Italiano") },
                {  1037 , new LanguageInfo( ReadResource("Hebrew"), "Hebrew","עברית" ) },
                {  1025 , new LanguageInfo( ReadResource("Arabic"), "Arabic","العربية" ) },
                {  2058 , new LanguageInfo( ReadResource("Spanish (Mexico)"), "Spanish (Mexico)","Español (México)" ) },
                {  1034 , new LanguageInfo( ReadResource("Spanish (Spain)"), "Spanish (Spain)","Español (España)" ) },
                {  3082 , new LanguageInfo( ReadResource("Spanish (Spain)"), "Spanish (Spain)","Español (España)" ) },
                {  2052 , new LanguageInfo( ReadResource("Simplified Chinese"), "Simplified Chinese","简体中文" ) },
                {  1028 , new LanguageInfo( ReadResource("Traditional Chinese"), "Traditional Chinese","繁體中文" ) },
                {  1026 , new LanguageInfo( ReadResource("Bulgarian"), "Bulgarian","български" ) },
                {  1027 , new LanguageInfo( ReadResource("Catalan"), "Catalan","Català" ) },
                {  1029 , new LanguageInfo( ReadResource("Czech"), "Czech","Čeština" ) },
                {  1030 , new LanguageInfo( ReadResource("Danish"), "Danish","Dansk" ) },
                {  1061 , new LanguageInfo( ReadResource("Estonian"), "Estonian","Eesti" ) },
                {  1035 , new LanguageInfo( ReadResource("Finnish"), "Finnish","Suomi" ) },
                {  1032 , new LanguageInfo( ReadResource("Greek"), "Greek","Ελληνικά" ) },
                {  1038 , new LanguageInfo( ReadResource("Hungarian"), "Hungarian","Magyar" ) },
                {  1081 , new LanguageInfo( ReadResource("Hindi"), "Hindi","हिन्दी" ) },
                {  2108 , new LanguageInfo( ReadResource("Irish"), "Irish","Gaeilge" ) },
                {  1041 , new LanguageInfo( ReadResource("Japanese"), "Japanese","日本語" ) },
                {  1087 , new LanguageInfo( ReadResource("Kazakh"), "Kazakh","Қазақ тілі" ) },
                {  1042 , new LanguageInfo( ReadResource("Korean"), "Korean","한국어" ) },
                {  1062 , new LanguageInfo( ReadResource("Latvian"), "Latvian","Latviešu" ) },
                {  1063 , new LanguageInfo( ReadResource("Lithuanian"), "Lithuanian","Lietuvių" ) },
                {  1086 , new LanguageInfo( ReadResource("Malay"), "Malay","Bahasa Melayu" ) },
                {  1045 , new LanguageInfo( ReadResource("Polish"), "Polish","Polski" ) },
                {  1046 , new LanguageInfo( ReadResource("Portuguese (Brazil)"), "Portuguese (Brazil)","Português (Brasil)" ) },
                {  2070 , new LanguageInfo( ReadResource("Portuguese (Portugal)"), "Portuguese (Portugal)","Português (Portugal)" ) },

                {  1049 , new LanguageInfo( ReadResource("Russian"), "Russian","Русский" ) },
                {  2074 , new LanguageInfo( ReadResource("Serbian (Latin)"), "Serbian (Latin)","Srpski (latinica)" ) },
                {  1051 , new LanguageInfo( ReadResource("Slovak"), "Slovak","Slovenčina" ) },
                {  1060 , new LanguageInfo( ReadResource("Slovenian"), "Slovenian","Slovenščina" ) },
                {  1053 , new LanguageInfo( ReadResource("Swedish"), "Swedish","Svenska" ) },
                {  1054 , new LanguageInfo( ReadResource("Thai"), "Thai","ไทย" ) },
                {  1055 , new LanguageInfo( ReadResource("Turkish"), "Turkish","Türkçe" ) },
                {  1058 , new LanguageInfo( ReadResource("Ukrainian"), "Ukrainian","Українська" ) },
                {  1066 , new LanguageInfo( ReadResource("Vietnamese"), "Vietnamese","Tiếng Việt" ) },
                {  1057 , new LanguageInfo( ReadResource("Indonesian"), "Indonesian","Bahasa Indonesia" ) },
                {  1048 , new LanguageInfo( ReadResource("Romanian"), "Romanian","Română" ) },
                {  1050 , new LanguageInfo( ReadResource("Croatian"), "Croatian","Hrvatski" ) },
                {  1044 , new LanguageInfo( ReadResource("Norwegian"), "Norwegian","Norsk" ) }
            };
        }

        /// <summary>
        /// Sets no add-in object and resets CurrentLangID to 0, so base members read after this
        /// call hold null and zero.
        /// </summary>
        public override void GetMainCOMAddInObject()
        {
            MainCOMAddInObject = null;
            CurrentLangID = 0;
        }

        /// <summary>
        /// Loads an embedded XML file by language name and returns it as text. A missing resource
        /// and an exception both end in an empty string, never null, so callers get no signal
        /// beyond the empty text.
        /// </summary>
        public static string ReadResource(string aResourceName)
        {
            try
            {
   
                // Builds the manifest name: "German" becomes "AutoUpdateInstaller.XML.German.xml".
                // The name must match exactly, spaces and parentheses included.
                aResourceName = "AutoUpdateInstaller.XML." + aResourceName + ".xml";
                // GetManifestResourceStream returns null for an unknown name, which selects the US
                // English file instead; the using block disposes whichever stream was opened.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(aResourceName) ?? Assembly.GetExecutingAssembly().GetManifestResourceStream("AutoUpdateInstaller.XML.English (United States).xml"))
                {
                    // Null here means even the fallback resource is missing.
                    if (stream != null)
                    {
                        // Decodes as UTF-8 by default; a byte order mark in the file still takes
                        // precedence.
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
            }
            // Reached when neither resource exists or reading threw.
            return string.Empty;
        }
    }
}
