/*
 * Describes the catalogue of AI text actions. A serializable AIActionBase keeps only its catalogue
 * position Index plus the editable Role, Command and LanguageIndex. Every display property is
 * looked up by that Index in static parallel lists on ActionBaseViewModel. The two image lists are
 * filled here with 28 entries each, in matching order. The five text lists must be assigned in
 * that same order before any display property is read. AIChatAction is a plain role and command
 * pair with no catalogue position.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace CytaNo.ViewModels;

public class ActionBaseViewModel : FeatureViewModel
{
    public readonly string RolePrompt = "[角色提示词]";
    public readonly string CommandPrompt = "[命令提示词]";

    //配置窗口
    public readonly string HintActionResetConfirmation;

    /// <summary>
    /// Position k here must name the same action as position k in Image32NameList and in the text
    /// lists; for example, Index 10 gives TransEnglish32 here and TransEnglish24 there.
    /// </summary>
    public static string[] ImageNameList =
    [
       "SpellingGrammar32",
       "LogicReasoning32",
       "TextSimplify32",
       "SummarizeText32",
       "CallTone32",
       "CorporateTone32",
       "FriendlyTone32",
       "PromotionalTone32",
       "TraditionalChinese32",
       "SimplifiedChinese32",
       "TransEnglish32",
       "TransChinese32",
       "TransJapanese32",
       "TransKorean32",
       "TransFrench32",
       "TransGerman32",
       "TransSpanish32",
       "TransPortuguese32",
       "TransRussian32",
       "TransItalian32",
       "TransArabic32",
       "TransThai32",
       "GenerateFormula32",
       "ExplainFormula32",
       "OptimizeFormula32",
       "DebugFormula32",
       "PromptManager32",
       "UsagesDetails32"
    ];

    public static string[] Image32NameList =
    [
        "SpellingGrammar24",
       "LogicReasoning24",
        "TextSimplify24",
        "SummarizeText24",
        "CallTone24",
        "CorporateTone24",
        "FriendlyTone24",
        "PromotionalTone24",
        "TraditionalChinese24",
        "SimplifiedChinese24",
        "TransEnglish24",
        "TransChinese24",
        "TransJapanese24",
        "TransKorean24",
        "TransFrench24",
        "TransGerman24",
        "TransSpanish24",
        "TransPortuguese24",
        "TransRussian24",
        "TransItalian24",
        "TransArabic24",
        "TransThai24",
        "GenerateFormula24",
        "ExplainFormula24",
        "OptimizeFormula24",
        "DebugFormula24",
        "PromptManager24",
        "UsagesDetails24"
    ];

    /// <summary>
    /// These have no initializer, so they stay null until assigned, and until then the matching
    /// AIActionBase properties throw.
    /// </summary>
    public static List<string> NameList;
    public static List<string> TagList;
    public static List<string> WatermarkList;
    public static List<string> DescriptionList;
    public static List<string> UrlList;

    public class AIActionBase
    {
        public int Index { get; set; }
        public string Role { get; set; }
        public string Command { get; set; }
        public int LanguageIndex { get; set; }

        /// <summary>
        /// The derived values are JsonIgnore'd, so saved data keeps only Index and the displayed
        /// text always follows whatever the lists hold when read.
        /// </summary>
        [JsonIgnore]
        public string Name => ActionBaseViewModel.NameList[Index];

        [JsonIgnore]
        public string Tag => ActionBaseViewModel.TagList[Index];

        [JsonIgnore]
        public string Watermark => ActionBaseViewModel.WatermarkList[Index];

        [JsonIgnore]
        public string Description => ActionBaseViewModel.DescriptionList[Index];

        /// <summary>
        /// With 28 image entries, an Index outside 0 to 27 throws IndexOutOfRangeException here and
        /// in Image32Name.
        /// </summary>
        [JsonIgnore]
        public string ImageName => ActionBaseViewModel.ImageNameList[Index];

        [JsonIgnore]
        public string Image32Name => ActionBaseViewModel.Image32NameList[Index];

        [JsonIgnore]
        public string Url => ActionBaseViewModel.UrlList[Index];
    }

    public class AIChatAction
    {
        public string Role { get; set; }
        public string Command { get; set; }
    }
}
