/*
 * Base for service adapters: it holds the credentials, URL format and version, and builds every
 * endpoint object by passing itself in. It also supplies the virtual hooks that subclasses
 * override to reshape request and response JSON, to authenticate and send requests, and to
 * classify errors. By default, conversions do nothing, sending is a plain SendAsync, and success
 * means the OpenAI-style "choices" key. It also offers JSON key-moving helpers, a mapping from
 * StatusType to hint identifiers, cl100k_base token counting, and audio playback through a
 * temporary file.
 */
using AIService.Audio;
using AIService.Chat;
using AIService.Embedding;
using AIService.Images;
using AIService.Models;
using Newtonsoft.Json.Linq;
using SharpToken;
using Model = AIService.Models.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace AIService.Service
{
    public class BaseAI : IBaseAI
    {
        public readonly string HintOpenAIUnknown;
        public readonly string HintOpenAINetworkError;
        public readonly string HintOpenAIInvalidAPIKey;
        public readonly string HintOpenAIInvalidSecretKey;
        public readonly string HintOpenAIModelNotFound;
        public readonly string HintOpenAITokenTooLong;
        public readonly string HintOpenAIInvalidRequest;
        public readonly string HintOpenAIQuotaExceeded;
        public readonly string HintOpenAIInvalidLogin;
        public readonly string HintOpenAITrialCountExceeded;

        public AIServerType ServerType { get; set; }
        public string APIUrlFormat { get; set; }
        public string APIVersion { get; set; }
        public APIAuthentication Auth { get; set; }
        public IChatEndpoint Chat { get; }
        public IModelsEndpoint Models { get; }
        public IEmbeddingEndpoint Embeddings { get; }
        public ITextToSpeechEndpoint TextToSpeech { get; }
        public ITranscriptionEndpoint Transcriptions { get; }
        public ITranscriptionEndpoint Translations { get; }
        public IImageGenerationEndpoint ImageGenerations { get; }
        /// <summary>
        /// Every endpoint receives this instance. Subclass constructors set ServerType, APIVersion
        /// and APIUrlFormat only after this body has run.
        /// </summary>
        public BaseAI(APIAuthentication apiKeys)
        {
            Auth = apiKeys;
            Models = new ModelsEndpoint(this);
            Chat = new ChatEndpoint(this);
            Embeddings = new EmbeddingEndpoint(this);
            TextToSpeech = new TextToSpeechEndpoint(this);
            Transcriptions = new TranscriptionEndpoint(this, false);
            Translations = new TranscriptionEndpoint(this, true);
            ImageGenerations = new ImageGenerationEndpoint(this);
            // Process-wide setting that enables TLS 1.0 through 1.2; it is written again each time
            // any adapter is constructed.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        public virtual void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData)
        {
            // 用于转换发送数据
        }
        public virtual void ConvertResult(ref string aJsonContent, object aPostData)
        {
            // 用于转换返回结果
        }
        public virtual void ConvertErrorResponse(ref string aJsonContent, object aPostData)
        {
            // 用于转换错误信息
        }
        /// <summary>
        /// Example: {"a":1,"b":2,"c":3} with parent "p" and children a, b, x gives
        /// {"c":3,"p":{"a":1,"b":2}}. The missing x is skipped; if no child is found, nothing
        /// changes, and an existing "p" is otherwise overwritten.
        /// </summary>
        public void NestJsonKey(JObject aJsonObject, string aParentKey, params string[] aChildKeys)
        {
            try
            {
                if (aChildKeys == null || aChildKeys.Length == 0) return;
                var nestedObject = new JObject();
                foreach (var childKey in aChildKeys)
                {
                    var value = aJsonObject[childKey];
                    if (value != null)
                    {
                        aJsonObject.Remove(childKey);
                        nestedObject[childKey] = value;
                    }
                }
                if (nestedObject.HasValues) aJsonObject[aParentKey] = nestedObject;
            }
            catch { }
        }
        /// <summary>
        /// Example: {"p":{"k":5,"j":6}} with "p","k" gives {"k":5}, because the whole parent is
        /// removed and sibling "j" is lost. A parent that is not an object makes the indexer throw,
        /// and the object is left unchanged.
        /// </summary>
        public void UnNestJsonKey(JObject aJsonObject, string aParentKey, string aChildKey)
        {
            try
            {
                if (aJsonObject.ContainsKey(aParentKey) && aJsonObject[aParentKey][aChildKey] != null)
                {
                    var childValue = aJsonObject[aParentKey][aChildKey];
                    aJsonObject[aChildKey] = childValue;

                    // 删除原始大key
                    aJsonObject.Remove(aParentKey);
                }
            }
            catch { }
        }
        /// <summary>
        /// An existing key named aNewKey is overwritten. Passing the same name for both keys
        /// removes that key, because it is set and then deleted.
        /// </summary>
        public void ReplaceJsonKey(JObject aJsonObject, string aOldKey, string aNewKey)
        {
            try
            {
                if (aJsonObject.ContainsKey(aOldKey))
                {
                    var value = aJsonObject[aOldKey];
                    aJsonObject[aNewKey] = value;
                    aJsonObject.Remove(aOldKey);
                }
            }
            catch { }
        }
        public virtual async Task<HttpResponseMessage> SendRequest(HttpClient aClient, HttpRequestMessage aRequestMessage, bool aStreaming)
        {
            // When streaming, the call returns once the headers arrive, so the caller can read the
            // body as it comes.
            return await aClient.SendAsync(aRequestMessage, aStreaming ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead);
        }
        public virtual void EmbeddingInit(string aModelEmbedding)
        {
            // 用于初始化Embedding模型
        }
        public virtual void ConvertUrl(ref string aUrl, bool aStreaming)
        {
            // 用于转换Url
        }
        public virtual void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
        {
            // 用于配置http请求的认证信息
        }
        public virtual async Task<float[]> GetEmbedding(string aPrompt)
        {
            // Subclasses that support embeddings override this; the default completes with null.
            return null;
        }
        public virtual async Task<string> GetImageBase64(string aPrompt)
        {
            return null;
        }
        public virtual Task GenerateSpeechFile(string aInput, string aOutPath, string aFileName)
        {
            // 用于生成语音文件
            return null;
        }
        public virtual Task PlaySpeechStream(string aInput)
        {
            // 用于播放语音流
            return null;
        }
        public virtual Task<string> TranscribeAudioFile(string aFilePath, string aResponseFormat, string aLanguage = null, string aPrompt = null)
        {
            // 用于转录语音文件
            return null;
        }
        public virtual Task<string> TranslationsAudioFile(string aFilePath, string aResponseFormat, string aPrompt = null)
        {
            // 用于翻译语音文件
            return null;
        }
        /// <summary>
        /// The default classifies every error as Unknown; each adapter supplies its own mapping
        /// from error text.
        /// </summary>
        public virtual StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            // 用于获取错误类型
            return StatusType.Unknown;
        }
        /// <summary>
        /// Returns the name of the matching Hint field as a string; Success gives an empty string,
        /// and any unlisted status falls back to "HintOpenAIUnknown".
        /// </summary>
        public virtual string GetOpenAIDetailID(StatusType aStatusType)
        {
            switch (aStatusType)
            {
                case StatusType.Success:
                    return string.Empty;
                case StatusType.NetworkError:
                    return "HintOpenAINetworkError";
                case StatusType.InvalidAPIKey:
                    return "HintOpenAIInvalidAPIKey";
                case StatusType.InvalidSecretKey:
                    return "HintOpenAIInvalidSecretKey";
                case StatusType.ModelNotFound:
                    return "HintOpenAIModelNotFound";
                case StatusType.TokenTooLong:
                    return "HintOpenAITokenTooLong";
                case StatusType.InvalidRequest:
                    return "HintOpenAIInvalidRequest";
                case StatusType.QuotaExceeded:
                    return "HintOpenAIQuotaExceeded";
                case StatusType.InvalidLogin:
                    return "HintOpenAIInvalidLogin";
                case StatusType.TrialCountExceeded:
                    return "HintOpenAITrialCountExceeded";
                default:
                    return "HintOpenAIUnknown";
            }
        }
        public virtual bool CheckResponseError(string aValue)
        {
            return false;
        }
        public virtual bool CheckStreamResponseError(string aLine)
        {
            return false;
        }
        public virtual bool CheckStreamResponseSuccess(string aLine)
        {
            // Default for OpenAI-style streams: a line succeeds when it contains "choices".
            return aLine.Contains("choices");
        }
        public virtual void ClearAuthToken()
        {
            // 清空认证Token
        }

        /// <summary>
        /// Always counts with the cl100k_base encoding and ignores aModelName. Null or empty input
        /// gives 0, and so does any exception from the encoder.
        /// </summary>
        public virtual int GetTokenCount(string aInputText, string aModelName = "")
        {
            try
            {
                if (string.IsNullOrEmpty(aInputText)) return 0;
                var encoding = GptEncoding.GetEncoding("cl100k_base");
                var tokens = encoding.Encode(aInputText);
                return tokens.Count;
            }
            catch { return 0; }
        }
        public virtual int CountMaxToken(string aModelName)
        {
            return 0;
        }
        public virtual Model GetServiceChatModel(int aRequestToken)
        {
            return null;
        }
        public virtual Model GetServiceEmbeddingModel()
        {
            return null;
        }
        /// <summary>
        /// True only for InvalidAPIKey, InvalidSecretKey and ModelNotFound.
        /// </summary>
        public static bool CheckRunAISetting(StatusType aStatusType)
        {
            if (aStatusType == StatusType.InvalidAPIKey
                || aStatusType == StatusType.InvalidSecretKey
                || aStatusType == StatusType.ModelNotFound)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Compared case-insensitively through ToLower; a null aModelName throws
        /// NullReferenceException, which is not caught here.
        /// </summary>
        public static bool CheckIsAINow(string aModelName)
        {
            if (aModelName.ToLower() == Model.Local_AINow.ModelID.ToLower())
                return true;
            return false;
        }
        public void SetLogPath(string aLogPath)
        {
            // LoggerService.LogPath is static, so this changes the log path for every adapter.
            LoggerService.LogPath = aLogPath;
        }
        public async Task PlayAudioStreamAsync(Stream audioStream)
        {
            // The audio goes to a temporary mp3 file that the system's default player opens.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp3");
            // The file is closed before the player starts, so the launched program can open it.
            using (var file = File.Create(path))
            {
                await audioStream.CopyToAsync(file);
            }
            // UseShellExecute lets the operating system choose the program associated with .mp3.
            // The method returns once that program is launched, not when playback ends.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
