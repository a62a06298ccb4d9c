/*
 * Keeps the application's AI provider settings in one shared view model: the providers offered to
 * the user, each provider's keys and model choice, and a JSON object that callers read through
 * AIConfigurationJSON. The private constructor builds the provider and model lists, appends alias
 * and tag suffixes to their display strings, and then calls InitializeConfig to restore registry
 * values and the stored JSON. SaveConfig writes the same registry names back and rebuilds the JSON
 * through CreateAIConfigurationJSONObject, and AllowRunAI is true only while that JSON exists.
 * Because display strings carry suffixes, code that needs a bare provider name goes through
 * GetActualServiceName or matches on the first word. CheckOllama prepares a local Ollama install
 * and its models when the local provider is selected.
 */
using AIService;
using AIService.Models;
using AIService.Service;
using GalaSoft.MvvmLight;
using CytaNo.Function;
using CytaNo.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using MessageBox = System.Windows.MessageBox;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CytaNo.ViewModels
{
    /// <summary>
    /// The constructor is private, so AIConfigurationDataContext is the only way to reach an
    /// instance, and every caller shares the same provider lists, key values and JSON.
    /// </summary>
    public class AIConfigurationViewModel : FeatureViewModel, IRegistryBase
    {
        /// <summary>
        /// Lazy runs the constructor on the first read of AIConfigurationDataContext. Its default
        /// thread-safety mode runs the constructor only once even when threads race on that first
        /// read.
        /// </summary>
        private static readonly Lazy<AIConfigurationViewModel> _AIConfigurationDataContext = new Lazy<AIConfigurationViewModel>(() => new AIConfigurationViewModel());
        public static AIConfigurationViewModel AIConfigurationDataContext { get { return _AIConfigurationDataContext.Value; } }

        /// <summary>
        /// Query Provider
        /// </summary>
        public readonly string LearnOpenAIAPIKeyUrl = "https://www.vendor.example/documents/excel/7435-get-openai-api-key.html";
        /// <summary>
        /// The Learn... fields hold pages that explain a provider's API key and the Create...
        /// fields hold pages that issue one. HyperlinkUri and GetAIProviderList choose among them.
        /// </summary>
        public readonly string CreateOpenAIAPIKeyUrl = "https://platform.openai.com/api-keys";
        public readonly string LearnGoogleAIAPIKeyUrl = "https://www.vendor.example/documents/outlook/7482-how-to-create-google-ai-studio-api-key.html";
        public readonly string CreateGoogleAIAPIKeyUrl = "https://aistudio.google.com/app/apikey";
        public readonly string CreateAzureAPIKeyUrl = "https://learn.microsoft.com/en-us/azure/cognitive-services/openai/chatgpt-quickstart?tabs=command-line&amp;pivots=rest-api#retrieve-key-and-endpoint";
        public readonly string LearnDashScopeAIAPIKeyUrl = "https://www.vendor.example";
        public readonly string CreateDashScopeAIAPIKeyUrl = "https://help.aliyun.com/zh/dashscope/developer-reference/activate-dashscope-and-create-an-api-key";
        public readonly string LearnBaiduAIAPIKeyUrl = "https://www.vendor.example";
        public readonly string CreateBaiduAIAPIKeyUrl = "https://console.bce.baidu.com/qianfan/ais/console/applicationConsole/application";
        public readonly string LearnZhipuAIAPIKeyUrl = "https://www.vendor.example";
        public readonly string CreateZhipuAIAPIKeyUrl = "https://open.bigmodel.cn/usercenter/apikeys";
        public readonly string LearnSenseNovaAIAPIKeyUrl = "https://www.vendor.example";
        public readonly string CreateSenseNovaAIAPIKeyUrl = "https://console.sensecore.cn/iam/Security/access-key";
        public readonly string LearnLocalAIAPIKeyUrl = "https://www.vendor.example/";

        /// <summary>
        /// JSON Key
        /// </summary>
        public readonly string AIServiceName = "service_name";
        /// <summary>
        /// These strings are property names inside AIConfigurationJSON.
        /// CreateAIConfigurationJSONObject writes service_name, api_key, secret_key, model_name,
        /// model_embedding, api_base and api_version. For LocalAI, api_key holds the server URL
        /// rather than a key.
        /// </summary>
        public readonly string AIAPIKey = "api_key";
        public readonly string AISecretKey = "secret_key";
        public readonly string AIModelName = "model_name";
        public readonly string AIModelEmbedding = "model_embedding";
        public readonly string AIAPIBase = "api_base";
        public readonly string AIAPIVersion = "api_version";
        public readonly string AITemperature = "api_temperature";

        /// <summary>
        /// More JSON property names, for message role, command and target language. This class
        /// declares them but does not write them itself.
        /// </summary>
        public readonly string AIMessageRole = "message_role";
        public readonly string AIMessageCommand = "message_command";
        public readonly string AITargetLanguage = "target_language";

        /// <summary>
        /// Property names for entries, messages, answers, history and request flags. This class
        /// only declares them.
        /// </summary>
        public readonly string AIEntryID = "entryID";
        public readonly string AIMessage = "message";
        public readonly string AIPrefixMessage = "prefix_message";
        public readonly string AIHistoryMessageList = "history_messageList";
        public readonly string AIAnswer = "answer";
        public readonly string AIEmbeddingPrompt = "embedding_prompt";
        public readonly string AIHistoryMessage = "history_message";
        public readonly string AIAction = "action";
        public readonly string AIStreame = "stream";
        public readonly string AIOpenJsonFormat = "open_json_format";
        public readonly string HistoryMessageCount = "history_message_count";

        /// <summary>
        /// Names for embedding data and a log path. This class only declares them.
        /// </summary>
        public readonly string EmbeddingDBName = "embedding_DB_name";
        public readonly string EmbeddingPrompt = "prompt";
        public readonly string EmbeddingCompletion = "completion";
        public readonly string EmbeddingCombine = "combine";
        public readonly string EmbeddedConversationList = "embedded_conversationList";
        public readonly string LogPath = "log_path";

        /// <summary>
        /// Resource keys for localized hints. CheckOllama passes most of them straight to
        /// CurrentDialog.ShowMessage or ShowAgreeMessage, and HyperlinkText looks up
        /// CreateAzureAPIKey with GetXMLText.
        /// </summary>
        public readonly string HintOpenAIErrorView = "HintOpenAIErrorView";
        public readonly string HintAIConfigurationInitialize = "HintAIConfigurationInitialize";
        public readonly string HintAIConfigurationError = "HintAIConfigurationError";
        public readonly string HintRegistrationRequiredForCustomAI = "HintRegistrationRequiredForCustomAI";
        public readonly string HintOllamaExpired = "HintOllamaExpired";
        public readonly string HintOllamaDownloadView = "HintOllamaDownloadView";
        public readonly string HintOllamaDownloadSuccess = "HintOllamaDownloadSuccess";
        public readonly string HintDownloadOllama = "HintDownloadOllama";
        public readonly string HintAINowOllamaDownloadView = "HintAINowOllamaDownloadView";
        public readonly string HintAINowDownloadOllama = "HintAINowDownloadOllama";
        public readonly string HintAINowOllamaNotFound = "HintAINowOllamaNotFound";
        public readonly string HintAINowEmbeddingModelNotFound = "HintAINowEmbeddingModelNotFound";
        public readonly string HintInstallOllama = "HintInstallOllama";
        public readonly string HintDownloadChatModel = "HintDownloadChatModel";
        public readonly string HintDownloadChatModelWait = "HintDownloadChatModelWait";
        public readonly string HintDownloadEmbeddingModel = "HintDownloadEmbeddingModel";
        public readonly string HintDownloadEmbeddingModelWait = "HintDownloadEmbeddingModelWait";
        public readonly string LocalAIIntelDescription = "LocalAIIntelDescription";
        public readonly string CreateAzureAPIKey = "CreateAzureAPIKey";

        public readonly string Login = "Login";

        /// <summary>
        /// Within this class, only CreateAIConfigurationJSONObject and InitializeConfig assign it.
        /// Null means no complete configuration is available.
        /// </summary>
        public JObject AIConfigurationJSON = null;
        /// <summary>
        /// Derived from the JSON rather than stored. Clearing the JSON at the start of
        /// CreateAIConfigurationJSONObject therefore disables AI at once, until a valid object is
        /// built again.
        /// </summary>
        public bool AllowRunAI { get { return AIConfigurationJSON != null; } }

        /// <summary>
        /// Loaded by InitializeConfig. SaveConfig sets it to true and persists it whenever a valid
        /// configuration results, and nothing in this class sets it back to false.
        /// </summary>
        public bool HideJalbetorAIGuide = false;
        public System.Collections.Generic.List<AIServerType> ChineseAIServerList;

        /// <summary>
        /// Set once by the constructor from the distinct model IDs of all provider lists.
        /// </summary>
        public double ModelWidth { get; set; }
        /// <summary>
        /// JSON of a map from bare provider name to that provider's model list. The constructor
        /// builds it before OwnedBy suffixes are appended. CustomAI and AzureAI are not among its
        /// keys.
        /// </summary>
        public string ModelListString;

        /// <summary>
        /// Display strings that each begin with the provider's enum name, optionally followed by an
        /// alias and a tag. For example, "GoogleAI" becomes "GoogleAI (Gemini) --" plus the
        /// localized Free text.
        /// </summary>
        private ExtendedObservableCollection<string> _ServiceProviderList = null;
        public ExtendedObservableCollection<string> ServiceProviderList
        {
            get => _ServiceProviderList;
            set { Set(ref _ServiceProviderList, value); }
        }

        /// <summary>
        /// Position in ServiceProviderList. Every provider-dependent property (the visibilities,
        /// the Is... flags, HyperlinkUri, AIServiceType) derives from it through ServiceName.
        /// </summary>
        private int _ServiceProviderIndex = 0;
        public int ServiceProviderIndex
        {
            get => _ServiceProviderIndex;
            set
            {
                // MvvmLight's Set returns true only when the value actually changes. Assigning the
                // current index raises no notifications and does not fire SetServiceProviderView.
                // For example, InitializeConfig choosing index 0 on a fresh instance fires
                // nothing.
                if (Set(ref _ServiceProviderIndex, value))
                {
                    RaisePropertyChanged("OpenAIVisibility");
                    RaisePropertyChanged("AzureAIVisibility");
                    RaisePropertyChanged("DashScopeAIVisibility");
                    RaisePropertyChanged("BaiduAIVisibility");
                    RaisePropertyChanged("ZhipuAIVisibility");
                    RaisePropertyChanged("SenseNovaAIVisibility");
                    RaisePropertyChanged("CustomAIVisibility");
                    RaisePropertyChanged("GoogleAIVisibility");
                    RaisePropertyChanged("LocalAIVisibility");
                    RaisePropertyChanged("HyperlinkText");
                    RaisePropertyChanged("HyperlinkUri");

                    // The sender passed to handlers is the bare provider name string, not this
                    // view model, so handlers read the name from sender.
                    SetServiceProviderView?.Invoke(ServiceName, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised only from the ServiceProviderIndex setter, after the visibility and hyperlink
        /// notifications.
        /// </summary>
        public event EventHandler SetServiceProviderView;

        /// <summary>
        /// Each label is a localized text keyed by Feature plus a suffix. With Feature set to
        /// "BtnAIConfiguration" in the constructor, this looks up
        /// "BtnAIConfigurationServiceProvider".
        /// </summary>
        public string ServiceProvider { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "ServiceProvider"); } }
        public string APIKey { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "APIKey"); } }
        public string SecretKey { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "SecretKey"); } }
        public string APIModel { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "APIModel"); } }
        public string APIBaseURL { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "APIBaseURL"); } }
        public string APIVersion { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "APIVersion"); } }
        public string APIEmbedding { get { return GlobalHelperBase.CurrentLang.GetXMLText(Feature + "APIEmbedding"); } }

        /// <summary>
        /// Bare name of the selected provider. It throws if ServiceProviderIndex is outside
        /// ServiceProviderList.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return GetActualServiceName(ServiceProviderList[ServiceProviderIndex]);
            }
        }
        /// <summary>
        /// Takes the text before the first space. "OpenAI (ChatGPT) --…" gives "OpenAI", and
        /// "AzureAI", which has no suffix, comes back unchanged. This works because enum names
        /// contain no spaces and both suffix formats begin with a space.
        /// </summary>
        public string GetActualServiceName(string aServiceName)
        {
            return aServiceName.Split(' ')[0];
        }
        /// <summary>
        /// Static so AIProvider can call it. Only OpenAI, GoogleAI and LocalAI get a tag, which is
        /// " --" followed by localized text. Every other name gets an empty string.
        /// </summary>
        public static string GetServiceExtend(string aServiceName)
        {
            string aPrefix = " --";
            switch (aServiceName)
            {
                case nameof(AIServerType.OpenAI):
                    return aPrefix + GlobalHelperBase.CurrentLang.GetXMLText("Recommend");
                case nameof(AIServerType.GoogleAI):
                    return aPrefix + GlobalHelperBase.CurrentLang.GetXMLText("Free");
                case nameof(AIServerType.LocalAI):
                    return aPrefix + GlobalHelperBase.CurrentLang.GetXMLText("LocalFree");
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Only OpenAI and GoogleAI get an alias, in the form " (ChatGPT)" and " (Gemini)". Any
        /// other name gets an empty string.
        /// </summary>
        public static string GetServiceAlias(string aServiceName)
        {
            string aFormat = " ({0})";
            switch (aServiceName)
            {
                case nameof(AIServerType.OpenAI):
                    return string.Format(aFormat, "ChatGPT");
                case nameof(AIServerType.GoogleAI):
                    return string.Format(aFormat, "Gemini");
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Only LocalAI gets a small description: an asterisk followed by the localized
        /// LocalAIIntelDescription text.
        /// </summary>
        public static string GetServiceSmallDescription(string aServiceName)
        {
            if (aServiceName == nameof(AIServerType.LocalAI))
            {
                return "*" + GlobalHelperBase.CurrentLang.GetXMLText("LocalAIIntelDescription");
            }
            return string.Empty;
        }

        /// <summary>
        /// OpenAI API Key
        /// </summary>
        public AIServerType AIServiceType
        {
            // Parses ServiceName case-insensitively. Enum.Parse throws an ArgumentException for a
            // name that is not an AIServerType member.
            get { return (AIServerType)Enum.Parse(typeof(AIServerType), ServiceName, true); }
        }
        /// <summary>
        /// The OpenAI key as typed. CheckAIServer and CreateAIConfigurationJSONObject accept it
        /// only when it is not blank, and the JSON receives a trimmed copy.
        /// </summary>
        private string _OpenAIAPIKeyValue = string.Empty;
        public string OpenAIAPIKeyValue
        {
            get => _OpenAIAPIKeyValue;
            set { Set(ref _OpenAIAPIKeyValue, value); }
        }

        private ExtendedObservableCollection<Model> _OpenAIAPIModelList = null;
        public ExtendedObservableCollection<Model> OpenAIAPIModelList
        {
            get => _OpenAIAPIModelList;
            set { Set(ref _OpenAIAPIModelList, value); }
        }

        /// <summary>
        /// Index into OpenAIAPIModelList, restored from the registry. Unlike the LocalAI index, it
        /// is not checked against the list length on load.
        /// </summary>
        private int _OpenAIAPIModelIndex = 0;
        public int OpenAIAPIModelIndex
        {
            get => _OpenAIAPIModelIndex;
            set { Set(ref _OpenAIAPIModelIndex, value); }
        }

        /// <summary>
        /// Each Is... flag compares its own Visibility, so a flag and the panel visibility bound to
        /// it cannot disagree. Only one provider matches ServiceName at a time.
        /// </summary>
        public bool IsOpenAI { get { return OpenAIVisibility == Visibility.Visible; } }
        public Visibility OpenAIVisibility
        {
            get { return ServiceName == nameof(AIServerType.OpenAI) ? Visibility.Visible : Visibility.Collapsed; }
        }

        private string _AzureAIAPIKeyValue = string.Empty;
        public string AzureAIAPIKeyValue
        {
            get => _AzureAIAPIKeyValue;
            set { Set(ref _AzureAIAPIKeyValue, value); }
        }

        /// <summary>
        /// AzureAI uses typed text for model, base URL, version and embedding instead of a model
        /// list. All five Azure values must be non-blank before the provider counts as configured.
        /// </summary>
        private string _AzureAIAPIModelValue = string.Empty;
        public string AzureAIAPIModelValue
        {
            get => _AzureAIAPIModelValue;
            set { Set(ref _AzureAIAPIModelValue, value); }
        }

        private string _AzureAIAPIBaseURLValue = string.Empty;
        public string AzureAIAPIBaseURLValue
        {
            get => _AzureAIAPIBaseURLValue;
            set { Set(ref _AzureAIAPIBaseURLValue, value); }
        }

        private string _AzureAIAPIVersionValue = string.Empty;
        public string AzureAIAPIVersionValue
        {
            get => _AzureAIAPIVersionValue;
            set { Set(ref _AzureAIAPIVersionValue, value); }
        }

        private string _AzureAIAPIEmbeddingValue = string.Empty;
        public string AzureAIAPIEmbeddingValue
        {
            get => _AzureAIAPIEmbeddingValue;
            set { Set(ref _AzureAIAPIEmbeddingValue, value); }
        }

        public bool IsAzureAI { get { return AzureAIVisibility == Visibility.Visible; } }
        public Visibility AzureAIVisibility
        {
            get { return ServiceName == AIServerType.AzureAI.ToString() ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Qwen API Key
        /// </summary>
        private string _DashScopeAIAPIKeyValue = string.Empty;
        /// <summary>
        /// The DashScopeAI key. Its model comes from DashScopeAIAPIModelList at
        /// DashScopeAIAPIModelIndex.
        /// </summary>
        public string DashScopeAIAPIKeyValue
        {
            get => _DashScopeAIAPIKeyValue;
            set { Set(ref _DashScopeAIAPIKeyValue, value); }
        }

        private ExtendedObservableCollection<Model> _DashScopeAIAPIModelList = null;
        public ExtendedObservableCollection<Model> DashScopeAIAPIModelList
        {
            get => _DashScopeAIAPIModelList;
            set { Set(ref _DashScopeAIAPIModelList, value); }
        }

        private int _DashScopeAIAPIModelIndex = 0;
        public int DashScopeAIAPIModelIndex
        {
            get => _DashScopeAIAPIModelIndex;
            set { Set(ref _DashScopeAIAPIModelIndex, value); }
        }

        public bool IsDashScopeAI { get { return DashScopeAIVisibility == Visibility.Visible; } }
        public Visibility DashScopeAIVisibility
        {
            get { return ServiceName == nameof(AIServerType.DashScopeAI) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// BaiduAI API Key
        /// </summary>
        private string _BaiduAIAPIKeyValue = string.Empty;
        public string BaiduAIAPIKeyValue
        {
            get => _BaiduAIAPIKeyValue;
            set { Set(ref _BaiduAIAPIKeyValue, value); }
        }

        /// <summary>
        /// BaiduAI needs a secret key as well as an API key. Both are written to the JSON, under
        /// api_key and secret_key.
        /// </summary>
        private string _BaiduAISecretKeyValue = string.Empty;
        public string BaiduAISecretKeyValue
        {
            get => _BaiduAISecretKeyValue;
            set { Set(ref _BaiduAISecretKeyValue, value); }
        }

        private ExtendedObservableCollection<Model> _BaiduAIAPIModelList = null;
        public ExtendedObservableCollection<Model> BaiduAIAPIModelList
        {
            get => _BaiduAIAPIModelList;
            set { Set(ref _BaiduAIAPIModelList, value); }
        }

        private int _BaiduAIAPIModelIndex = 0;
        public int BaiduAIAPIModelIndex
        {
            get => _BaiduAIAPIModelIndex;
            set { Set(ref _BaiduAIAPIModelIndex, value); }
        }

        public bool IsBaiduAI { get { return BaiduAIVisibility == Visibility.Visible; } }
        public Visibility BaiduAIVisibility
        {
            get { return ServiceName == AIServerType.BaiduAI.ToString() ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// ZhipuAI API Key
        /// </summary>
        private string _ZhipuAIAPIKeyValue = string.Empty;
        /// <summary>
        /// The ZhipuAI key, which alone is enough for CheckAIServer to accept this provider.
        /// </summary>
        public string ZhipuAIAPIKeyValue
        {
            get => _ZhipuAIAPIKeyValue;
            set { Set(ref _ZhipuAIAPIKeyValue, value); }
        }

        private ExtendedObservableCollection<Model> _ZhipuAIAPIModelList = null;
        public ExtendedObservableCollection<Model> ZhipuAIAPIModelList
        {
            get => _ZhipuAIAPIModelList;
            set { Set(ref _ZhipuAIAPIModelList, value); }
        }

        private int _ZhipuAIAPIModelIndex = 0;
        public int ZhipuAIAPIModelIndex
        {
            get => _ZhipuAIAPIModelIndex;
            set { Set(ref _ZhipuAIAPIModelIndex, value); }
        }

        public bool IsZhipuAI { get { return ZhipuAIVisibility == Visibility.Visible; } }
        public Visibility ZhipuAIVisibility
        {
            get { return ServiceName == AIServerType.ZhipuAI.ToString() ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// SenseNovaAI API Key
        /// </summary>
        private string _SenseNovaAIAPIKeyValue = string.Empty;
        public string SenseNovaAIAPIKeyValue
        {
            get => _SenseNovaAIAPIKeyValue;
            set { Set(ref _SenseNovaAIAPIKeyValue, value); }
        }

        private string _SenseNovaAISecretKeyValue = string.Empty;
        /// <summary>
        /// SenseNovaAI, like BaiduAI, needs both an API key and a secret key.
        /// </summary>
        public string SenseNovaAISecretKeyValue
        {
            get => _SenseNovaAISecretKeyValue;
            set { Set(ref _SenseNovaAISecretKeyValue, value); }
        }

        private ExtendedObservableCollection<Model> _SenseNovaAIAPIModelList = null;
        public ExtendedObservableCollection<Model> SenseNovaAIAPIModelList
        {
            get => _SenseNovaAIAPIModelList;
            set { Set(ref _SenseNovaAIAPIModelList, value); }
        }

        private int _SenseNovaAIAPIModelIndex = 0;
        public int SenseNovaAIAPIModelIndex
        {
            get => _SenseNovaAIAPIModelIndex;
            set { Set(ref _SenseNovaAIAPIModelIndex, value); }
        }

        public bool IsSenseNovaAI { get { return SenseNovaAIVisibility == Visibility.Visible; } }
        public Visibility SenseNovaAIVisibility
        {
            get { return ServiceName == AIServerType.SenseNovaAI.ToString() ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// CustomAI API Key
        /// </summary>
        private int _CustomAIAPIModelIndex = 0;
        /// <summary>
        /// CustomAI has no key fields. Only the model choice is stored, and CheckAIServer treats it
        /// as configured in every case.
        /// </summary>
        public int CustomAIAPIModelIndex
        {
            get => _CustomAIAPIModelIndex;
            set { Set(ref _CustomAIAPIModelIndex, value); }
        }
        private ExtendedObservableCollection<Model> _CustomAIAPIModelList = null;
        public ExtendedObservableCollection<Model> CustomAIAPIModelList
        {
            get => _CustomAIAPIModelList;
            set { Set(ref _CustomAIAPIModelList, value); }
        }

        public bool IsCustomAI { get { return CustomAIVisibility == Visibility.Visible; } }
        public Visibility CustomAIVisibility
        {
            get { return ServiceName == AIServerType.CustomAI.ToString() ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// True whenever CustomAI is not the selected provider. When CustomAI is selected, the
        /// result comes from CheckAppRegistration.
        /// </summary>
        public bool CheckCustomAIRequired { get { return !IsCustomAI || CheckAppRegistration(); } }
        public bool CheckAppRegistration()
        {
            return false;
        }

        /// <summary>
        /// Reads the LicenseName and LicenseCode values under the registry base path, not under
        /// RegConfigPath, and passes them to CustomAI.GetAppRegistration with AppIdentifier.KTO.
        /// </summary>
        public LoginRequest GetAppRegistration()
        {
            string aRegPath = GlobalHelperBase.CurrentRegistry.RegistryBasePath;
            string aRegName = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(aRegPath, "LicenseName", GlobalHelperBase.CurrentRegistry.DefaultString, false);
            string aRegCode = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(aRegPath, "LicenseCode", GlobalHelperBase.CurrentRegistry.DefaultString, false);

            return CustomAI.GetAppRegistration(aRegName, aRegCode, AppIdentifier.KTO);
        }

        /// <summary>
        /// Google API Key
        /// </summary>
        private string _GoogleAIAPIKeyValue = string.Empty;
        /// <summary>
        /// The GoogleAI key, which alone is enough for CheckAIServer to accept this provider.
        /// </summary>
        public string GoogleAIAPIKeyValue
        {
            get => _GoogleAIAPIKeyValue;
            set { Set(ref _GoogleAIAPIKeyValue, value); }
        }

        private ExtendedObservableCollection<Model> _GoogleAIAPIModelList = null;
        public ExtendedObservableCollection<Model> GoogleAIAPIModelList
        {
            get => _GoogleAIAPIModelList;
            set { Set(ref _GoogleAIAPIModelList, value); }
        }

        private int _GoogleAIAPIModelIndex = 0;
        public int GoogleAIAPIModelIndex
        {
            get => _GoogleAIAPIModelIndex;
            set { Set(ref _GoogleAIAPIModelIndex, value); }
        }

        public bool IsGoogleAI { get { return GoogleAIVisibility == Visibility.Visible; } }
        public Visibility GoogleAIVisibility
        {
            get { return ServiceName == nameof(AIServerType.GoogleAI) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// LocalAI API Key
        /// </summary>
        private string _LocalAIAPIUrlValue = string.Empty;
        /// <summary>
        /// InitializeConfig assigns a fixed local address here on every load. The JSON carries this
        /// value under api_key.
        /// </summary>
        public string LocalAIAPIUrlValue
        {
            get => _LocalAIAPIUrlValue;
            set { Set(ref _LocalAIAPIUrlValue, value); }
        }
        private ExtendedObservableCollection<Model> _LocalAIAPIModelList = null;
        /// <summary>
        /// Filled at construction by LocalAI.GetChatModelList, which receives the Chinese-language
        /// flag, rather than from a fixed list.
        /// </summary>
        public ExtendedObservableCollection<Model> LocalAIAPIModelList
        {
            get => _LocalAIAPIModelList;
            set { Set(ref _LocalAIAPIModelList, value); }
        }

        private int _LocalAIAPIModelIndex = 0;
        public int LocalAIAPIModelIndex
        {
            get => _LocalAIAPIModelIndex;
            set { Set(ref _LocalAIAPIModelIndex, value); }
        }

        public bool IsLocalAI { get { return LocalAIVisibility == Visibility.Visible; } }
        public Visibility LocalAIVisibility
        {
            get { return ServiceName == AIServerType.LocalAI.ToString() ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// ModelID of the selected local model. It throws if LocalAIAPIModelIndex is outside the
        /// list, for example when the list is empty.
        /// </summary>
        public string LocalAIModelName
        {
            get { return LocalAIAPIModelList[LocalAIAPIModelIndex].ModelID; }
        }

        /// <summary>
        /// Only AzureAI has link text. Every other provider gets an empty string, even though
        /// HyperlinkUri still supplies a page for several of them.
        /// </summary>
        public string HyperlinkText
        {
            get
            {
                if (IsAzureAI)
                    return GlobalHelperBase.CurrentLang.GetXMLText(CreateAzureAPIKey);
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks the providers in a fixed order and returns the key-creation page of the selected
        /// one. CustomAI and LocalAI fall through to an empty string.
        /// </summary>
        public string HyperlinkUri
        {
            get
            {
                if (IsOpenAI)
                {
                    return CreateOpenAIAPIKeyUrl;
                }
                else if (IsAzureAI)
                {
                    return CreateAzureAPIKeyUrl;
                }
                else if (IsGoogleAI)
                {
                    return CreateGoogleAIAPIKeyUrl;
                }
                else if (IsDashScopeAI)
                {
                    return CreateDashScopeAIAPIKeyUrl;
                }
                else if (IsBaiduAI)
                {
                    return CreateBaiduAIAPIKeyUrl;
                }
                else if (IsZhipuAI)
                {
                    return CreateZhipuAIAPIKeyUrl;
                }
                else if (IsSenseNovaAI)
                {
                    return CreateSenseNovaAIAPIKeyUrl;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Tells whether a provider's required fields are filled, using IsNullOrWhiteSpace so a key
        /// of spaces counts as empty. For example, BaiduAI with a key but a blank secret gives
        /// false. CustomAI and LocalAI give true with no check, and an unknown name gives false.
        /// </summary>
        public bool CheckAIServer(string aServiceName)
        {
            switch (aServiceName)
            {
                case (nameof(AIServerType.OpenAI)):
                    return !string.IsNullOrWhiteSpace(OpenAIAPIKeyValue);
                case (nameof(AIServerType.AzureAI)):
                    return !string.IsNullOrWhiteSpace(AzureAIAPIKeyValue)
                        && !string.IsNullOrWhiteSpace(AzureAIAPIModelValue)
                        && !string.IsNullOrWhiteSpace(AzureAIAPIBaseURLValue)
                        && !string.IsNullOrWhiteSpace(AzureAIAPIVersionValue)
                        && !string.IsNullOrWhiteSpace(AzureAIAPIEmbeddingValue);
                case (nameof(AIServerType.DashScopeAI)):
                    return !string.IsNullOrWhiteSpace(DashScopeAIAPIKeyValue);
                case (nameof(AIServerType.BaiduAI)):
                    return !string.IsNullOrWhiteSpace(BaiduAIAPIKeyValue)
                        && !string.IsNullOrWhiteSpace(BaiduAISecretKeyValue);
                case (nameof(AIServerType.ZhipuAI)):
                    return !string.IsNullOrWhiteSpace(ZhipuAIAPIKeyValue);
                case (nameof(AIServerType.SenseNovaAI)):
                    return !string.IsNullOrWhiteSpace(SenseNovaAIAPIKeyValue)
                        && !string.IsNullOrWhiteSpace(SenseNovaAISecretKeyValue);
                case nameof(AIServerType.CustomAI):
                    return true;
                case (nameof(AIServerType.GoogleAI)):
                    return !string.IsNullOrWhiteSpace(GoogleAIAPIKeyValue);
                case nameof(AIServerType.LocalAI):
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Empty when no configuration exists. Otherwise it returns model_name from the JSON, which
        /// may differ from the current list selection until SaveConfig rebuilds the JSON.
        /// </summary>
        public string ModelName
        {
            get
            {
                if (!AllowRunAI)
                    return string.Empty;
                return AIConfigurationJSON[AIModelName].ToString();
            }
        }

        /// <summary>
        /// True only when the selected provider is OpenAI.
        /// </summary>
        public bool ParallelEmbedding
        {
            get { return AIServiceType == AIServerType.OpenAI; }
        }

        /// <summary>
        /// Builds a new grouped view on each read from the models of every provider that passes
        /// CheckAIServer. Because CustomAI and LocalAI always pass, their lists are included in
        /// every case.
        /// </summary>
        public ICollectionView ModelNameList
        {
            get
            {
                ExtendedObservableCollection<Model> aModelList = new ExtendedObservableCollection<Model>();
                ICollectionView aCollectionView = null;
                for (int i = 0; i < ServiceProviderList.Count; i++)
                {
                    // Compares bare names, because ServiceProviderList entries carry alias and tag
                    // suffixes.
                    string aServiceName = GetActualServiceName(ServiceProviderList[i]);
                    if (!CheckAIServer(aServiceName))
                        continue;

                    switch (aServiceName)
                    {
                        case nameof(AIServerType.OpenAI):
                            aModelList.AddRange(OpenAIAPIModelList);
                            break;
                        case nameof(AIServerType.AzureAI):
                            // AzureAI has no model list, so a single Model is made from the typed
                            // name. Its OwnedBy is the bare "AzureAI", which still equals that
                            // provider's display string because AzureAI gets no alias or tag.
                            aModelList.Add(new Model(AzureAIAPIModelValue) { OwnedBy = aServiceName });
                            break;
                        case nameof(AIServerType.DashScopeAI):
                            aModelList.AddRange(DashScopeAIAPIModelList);
                            break;
                        case nameof(AIServerType.BaiduAI):
                            aModelList.AddRange(BaiduAIAPIModelList);
                            break;
                        case nameof(AIServerType.ZhipuAI):
                            aModelList.AddRange(ZhipuAIAPIModelList);
                            break;
                        case nameof(AIServerType.SenseNovaAI):
                            aModelList.AddRange(SenseNovaAIAPIModelList);
                            break;
                        case nameof(AIServerType.CustomAI):
                            aModelList.AddRange(CustomAIAPIModelList);
                            break;
                        case nameof(AIServerType.GoogleAI):
                            aModelList.AddRange(GoogleAIAPIModelList);
                            break;
                        case nameof(AIServerType.LocalAI):
                            aModelList.AddRange(LocalAIAPIModelList);
                            break;
                        default:
                            break;
                    }
                }

                // Returns null when no provider contributed a model, so callers must handle a null
                // view. Grouping by OwnedBy puts each provider's models under its display string.
                if (aModelList.Count > 0)
                {
                    aCollectionView = CollectionViewSource.GetDefaultView(aModelList);
                    aCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("OwnedBy"));
                }
                return aCollectionView;
            }
        }

        /// <summary>
        /// Order matters here. Feature is set first, then the lists are built, then their strings
        /// are suffixed, and only then does InitializeConfig read the registry and index into the
        /// lists. An exception at any step is caught and ignored, and the steps that already ran
        /// keep their effect.
        /// </summary>
        private AIConfigurationViewModel()
        {
            try
            {
                // Feature must be set before anything else, because the labels and every registry
                // value name are prefixed with it.
                this.Feature = nameof(WindowHelperBase.BtnAIConfiguration);
                ServiceProviderList = new ExtendedObservableCollection<string>
                {
                    AIServerType.OpenAI.ToString(),
                    AIServerType.GoogleAI.ToString(),
                    AIServerType.AzureAI.ToString(),
                };

                // Each insertion goes to position 2, so the four providers end up in reverse order
                // of the calls. A Chinese list reads OpenAI, GoogleAI, DashScopeAI, BaiduAI,
                // ZhipuAI, SenseNovaAI, AzureAI.
                if (ServiceProviderList.Count >= 2 && GlobalHelperBase.CurrentLang.IsChineseLangID)
                {
                    ServiceProviderList.Insert(2, AIServerType.SenseNovaAI.ToString());
                    ServiceProviderList.Insert(2, AIServerType.ZhipuAI.ToString());
                    ServiceProviderList.Insert(2, AIServerType.BaiduAI.ToString());
                    ServiceProviderList.Insert(2, AIServerType.DashScopeAI.ToString());
                }

                // The position of a model in its list is what the registry stores as the
                // provider's model index. Reordering a list changes which model a saved index
                // selects.
                OpenAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.GPT4_O,
                    Model.GPT4_Turbo,
                    Model.ChatGPT_Turbo
                };

                DashScopeAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.Qwen15_110BChat,
                    Model.Qwen2_72BChat,
                    Model.Qwen15_72BChat,
                    Model.Qwen_72BChat,
                    Model.Qwen_Turbo,
                    Model.Qwen_Plus,
                };
                BaiduAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.Ernie4_Preview,
                    Model.Ernie35_Preview,
                    Model.Ernie35_128K,
                };
                ZhipuAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.Glm4_0520,
                    Model.Glm4,
                    Model.Glm3_Turbo,
                };
                SenseNovaAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.SenseChat_5,
                    Model.SenseChat,
                    Model.SenseChat_32K,
                    Model.SenseChat_128K,
                    Model.SenseChat_Turbo,
                };
                CustomAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.ChatGPT_Turbo,
                    Model.GPT4_Turbo,
                    Model.GPT4
                };
                GoogleAIAPIModelList = new ExtendedObservableCollection<Model>
                {
                    Model.Google_Gemini15,
                    Model.Google_Gemini10
                };
                LocalAIAPIModelList = new ExtendedObservableCollection<Model>();
                // The local list starts empty and is filled by LocalAI.GetChatModelList.
                // InitializeConfig is the only place that checks the saved local index against its
                // length.
                LocalAI.GetChatModelList(LocalAIAPIModelList, GlobalHelperBase.CurrentLang.IsChineseLangID);

                Dictionary<string, ExtendedObservableCollection<Model>> aModelCollections = new Dictionary<string, ExtendedObservableCollection<Model>>()
                {
                    { AIServerType.OpenAI.ToString(), OpenAIAPIModelList },
                    { AIServerType.DashScopeAI.ToString(),DashScopeAIAPIModelList },
                    { AIServerType.BaiduAI.ToString(),BaiduAIAPIModelList },
                    { AIServerType.ZhipuAI.ToString(),ZhipuAIAPIModelList },
                    { AIServerType.SenseNovaAI.ToString(),SenseNovaAIAPIModelList },
                    { AIServerType.GoogleAI.ToString(),GoogleAIAPIModelList },
                    { AIServerType.LocalAI.ToString(),LocalAIAPIModelList },
                };
                // Serialized before the suffix loops below, so the display-string suffixes
                // appended later are not part of this string.
                ModelListString = JsonConvert.SerializeObject(aModelCollections);

                // After this loop, the entries no longer equal enum names. GetServiceProviderIndex
                // and ServiceName recover the bare name from the first word.
                for (int i = 0; i < ServiceProviderList.Count; i++)
                {
                    string aServiceName = ServiceProviderList[i];
                    ServiceProviderList[i] += GetServiceAlias(aServiceName) + GetServiceExtend(aServiceName);
                }

                // Unlike the serialized dictionary, this list includes CustomAI, so its models
                // also get OwnedBy suffixes and count toward ModelWidth.
                var allModelLists = new List<ExtendedObservableCollection<Model>>
                {
                    OpenAIAPIModelList,
                    DashScopeAIAPIModelList,
                    BaiduAIAPIModelList,
                    ZhipuAIAPIModelList,
                    SenseNovaAIAPIModelList,
                    CustomAIAPIModelList,
                    GoogleAIAPIModelList,
                    LocalAIAPIModelList
                };

                HashSet<string> aModelIDs = new HashSet<string>();
                for (int i = 0; i < allModelLists.Count; i++)
                {
                    var modelList = allModelLists[i];
                    for (int ii = 0; ii < modelList.Count; ii++)
                    {
                        var aModel = modelList[ii];
                        // Appends the same alias and tag as the provider list, so OwnedBy equals
                        // that provider's display string. SaveConfig(Model) relies on this to find
                        // the owner with IndexOf. For example, "OpenAI" becomes "OpenAI (ChatGPT)
                        // --" plus the localized Recommend text.
                        aModel.OwnedBy += GetServiceAlias(aModel.OwnedBy) + GetServiceExtend(aModel.OwnedBy);
                        // The set keeps each ModelID once. ChatGPT_Turbo and GPT4_Turbo, which
                        // appear in both the OpenAI and CustomAI lists, are measured once.
                        aModelIDs.Add(aModel.ModelID);
                    }
                }
                string[] models = aModelIDs.ToArray();
                // Passes 8d and the distinct model IDs to CalculateMaxLabelWidth to get a label
                // width wide enough for the longest ID.
                ModelWidth = GlobalHelperBase.CurrentWindow.CalculateMaxLabelWidth(8d, models);

                // Runs last because it sets indices into the lists built above and matches the
                // stored service name against the suffixed provider list.
                InitializeConfig();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Registry key for this feature's values: RegistryWindowPath followed by Feature. Set by
        /// SetRegConfigPath.
        /// </summary>
        public string RegConfigPath { get; set; }

        /// <summary>
        /// Leaves RegConfigPath unchanged when no registry helper exists. The reads in
        /// InitializeConfig then throw inside its try.
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelperBase.CurrentRegistry != null)
                RegConfigPath = GlobalHelperBase.CurrentRegistry.RegistryWindowPath + Feature;
        }

        /// <summary>
        /// Restores every provider field from the registry and, when possible, the last saved JSON.
        /// An exception part-way is caught, so fields after the failing read keep their prior
        /// values.
        /// </summary>
        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();

                HideJalbetorAIGuide = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<bool>(RegConfigPath, Feature + nameof(HideJalbetorAIGuide), GlobalHelperBase.CurrentRegistry.DefaultBoolFalse);

                string strServiceName = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "ServiceName", GlobalHelperBase.CurrentRegistry.DefaultString);
                // GetServiceProviderIndex returns -1 when the stored name is not in the list, for
                // example a Chinese-only provider after switching to another language. The
                // selection then falls back to the first entry.
                int index = GetServiceProviderIndex(strServiceName);
                // The -1 is kept in index, so the JSON check further down can skip restoring a
                // configuration whose provider is no longer listed.
                ServiceProviderIndex = index == -1 ? 0 : index;

                // Each value is read back with the same trailing flag that SaveConfig uses to
                // write it. The keys, the secrets and the JSON carry true.
                OpenAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "OpenAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                OpenAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "OpenAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                AzureAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "AzureAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                AzureAIAPIModelValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "AzureAIAPIModelValue", GlobalHelperBase.CurrentRegistry.DefaultString);
                AzureAIAPIBaseURLValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "AzureAIAPIBaseURLValue", GlobalHelperBase.CurrentRegistry.DefaultString);
                AzureAIAPIVersionValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "AzureAIAPIVersionValue", GlobalHelperBase.CurrentRegistry.DefaultString);
                AzureAIAPIEmbeddingValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "AzureAIAPIEmbeddingValue", GlobalHelperBase.CurrentRegistry.DefaultString);

                DashScopeAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "DashScopeAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                DashScopeAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "DashScopeAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                BaiduAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "BaiduAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                BaiduAISecretKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "BaiduAISecretKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                BaiduAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "BaiduAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                ZhipuAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "ZhipuAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                ZhipuAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "ZhipuAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                SenseNovaAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "SenseNovaAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                SenseNovaAISecretKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "SenseNovaAISecretKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                SenseNovaAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "SenseNovaAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                CustomAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "CustomAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                GoogleAIAPIKeyValue = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "GoogleAIAPIKeyValue", GlobalHelperBase.CurrentRegistry.DefaultString, true);
                GoogleAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "GoogleAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);

                LocalAIAPIUrlValue = "http://localhost:11434";
                LocalAIAPIModelIndex = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<int>(RegConfigPath, Feature + "LocalAIAPIModelIndex", GlobalHelperBase.CurrentRegistry.DefaultIndex);
                // Only the local model index is checked against its list's length. An index at or
                // past the end falls back to 0.
                if (LocalAIAPIModelIndex >= LocalAIAPIModelList.Count)
                {
                    LocalAIAPIModelIndex = 0;
                }

                string strAIConfigurationJSON = GlobalHelperBase.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, Feature + "AIConfigurationJSON", GlobalHelperBase.CurrentRegistry.DefaultDictionary, true);
                // Restores the saved JSON only when something other than the default was stored
                // and the stored provider is still listed. Otherwise AIConfigurationJSON stays
                // null and AllowRunAI is false.
                if (strAIConfigurationJSON != GlobalHelperBase.CurrentRegistry.DefaultDictionary && index != -1)
                {
                    AIConfigurationJSON = JObject.Parse(strAIConfigurationJSON);
                    // For LocalAI, the stored object is refreshed: api_key is replaced with the
                    // current local address, and model_name is replaced when it differs from the
                    // selected local model.
                    if (IsLocalAI)
                    {
                        AIConfigurationJSON[AIAPIKey] = LocalAIAPIUrlValue.Trim();
                        if (LocalAIModelName != AIConfigurationJSON[AIModelName].ToString())
                        {
                            AIConfigurationJSON[AIModelName] = LocalAIModelName;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Matches on the first word of each entry. For example, "GoogleAI" finds "GoogleAI
        /// (Gemini) --…" at index 1. When nothing matches, FirstOrDefault yields null and
        /// IndexOf(null) returns -1.
        /// </summary>
        public int GetServiceProviderIndex(string aServiceName)
        {
           string aMatchService = ServiceProviderList
                .FirstOrDefault(p => p.Split(' ')[0] == aServiceName);
            int index = ServiceProviderList.IndexOf(aMatchService);
            return index;
        }

        /// <summary>
        /// Selects a model picked from ModelNameList. The owning provider becomes current and the
        /// model's position in that provider's list becomes its index, then everything is saved. A
        /// model whose OwnedBy is not a display string in the list is ignored.
        /// </summary>
        public void SaveConfig(Model aModel)
        {
            try
            {
                // OwnedBy must be the full display string, suffixes included, which the
                // constructor's OwnedBy loop ensures for list models.
                int index = ServiceProviderList.IndexOf(aModel.OwnedBy);
                if (index == -1) return;

                // Setting the provider first makes ServiceName below name the owner, and also
                // raises the visibility notifications and SetServiceProviderView.
                ServiceProviderIndex = index;
                switch (ServiceName)
                {
                    case nameof(AIServerType.OpenAI):
                        OpenAIAPIModelIndex = OpenAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.DashScopeAI):
                        DashScopeAIAPIModelIndex = DashScopeAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.BaiduAI):
                        BaiduAIAPIModelIndex = BaiduAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.ZhipuAI):
                        ZhipuAIAPIModelIndex = ZhipuAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.SenseNovaAI):
                        SenseNovaAIAPIModelIndex = SenseNovaAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.CustomAI):
                        CustomAIAPIModelIndex = CustomAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.GoogleAI):
                        GoogleAIAPIModelIndex = GoogleAIAPIModelList.IndexOf(aModel);
                        break;
                    case nameof(AIServerType.LocalAI):
                        // AzureAI has no case in this switch, because its model is typed text
                        // rather than a list index.
                        LocalAIAPIModelIndex = LocalAIAPIModelList.IndexOf(aModel);
                        break;
                    default:
                        break;
                }

                // Persists every provider's fields, not just the one changed here, and rebuilds
                // the JSON.
                SaveConfig();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes every provider's fields whether or not that provider is selected, so switching
        /// providers does not lose the keys entered for the others. A failing write is caught, and
        /// the writes after it are skipped.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                // Stores the bare name. On load, GetServiceProviderIndex matches it against the
                // first word of each suffixed entry.
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "ServiceName", ServiceName);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "OpenAIAPIKeyValue", OpenAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "OpenAIAPIModelIndex", OpenAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "AzureAIAPIKeyValue", AzureAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "AzureAIAPIModelValue", AzureAIAPIModelValue);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "AzureAIAPIBaseURLValue", AzureAIAPIBaseURLValue);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "AzureAIAPIVersionValue", AzureAIAPIVersionValue);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "AzureAIAPIEmbeddingValue", AzureAIAPIEmbeddingValue);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "DashScopeAIAPIKeyValue", DashScopeAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "DashScopeAIAPIModelIndex", DashScopeAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "BaiduAIAPIKeyValue", BaiduAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "BaiduAISecretKeyValue", BaiduAISecretKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "BaiduAIAPIModelIndex", BaiduAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "ZhipuAIAPIKeyValue", ZhipuAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "ZhipuAIAPIModelIndex", ZhipuAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "SenseNovaAIAPIKeyValue", SenseNovaAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "SenseNovaAISecretKeyValue", SenseNovaAISecretKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "SenseNovaAIAPIModelIndex", SenseNovaAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "CustomAIAPIModelIndex", CustomAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "GoogleAIAPIKeyValue", GoogleAIAPIKeyValue, true);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "GoogleAIAPIModelIndex", GoogleAIAPIModelIndex);

                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "LocalAIAPIUrlValue", LocalAIAPIUrlValue);
                GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "LocalAIAPIModelIndex", LocalAIAPIModelIndex);

                // Rebuilds the JSON from the values just written, so the saved object always
                // reflects the current selection.
                CreateAIConfigurationJSONObject();
                // The guide flag and the JSON are written only when the current provider is fully
                // configured. When the rebuild yields null, the previously stored JSON string is
                // left as it was.
                if (AllowRunAI)
                {
                    HideJalbetorAIGuide = true;
                    GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + nameof(HideJalbetorAIGuide), GlobalHelperBase.CurrentRegistry.DefaultBoolTrue);
                    GlobalHelperBase.CurrentRegistry.WriteValueToRegistry(RegConfigPath, Feature + "AIConfigurationJSON", AIConfigurationJSON.ToString(), true);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the JSON for the selected provider only. It leaves the object null whenever a
        /// required field is blank, or when a model index outside its list throws inside the try.
        /// </summary>
        public void CreateAIConfigurationJSONObject()
        {
            // Cleared first, so every early return and every caught exception below leaves
            // AllowRunAI false.
            AIConfigurationJSON = null;

            try
            {
                string aServiceName = ServiceName;
                if (aServiceName == AIServerType.OpenAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(OpenAIAPIKeyValue))
                        return;
                    // OpenAI needs only a non-blank key. The model comes from the list at the
                    // stored index, so an index of 3 in a three-item list throws and leaves the
                    // object null.
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = OpenAIAPIKeyValue.Trim(),
                        [AIModelName] = OpenAIAPIModelList[OpenAIAPIModelIndex].ModelID,
                    };
                }
                else if (aServiceName == AIServerType.AzureAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(AzureAIAPIKeyValue)
                        || string.IsNullOrWhiteSpace(AzureAIAPIModelValue)
                        || string.IsNullOrWhiteSpace(AzureAIAPIBaseURLValue)
                        || string.IsNullOrWhiteSpace(AzureAIAPIVersionValue)
                        || string.IsNullOrWhiteSpace(AzureAIAPIEmbeddingValue))
                    {
                        return;
                    }
                    else
                    {
                        // All five AzureAI values go into the object trimmed, including the
                        // embedding name under model_embedding and the base URL under api_base.
                        AIConfigurationJSON = new JObject
                        {
                            [AIServiceName] = aServiceName,
                            [AIAPIKey] = AzureAIAPIKeyValue.Trim(),
                            [AIModelName] = AzureAIAPIModelValue.Trim(),
                            [AIModelEmbedding] = AzureAIAPIEmbeddingValue.Trim(),
                            [AIAPIBase] = AzureAIAPIBaseURLValue.Trim(),
                            [AIAPIVersion] = AzureAIAPIVersionValue.Trim(),
                        };
                    }
                }
                else if (aServiceName == AIServerType.DashScopeAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(DashScopeAIAPIKeyValue))
                        return;
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = DashScopeAIAPIKeyValue.Trim(),
                        [AIModelName] = DashScopeAIAPIModelList[DashScopeAIAPIModelIndex].ModelID,
                    };
                }
                else if (aServiceName == AIServerType.BaiduAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(BaiduAIAPIKeyValue)
                        || string.IsNullOrWhiteSpace(BaiduAISecretKeyValue))
                        return;
                    // BaiduAI writes the secret under secret_key in addition to the API key.
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = BaiduAIAPIKeyValue.Trim(),
                        [AISecretKey] = BaiduAISecretKeyValue.Trim(),
                        [AIModelName] = BaiduAIAPIModelList[BaiduAIAPIModelIndex].ModelID,
                    };
                }
                else if (aServiceName == AIServerType.ZhipuAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(ZhipuAIAPIKeyValue))
                        return;
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = ZhipuAIAPIKeyValue.Trim(),
                        [AIModelName] = ZhipuAIAPIModelList[ZhipuAIAPIModelIndex].ModelID,
                    };
                }
                else if (aServiceName == AIServerType.SenseNovaAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(SenseNovaAIAPIKeyValue)
                        || string.IsNullOrWhiteSpace(SenseNovaAISecretKeyValue))
                        return;
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = SenseNovaAIAPIKeyValue.Trim(),
                        [AISecretKey] = SenseNovaAISecretKeyValue.Trim(),
                        [AIModelName] = SenseNovaAIAPIModelList[SenseNovaAIAPIModelIndex].ModelID,
                    };
                }
                // CustomAI needs no key, so any selection with a valid model index produces an
                // object holding only the service name and model name.
                if (aServiceName == AIServerType.CustomAI.ToString())
                {
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIModelName] = CustomAIAPIModelList[CustomAIAPIModelIndex].ModelID,
                    };
                }
                else if (aServiceName == AIServerType.GoogleAI.ToString())
                {
                    if (string.IsNullOrWhiteSpace(GoogleAIAPIKeyValue))
                        return;
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = GoogleAIAPIKeyValue.Trim(),
                        [AIModelName] = GoogleAIAPIModelList[GoogleAIAPIModelIndex].ModelID,
                    };
                }
                else if (aServiceName == AIServerType.LocalAI.ToString())
                {
                    // LocalAI stores the server address under api_key. Because InitializeConfig
                    // assigns a fixed address, this check passes unless the field has since been
                    // cleared.
                    if (string.IsNullOrWhiteSpace(LocalAIAPIUrlValue))
                        return;
                    AIConfigurationJSON = new JObject
                    {
                        [AIServiceName] = aServiceName,
                        [AIAPIKey] = LocalAIAPIUrlValue.Trim(),
                        [AIModelName] = LocalAIAPIModelList[LocalAIAPIModelIndex].ModelID,
                    };
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns true when the current provider is not LocalAI, or when the local server and the
        /// required models are present or have just been installed. It returns false on refusal, on
        /// a failed download or install, or on an exception. The three flags choose what to check,
        /// whether to offer installation, and whether to report success. An empty model name means
        /// the selected local model.
        /// </summary>
        public async Task<bool> CheckOllama(
            bool aCheckChat,
            bool aCheckEmbedding,
            bool aDownload,
            bool aShowSuccessHint,
            string aChatModelName = "")
        {
            try
            {
                // Expiry is checked before the provider, so even non-local providers get the
                // expired message and a false result.
                if (LocalAI.CheckOllamaExpired())
                {
                    await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentDialog.ShowMessage(HintOllamaExpired));
                    return false;
                }
                // Reads the provider from GlobalHelperBase.CurrentAIConfiguration rather than from
                // this instance.
                if (GlobalHelperBase.CurrentAIConfiguration.AIServiceType != AIServerType.LocalAI)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(aChatModelName))
                {
                    aChatModelName = LocalAIModelName;
                }
                // The result carries IsSuccessful and IsInstalled. A non-empty ChatModel or
                // EmbeddingModel is treated below as a model still to fetch.
                var ollamaResult = LocalAI.CheckOllama(aChatModelName, aCheckChat, aCheckEmbedding);
                if (ollamaResult.IsSuccessful)
                {
                    return true;
                }

                // When downloading is not allowed, a failed check simply returns false, with no
                // dialog.
                if (!aDownload)
                {
                    return false;
                }

                // The isAINow path installs from files under GlobalHelperBase.OllamaPath instead
                // of downloading, and it neither lists nor reports the embedding step in the
                // dialogs.
                bool isAINow = BaseAI.CheckIsAINow(aChatModelName);
                List<string> itemList = new List<string>();
                // Items are numbered in order of appearance. For example, with no install, a
                // missing chat model and a missing embedding model outside the isAINow path, the
                // dialog shows "1. …", "2. …" and "3. …". On the isAINow path only the first two
                // appear.
                string itemFormat = "{0}. {1}";
                int itemIndex = 1;
                if (!ollamaResult.IsInstalled)
                {
                    string hintItem = isAINow ? HintAINowDownloadOllama : HintDownloadOllama;
                    itemList.Add(string.Format(itemFormat, itemIndex++, GlobalHelperBase.CurrentLang.GetXMLText(hintItem)));
                }
                if (!string.IsNullOrEmpty(ollamaResult.ChatModel))
                {
                    itemList.Add(string.Format(
                        itemFormat,
                        itemIndex++,
                        GlobalHelperBase.CurrentLang.FormatText(HintDownloadChatModel, ollamaResult.ChatModel)));
                }
                if (!string.IsNullOrEmpty(ollamaResult.EmbeddingModel) && !isAINow)
                {
                    itemList.Add(string.Format(
                        itemFormat,
                        itemIndex++,
                        GlobalHelperBase.CurrentLang.FormatText(HintDownloadEmbeddingModel, ollamaResult.EmbeddingModel)));
                }

                string hintDownload = GlobalHelperBase.CurrentString.Join(itemList, GlobalHelperBase.CurrentString.NewLineBreak);
                // The user is asked only when there is at least one item. Answering No stops here
                // with false.
                if (itemList.Count > 0)
                {
                    string ollamaDownloadView = isAINow ? HintAINowOllamaDownloadView : HintOllamaDownloadView;
                    if (!await ThreadHelper.RunOnUIThreadAsync(() =>
                        GlobalHelperBase.CurrentDialog.ShowAgreeMessage(
                            ollamaDownloadView,
                            null,
                            string.Empty,
                            false,
                            MessageBoxButton.YesNo,
                            hintDownload)))
                    {
                        return false;
                    }
                }

                if (!ollamaResult.IsInstalled)
                {
                    string downloadFilePath;
                    if (isAINow)
                    {
                        // The isAINow path needs OllamaSetup.exe under OllamaPath. If that file is
                        // absent, a message is shown and the check fails.
                        downloadFilePath = GlobalHelperBase.OllamaPath + "OllamaSetup.exe";
                        if (!System.IO.File.Exists(downloadFilePath))
                        {
                            await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentDialog.ShowMessage(HintAINowOllamaNotFound));
                            return false;
                        }
                    }
                    else
                    {
                        // Otherwise the installer is downloaded to a random .exe name in the temp
                        // folder, and a failed download returns false without a message.
                        downloadFilePath = Path.Combine(
                            Path.GetTempPath(),
                            Path.GetRandomFileName() + ".exe");
                        if (!await UpdaterHelper.DownloadFileAsync(
                            AIService.Service.LocalAI.OllamaDownloadUrl, downloadFilePath))
                        {
                            return false;
                        }

                        await ThreadHelper.RunOnUIThreadAsync(() =>
                            GlobalHelperBase.CurrentDialog.ShowMessage(
                                HintInstallOllama, null, string.Empty, false, "Install"));
                    }
                    GlobalHelperBase.CurrentWindow.OpenApplication(downloadFilePath);
                    // The process list is taken once, right after launch, by the installer's file
                    // name without extension.
                    System.Diagnostics.Process[] lSetupProcesses = System.Diagnostics.Process.GetProcessesByName(Path.GetFileNameWithoutExtension(downloadFilePath));
                    // Polls once a second. Waiting continues while the server is not running and
                    // either an installer process is still alive or Ollama is installed. It stops
                    // as soon as the server runs, or once the installer has exited without
                    // installing.
                    do
                    {
                        await Task.Delay(1000);
                    }
                    while (!LocalAI.CheckOllamaRunning() && (lSetupProcesses.Any(p => !p.HasExited) || LocalAI.CheckOllamaInstalled()));
                    // Leaving the loop because the installer ended is not success. The
                    // installation itself must be present.
                    if (!LocalAI.CheckOllamaInstalled())
                    {
                        return false;
                    }
                    // A further second of delay after installation, before any model is pulled.
                    await Task.Delay(1000);
                }

                if (!string.IsNullOrEmpty(ollamaResult.ChatModel))
                {
                    // The progress text is a fixed English string, not a localized resource.
                    string hintPullModel = string.Format("Downloading generic model {0}, this window will close automatically once the download is complete, please wait...", 
                        ollamaResult.ChatModel);
                    // A failed chat model pull ends the whole check with false, and the embedding
                    // model is not attempted.
                    if (!await AIService.Service.LocalAI.PullOllamaModel(ollamaResult.ChatModel, hintPullModel))
                    {
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(ollamaResult.EmbeddingModel))
                {
                    if (isAINow)
                    {
                        try
                        {
                            // Copies the bundled blobs and manifest for the embedding model into
                            // the .ollama\models folder under the user profile. Any copy failure
                            // is ignored here, because the model check that follows decides the
                            // result.
                            string userProfilePath = GlobalHelperBase.CurrentString.GetSpecialFolderDir(Environment.SpecialFolder.UserProfile);
                            string targetModelsDir = userProfilePath + "\\.ollama\\models";
                            string sourceModelBlobs = GlobalHelperBase.OllamaPath + "\\blobs\\" + ollamaResult.EmbeddingModel;
                            string targetModelBlobs = targetModelsDir + "\\blobs";
                            CopyDirectory(sourceModelBlobs, targetModelBlobs);

                            string sourceModelLibrary = GlobalHelperBase.OllamaPath + "\\library\\" + ollamaResult.EmbeddingModel;
                            string targetModelLibrary = targetModelsDir + "\\manifests\\registry.ollama.ai\\library\\" + ollamaResult.EmbeddingModel;
                            CopyDirectory(sourceModelLibrary, targetModelLibrary);
                        }
                        catch
                        {
                        }

                        // After copying, the embedding model must be visible to Ollama. Otherwise
                        // the model's name is shown in a message and the check returns false.
                        if (!LocalAI.CheckOllamaModel(ollamaResult.EmbeddingModel))
                        {
                            await ThreadHelper.RunOnUIThreadAsync(() =>
                                GlobalHelperBase.CurrentDialog.ShowMessage(
                                    HintAINowEmbeddingModelNotFound,
                                    null,
                                    string.Empty,
                                    false,
                                    ollamaResult.EmbeddingModel));
                            return false;
                        }
                    }
                    else
                    {
                        string hintPullModel = string.Format("Downloading embedding model {0}, this window will close automatically once the download is complete, please wait...",
                            ollamaResult.EmbeddingModel);
                        if (!await AIService.Service.LocalAI.PullOllamaModel(ollamaResult.EmbeddingModel, hintPullModel))
                        {
                            return false;
                        }
                    }
                }

                // The success hint appears only when requested and only outside the isAINow path.
                if (aShowSuccessHint && !isAINow)
                {
                    await ThreadHelper.RunOnUIThreadAsync(() => GlobalHelperBase.CurrentDialog.ShowMessage(HintOllamaDownloadSuccess));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is shown in a plain message box with its full text, and the method
                // then returns false.
                MessageBox.Show(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Creates the destination and copies only the files directly inside the source,
        /// overwriting existing ones. Subfolders are not copied. A missing source, or any other
        /// error, is caught and ignored, leaving whatever was copied so far.
        /// </summary>
        public void CopyDirectory(string aSourceDir, string aDestinationDir)
        {

            try
            {
                // 创建目标文件夹
                Directory.CreateDirectory(aDestinationDir);

                // 复制文件夹下的所有文件
                foreach (string file in Directory.GetFiles(aSourceDir))
                {
                    string destFile = Path.Combine(aDestinationDir, Path.GetFileName(file));
                    File.Copy(file, destFile, true);
                }
            }
            catch
            {
            }
        }

        // Each provider with the page that explains its API key and the page that creates one.
        public AIProvider[] GetAIProviderList()
        {
            // The order here differs from ServiceProviderList, and every provider is listed
            // regardless of language, apart from CustomAI, which is absent. AzureAI's key-creation
            // page fills the explanation slot and its create slot is empty. LocalAI has no create
            // page.
            return new[]
            {
                new AIProvider(AIServerType.OpenAI.ToString(),
                    LearnOpenAIAPIKeyUrl,
                    CreateOpenAIAPIKeyUrl),
                new AIProvider(AIServerType.GoogleAI.ToString(),
                    LearnGoogleAIAPIKeyUrl,
                    CreateGoogleAIAPIKeyUrl),
                new AIProvider(AIServerType.LocalAI.ToString(),
                    LearnLocalAIAPIKeyUrl, ""),
                new AIProvider(AIServerType.AzureAI.ToString(),
                    CreateAzureAPIKeyUrl, ""),
                new AIProvider(AIServerType.DashScopeAI.ToString(),
                    LearnDashScopeAIAPIKeyUrl,
                    CreateDashScopeAIAPIKeyUrl),
                new AIProvider(AIServerType.BaiduAI.ToString(),
                    LearnBaiduAIAPIKeyUrl,
                    CreateBaiduAIAPIKeyUrl),
                new AIProvider(AIServerType.ZhipuAI.ToString(),
                    LearnZhipuAIAPIKeyUrl,
                    CreateZhipuAIAPIKeyUrl),
                new AIProvider(AIServerType.SenseNovaAI.ToString(),
                    LearnSenseNovaAIAPIKeyUrl,
                    CreateSenseNovaAIAPIKeyUrl)
            };
        }

        /// <summary>
        /// A display record for one provider. The constructor fills every field from the name and
        /// two URLs, using the same alias, tag and description helpers as the provider list.
        /// </summary>
        public class AIProvider
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string SmallDescription { get; set; }
            public string Url { get; set; }
            public string Extend { get; set; }
            public string Alias { get; set; }
            public string CreateAPIKeyUrl { get; set; }

            public AIProvider(string aName, string aUrl, string aCreateAPIKeyUrl = "")
            {
                Name = aName;
                // Looks up the localized text keyed by the provider name plus "Description", for
                // example "GoogleAIDescription".
                Description = GlobalHelperBase.CurrentLang.GetXMLText(Name + "Description");
                Url = aUrl;
                // Trim removes the leading space of the tag, so GoogleAI's " --" plus the Free
                // text becomes "--" plus that text. Names without a tag get an empty string.
                Extend = GetServiceExtend(Name).Trim();
                Alias = GetServiceAlias(Name);
                SmallDescription = GetServiceSmallDescription(Name);
                CreateAPIKeyUrl = aCreateAPIKeyUrl;
            }
        }
    }
}
