/*
 * Resolves user-interface text from per-language XML resources, with several fallback sources. The
 * constructor runs the virtual hooks that supply an optional main add-in object and a base helper,
 * builds the table from language ID to embedded XML, selects the active language node, and then
 * fills the shared unit and button strings. Each lookup asks the main add-in object first, then
 * the active language's XML, then the base helper. A subclass can therefore override text at any
 * level. Language selection falls back from the requested ID to the application ID and then to US
 * English.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using CytaNo.Properties;
using AIService;
using AIService.Action;

namespace CytaNo.Function
{
    public class LangHelperBase
    {
        /// <summary>
        /// Maps a language ID to its embedded XML resource and display names. GetLangResources
        /// fills it, and RefreshCurrentLangNode only selects languages whose ID is a key here.
        /// </summary>
        public Dictionary<int, LanguageInfo> LangDic;
        /// <summary>
        /// First child of the "languages" root in the active resource. Every local lookup in
        /// GetXMLText runs its XPath relative to this node, so it must be set before any text is
        /// read.
        /// </summary>
        public XmlNode CurrentLangNode;
        /// <summary>
        /// Requested language. RefreshCurrentLangNode reads it and then overwrites it with the ID
        /// that was actually loaded, which may be a fallback.
        /// </summary>
        public int CurrentLangID;
        /// <summary>
        /// Second choice in RefreshCurrentLangNode, used when CurrentLangID has no entry in
        /// LangDic.
        /// </summary>
        public int AppLangID;
        public LanguageInfo CurrentLanguageInfo;
        /// <summary>
        /// True only when both conditions hold: the loaded language is Simplified or Traditional
        /// Chinese, and the current culture name starts with "zh-". For example, Simplified Chinese
        /// text under an "en-US" culture gives false.
        /// </summary>
        public bool IsChineseLangID
        {
            get
            {
                var mCurrentCulture = System.Globalization.CultureInfo.CurrentCulture; // 返回系统当前区域

                // 【特性判断】
                return (CurrentLangID == (int)LanguageID.Simplified_Chinese ||
                        CurrentLangID == (int)LanguageID.Traditional_Chinese) &&
                       mCurrentCulture.Name.StartsWith("zh-");
            }
        }
        public static readonly string TgbLang;
        public readonly string LangRoot = "languages";
        public readonly string SuperTip = "_Supertip";
        public readonly string Screentip = "_Screentip";
        public readonly string ControlList = "List";
        public readonly string SeparatorChar = "-";
        /// <summary>
        /// Late-bound object whose GetLanguageDataFromMainDLL is the first source in GetXMLText.
        /// The base hook leaves it null, which skips that source.
        /// </summary>
        public dynamic MainCOMAddInObject;
        public object AddInInst;
        /// <summary>
        /// Fallback helper consulted when neither the main add-in object nor the current XML has a
        /// key. The base hook leaves it null, which ends the chain.
        /// </summary>
        public LangHelperBase BaseLang;

        // 【共用字符串】
        public string JalbetorAITitle { get; set; }
        public string Hours { get; set; }
        public string Minutes { get; set; }
        public string Seconds { get; set; }
        public string BtnOK { get; set; }
        public string BtnCancel { get; set; }
        public string BtnYes { get; set; }
        public string BtnNo { get; set; }
        public string BtnHelp { get; set; }

        /// <summary>
        /// The order matters. AddInInst is set before the hooks that may read it. LangDic is built
        /// before RefreshCurrentLangNode indexes it. The common strings come last, because
        /// GetXMLText needs CurrentLangNode. Any exception is swallowed and leaves the remaining
        /// steps undone. CurrentLangID is still 0 at this point, so unless 0 is a key the first
        /// selection lands on appLangID.
        /// </summary>
        public LangHelperBase(int appLangID, object addInInst = null)
        {
            try
            {
                AddInInst = addInInst;
                GetMainCOMAddInObject();
                GetBaseLange(appLangID);
                LangDic = GetLangResources();
                AppLangID = appLangID;
                RefreshCurrentLangNode();
                InitializeCommonString();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Looks up the text for aID and substitutes args into its placeholders. A missing key
        /// formats an empty string. String.Format exceptions, such as a placeholder index beyond
        /// args, are not caught here.
        /// </summary>
        public string FormatText(string aID, params object[] args)
        {
            return string.Format(GetXMLText(aID), args);
        }
        /// <summary>
        /// Returns the first non-empty text from three sources: the main add-in object, then a
        /// data/value element named aSource under CurrentLangNode, then BaseLang recursively. An
        /// exception at any step, including a failed late-bound call, ends the whole lookup and
        /// returns what was found so far, usually an empty string.
        /// </summary>
        public string GetXMLText(string aSource, bool aFeatureName = false)
        {

            string tgbLangTxt = "";

            try
            {
                if (MainCOMAddInObject != null)
                {
                    // Dynamic dispatch, so the method is bound at runtime. A null result is
                    // normalised to an empty string just below.
                    tgbLangTxt = MainCOMAddInObject.GetLanguageDataFromMainDLL(aSource);

                    if (string.IsNullOrEmpty(tgbLangTxt))
                    {
                        tgbLangTxt = string.Empty;
                    }
                }

                // 从当前语言包中获取数据
                if (string.IsNullOrEmpty(tgbLangTxt))
                {
                    // aSource is placed inside single quotes in the XPath expression. An ID
                    // containing an apostrophe makes the expression invalid, and the exception is
                    // swallowed.
                    XmlNode xn = CurrentLangNode.SelectSingleNode("data[@name='" + aSource + "']/value");
                    if (xn != null)
                    {
                        tgbLangTxt = xn.InnerText;
                    }
                }

                // 从base语言包中获取数据
                if (string.IsNullOrEmpty(tgbLangTxt))
                {
                    if (BaseLang != null)
                    {
                        // aFeatureName is passed on, so the base helper applies its own
                        // feature-text cleanup to what it finds.
                        tgbLangTxt = BaseLang.GetXMLText(aSource, aFeatureName);
                    }
                }
                else
                {
                    // The cleanup runs only on text found by this instance. Text obtained from
                    // BaseLang was already handled inside that call.
                    if (aFeatureName)
                    {
                        tgbLangTxt = HandlerFeatureText(tgbLangTxt);
                    }
                }
            }
            catch
            {
            }

            return tgbLangTxt;
        }
        /// <summary>
        /// Strips every "..." and the carriage-return and newline strings held in
        /// GlobalHelperBase.CurrentString. For example, "Save As..." becomes "Save As".
        /// </summary>
        public string HandlerFeatureText(string aFeatureText)
        {
            return aFeatureText.Replace("...", "")
                                .Replace(GlobalHelperBase.CurrentString.CarriageReturn, "")
                                .Replace(GlobalHelperBase.CurrentString.NewLine, "");
        }

        /// <summary>
        /// Collects numbered keys of the form aSource + "List" + index, counting from 0, and stops
        /// at the first key whose text is empty. For aSource "Mode" it reads "ModeList0",
        /// "ModeList1" and so on. A gap such as a missing "ModeList1" ends the list after one item.
        /// </summary>
        public List<string> GetXMLTextList(string aSource)
        {
            List<string> tgbList = new List<string>();

            int i = 0;
            try
            {
                while (true)
                {
                    string tagName = aSource + this.ControlList + i;
                    i++;
                    string listItemText = GetXMLText(tagName);
                    if (string.IsNullOrEmpty(listItemText))
                    {
                        break;
                    }

                    tgbList.Add(listItemText);
                }
            }
            catch
            {
            }

            return tgbList;
        }

        /// <summary>
        /// Loads the language named by CurrentLangID into CurrentLangNode and CurrentLanguageInfo.
        /// </summary>
        public void RefreshCurrentLangNode()
        {
            try
            {
                var tLangID = CurrentLangID;

                // Fallback chain: the requested ID, then AppLangID, then US English. If even US
                // English is absent, the indexer below throws, and the exception is swallowed with
                // all state unchanged.
                if (!LangDic.ContainsKey(tLangID))
                {
                    tLangID = AppLangID;

                    if (!LangDic.ContainsKey(tLangID))
                    {
                        tLangID = (int)LanguageID.English_United_States;
                    }
                }

                XmlDocument xd = new XmlDocument();
                var tLangResourceString = LangDic[tLangID].Resource;
                xd.LoadXml(tLangResourceString);

                // Takes the children of the "languages" root element. If that root is missing,
                // SelectSingleNode returns null and the access throws into the catch.
                XmlNodeList toolbarList = xd.SelectSingleNode(LangRoot).ChildNodes;
                if (toolbarList.Count > 0)
                {
                    // When the root has no children, the previous CurrentLangNode stays in place.
                    CurrentLangNode = toolbarList.Item(0);
                }

                if (LangDic.ContainsKey(tLangID))
                {
                    CurrentLanguageInfo = LangDic[tLangID];
                }

                // Written last, so a parse failure above leaves CurrentLangID naming the language
                // that is still loaded.
                CurrentLangID = tLangID;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need the status type that was detected.
        /// </summary>
        public string GetAIErrorText(AIActionFun aiAction, string aErrorCode)
        {
            StatusType aStatusType = StatusType.Unknown;

            return GetAIErrorText(aiAction, aErrorCode, ref aStatusType);
        }

        /// <summary>
        /// Builds a user-facing message for an AI error code and reports the detected status
        /// through aStatusType. An empty code returns an empty string and leaves aStatusType
        /// unchanged.
        /// </summary>
        public string GetAIErrorText(AIActionFun aiAction, string aErrorCode, ref StatusType aStatusType)
        {
            if (string.IsNullOrEmpty(aErrorCode))
            {
                return string.Empty;
            }

            string tText = string.Empty;

            // An unknown status keeps the raw code as the message. Any other status is turned into
            // a text ID by aiAction and localised.
            aStatusType = aiAction.GetOpenAIDetailsType(aErrorCode);

            if (aStatusType == StatusType.Unknown)
            {
                tText = aErrorCode;
            }
            else
            {
                tText = GlobalHelperBase.CurrentLang.GetXMLText(aiAction.GetOpenAIDetailID(aStatusType));
            }

            // Prefixes the detail with the localised "HintOpenAIErrorView" text and a double line
            // break. Both lookups go through the global GlobalHelperBase.CurrentLang rather than
            // this instance.
            tText = GlobalHelperBase.CurrentLang.GetXMLText("HintOpenAIErrorView") + GlobalHelperBase.CurrentString.DoubleNewLineBreak + tText;

            return tText;
        }

        /// <summary>
        /// One available language: Resource is the full XML text that RefreshCurrentLangNode
        /// parses, Title is the English name and NativeTitle is the name in that language.
        /// </summary>
        public struct LanguageInfo
        {
            public string Resource;
            public string Title;
            public string NativeTitle;

            public LanguageInfo(string aResource, string aTitle, string aNativeTitle)
            {
                Resource = aResource;
                Title = aTitle;
                NativeTitle = aNativeTitle;
            }
        }

        /// <summary>
        /// Hook for subclasses to set MainCOMAddInObject. The base leaves it null.
        /// </summary>
        public virtual void GetMainCOMAddInObject()
        {
            MainCOMAddInObject = null;
        }

        /// <summary>
        /// Hook for subclasses to set BaseLang. The base leaves it null, so lookups stop at the
        /// current XML.
        /// </summary>
        public virtual void GetBaseLange(int appLangID)
        {
            BaseLang = null;
        }

        /// <summary>
        /// Builds a new table on each call. Two entries use literal numeric IDs instead of
        /// LanguageID members. Both Spanish sort-order IDs point at the same Spain resource. Any
        /// duplicate key would make the collection initializer throw.
        /// </summary>
        public virtual Dictionary<int, LanguageInfo> GetLangResources()
        {
            Dictionary<int, LanguageInfo> tLangDic = new Dictionary<int, LanguageInfo>
            {
                {
                    (int)LanguageID.English_United_States,
                    new LanguageInfo(CytaNo.Properties.Resources.English__United_States_, "English (United States)", "English (United States)")
                },
                {
                    (int)LanguageID.English_United_Kingdom,
                    new LanguageInfo(CytaNo.Properties.Resources.English__United_Kingdom_, "English (United Kingdom)", "English (United Kingdom)")
                },
                {
                    (int)LanguageID.French_France,
                    new LanguageInfo(CytaNo.Properties.Resources.French__France_, "French (France)", "Français (France)")
                },
                {
                    (int)LanguageID.French_Canada,
                    new LanguageInfo(CytaNo.Properties.Resources.French__Canada_, "French (Canada)", "Français (Canada)")
                },
                {
                    (int)LanguageID.German_Germany,
                    new LanguageInfo(CytaNo.Properties.Resources.German, "German", "Deutsch")
                },
                {
                    (int)LanguageID.Dutch_Netherlands,
                    new LanguageInfo(CytaNo.Properties.Resources.Dutch, "Dutch", "Nederlands")
                },
                {
                    (int)LanguageID.Italian_Italy,
                    new LanguageInfo(CytaNo.Properties.Resources.Italian, "Italian", "Italiano")
                },
                {
                    (int)LanguageID.Hebrew_Israel,
                    new LanguageInfo(CytaNo.Properties.Resources.Hebrew, "Hebrew", "עברית")
                },
                {
                    1025,
                    new LanguageInfo(CytaNo.Properties.Resources.Arabic, "Arabic", "العربية")
                },
                {
                    (int)LanguageID.Spanish_Mexico,
                    new LanguageInfo(CytaNo.Properties.Resources.Spanish__Mexico_, "Spanish (Mexico)", "Español (México)")
                },
                {
                    (int)LanguageID.Spanish_Spain_Trad_Sort,
                    new LanguageInfo(CytaNo.Properties.Resources.Spanish__Spain_, "Spanish (Spain)", "Español (España)")
                },
                {
                    (int)LanguageID.Spanish_Spain_Mod_Sort,
                    new LanguageInfo(CytaNo.Properties.Resources.Spanish__Spain_, "Spanish (Spain)", "Español (España)")
                },
                {
                    (int)LanguageID.Simplified_Chinese,
                    new LanguageInfo(CytaNo.Properties.Resources.Simplified_Chinese, "Simplified Chinese", "简体中文")
                },
                {
                    (int)LanguageID.Traditional_Chinese,
                    new LanguageInfo(CytaNo.Properties.Resources.Traditional_Chinese, "Traditional Chinese", "繁體中文")
                },
                {
                    (int)LanguageID.Bulgarian,
                    new LanguageInfo(CytaNo.Properties.Resources.Bulgarian, "Bulgarian", "български")
                },
                {
                    (int)LanguageID.Catalan,
                    new LanguageInfo(CytaNo.Properties.Resources.Catalan, "Catalan", "Català")
                },
                {
                    (int)LanguageID.Czech,
                    new LanguageInfo(CytaNo.Properties.Resources.Czech, "Czech", "Čeština")
                },
                {
                    (int)LanguageID.Danish_Denmark,
                    new LanguageInfo(CytaNo.Properties.Resources.Danish, "Danish", "Dansk")
                },
                {
                    (int)LanguageID.Estonian,
                    new LanguageInfo(CytaNo.Properties.Resources.Estonian, "Estonian", "Eesti")
                },
                {
                    (int)LanguageID.Finnish_Finland,
                    new LanguageInfo(CytaNo.Properties.Resources.Finnish, "Finnish", "Suomi")
                },
                {
                    (int)LanguageID.Greek_Greece,
                    new LanguageInfo(CytaNo.Properties.Resources.Greek, "Greek", "Ελληνικά")
                },
                {
                    (int)LanguageID.Hungarian_Hungary,
                    new LanguageInfo(CytaNo.Properties.Resources.Hungarian, "Hungarian", "Magyar")
                },
                {
                    (int)LanguageID.Hindi,
                    new LanguageInfo(CytaNo.Properties.Resources.Hindi, "Hindi", "हिन्दी")
                },
                {
                    (int)LanguageID.Irish_Ireland,
                    new LanguageInfo(CytaNo.Properties.Resources.Irish, "Irish", "Gaeilge")
                },
                {
                    (int)LanguageID.Japanese,
                    new LanguageInfo(CytaNo.Properties.Resources.Japanese, "Japanese", "日本語")
                },
                {
                    (int)LanguageID.Kazakh_Kazakhstan,
                    new LanguageInfo(CytaNo.Properties.Resources.Kazakh, "Kazakh", "Қазақ тілі")
                },
                {
                    (int)LanguageID.Korean,
                    new LanguageInfo(CytaNo.Properties.Resources.Korean, "Korean", "한국어")
                },
                {
                    (int)LanguageID.Latvian_Latvia,
                    new LanguageInfo(CytaNo.Properties.Resources.Latvian, "Latvian", "Latviešu")
                },
                {
                    (int)LanguageID.Lithuanian_Lithuania,
                    new LanguageInfo(CytaNo.Properties.Resources.Lithuanian, "Lithuanian", "Lietuvių")
                },
                {
                    (int)LanguageID.Malay_Malaysia,
                    new LanguageInfo(CytaNo.Properties.Resources.Malay, "Malay", "Bahasa Melayu")
                },
                {
                    (int)LanguageID.Polish_Poland,
                    new LanguageInfo(CytaNo.Properties.Resources.Polish, "Polish", "Polski")
                },
                {
                    (int)LanguageID.Portuguese_Brazil,
                    new LanguageInfo(CytaNo.Properties.Resources.Portuguese__Brazil_, "Portuguese (Brazil)", "Português (Brasil)")
                },
                {
                    (int)LanguageID.Portuguese_Portugal,
                    new LanguageInfo(CytaNo.Properties.Resources.Portuguese__Portugal_, "Portuguese (Portugal)", "Português (Portugal)")
                },
                {
                    (int)LanguageID.Russian,
                    new LanguageInfo(CytaNo.Properties.Resources.Russian, "Russian", "Русский")
                },
                {
                    2074,
                    new LanguageInfo(CytaNo.Properties.Resources.Serbian__Latin_, "Serbian (Latin)", "Srpski (latinica)")
                },
                {
                    (int)LanguageID.Slovak,
                    new LanguageInfo(CytaNo.Properties.Resources.Slovak, "Slovak", "Slovenčina")
                },
                {
                    (int)LanguageID.Slovenian,
                    new LanguageInfo(CytaNo.Properties.Resources.Slovenian, "Slovenian", "Slovenščina")
                },
                {
                    (int)LanguageID.Swedish_Sweden,
                    new LanguageInfo(CytaNo.Properties.Resources.Swedish, "Swedish", "Svenska")
                },
                {
                    (int)LanguageID.Thai,
                    new LanguageInfo(CytaNo.Properties.Resources.Thai, "Thai", "ไทย")
                },
                {
                    (int)LanguageID.Turkish,
                    new LanguageInfo(CytaNo.Properties.Resources.Turkish, "Turkish", "Türkçe")
                },
                {
                    (int)LanguageID.Ukrainian,
                    new LanguageInfo(CytaNo.Properties.Resources.Ukrainian, "Ukrainian", "Українська")
                },
                {
                    (int)LanguageID.Vietnamese,
                    new LanguageInfo(CytaNo.Properties.Resources.Vietnamese, "Vietnamese", "Tiếng Việt")
                },
                {
                    (int)LanguageID.Indonesian_Indonesia,
                    new LanguageInfo(CytaNo.Properties.Resources.Indonesian, "Indonesian", "Bahasa Indonesia")
                },
                {
                    (int)LanguageID.Romanian_Romania,
                    new LanguageInfo(CytaNo.Properties.Resources.Romanian, "Romanian", "Română")
                },
                {
                    (int)LanguageID.Croatian,
                    new LanguageInfo(CytaNo.Properties.Resources.Croatian, "Croatian", "Hrvatski")
                },
                {
                    (int)LanguageID.Norwegian_Bokmol,
                    new LanguageInfo(CytaNo.Properties.Resources.Norwegian, "Norwegian", "Norsk")
                }
            };

            return tLangDic;
        }

        /// <summary>
        /// Each property name doubles as its XML key, so renaming a property requires the same key
        /// in every resource. A missing key yields an empty string.
        /// </summary>
        public virtual void InitializeCommonString()
        {
            try
            {
                var tPropertyNames = new string[] { "JalbetorAITitle", "Hours", "Minutes", "Seconds", "BtnOK", "BtnCancel", "BtnYes", "BtnNo", "BtnHelp" };

                foreach (var item in tPropertyNames)
                {
                    // Reflection uses typeof(LangHelperBase), not the runtime type. A name with no
                    // matching public property makes GetProperty return null, and the exception
                    // stops the remaining assignments.
                    typeof(LangHelperBase).GetProperty(item).SetValue(this, GetXMLText(item), null);
                }
            }
            catch
            {
            }
        }
    }
}
