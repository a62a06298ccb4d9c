/*
 * Declares the contract that every provider client fulfils and the status values that errors are
 * reduced to. AIActionFun holds one implementation and uses only part of it: token counting and
 * limits, embeddings, images, transcription, and mapping between error codes and StatusType.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AIService.Chat;
using AIService.Interface;
using AIService.Models;
using Newtonsoft.Json.Linq;

namespace AIService
{
    /// <summary>
    /// Error codes returned in ErrorCode are turned into these values by GetOpenAIDetailsType, and
    /// back into an identifier by GetOpenAIDetailID.
    /// </summary>
    public enum StatusType
    {
        Unknown,
        Success,
        NetworkError,
        InvalidAPIKey,
        InvalidSecretKey,
        ModelNotFound,
        TokenTooLong,
        InvalidRequest,
        QuotaExceeded,
        InvalidLogin,
        TrialCountExceeded
    };

    public interface IBaseAI
    {
        // Property
        AIServerType ServerType { get; set; }
        string APIUrlFormat { get; set; }
        string APIVersion { get; set; }
        APIAuthentication Auth { get; set; }
        IChatEndpoint Chat { get; }
        IModelsEndpoint Models { get; }

        // Func
        Task<HttpResponseMessage> SendRequest(HttpClient aClient, HttpRequestMessage aRequestMessage, bool aStreaming);
        void EmbeddingInit(string aModelEmbedding);
        /// <summary>
        /// AIActionFun uses two thirds of this value as its prompt budget, and a result of 0 skips
        /// the history and retrieval budget checks.
        /// </summary>
        int CountMaxToken(string aModelName);
        int GetTokenCount(string aInputText, string aModelName = "");
        Models.Model GetServiceChatModel(int aRequestToken);
        Models.Model GetServiceEmbeddingModel();
        /// <summary>
        /// The ref parameters let each provider rewrite the URL, request body, content type and
        /// response text in place.
        /// </summary>
        void ConvertUrl(ref string aUrl, bool aStreaming);
        void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData);
        void ConvertResult(ref string aJsonContent, object aPostData);
        void ConvertErrorResponse(ref string aJsonContent, object aPostData);
        void NestJsonKey(JObject aJsonObject, string aParentKey, params string[] aChildKeys);
        void UnNestJsonKey(JObject aJsonObject, string aParentKey, string aChildKey);
        void ReplaceJsonKey(JObject aJsonObject, string aOldKey, string aNewKey);
        /// <summary>
        /// AIActionFun treats a null or empty result as a failed embedding and stores nothing.
        /// </summary>
        Task<float[]> GetEmbedding(string aPrompt);
        Task<string> GetImageBase64(string aPrompt);
        Task GenerateSpeechFile(string aInput, string aOutPath, string aFileName);
        Task PlaySpeechStream(string aInput);
        Task<string> TranscribeAudioFile(string aFilePath, string aResponseFormat, string aLanguage = null, string aPrompt = null);
        Task<string> TranslationsAudioFile(string aFilePath, string aResponseFormat, string aPrompt = null);
        void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false);
        StatusType GetOpenAIDetailsType(string aErrorCode);
        string GetOpenAIDetailID(StatusType aStatusType);
        bool CheckResponseError(string aValue);
        bool CheckStreamResponseError(string aLine);
        bool CheckStreamResponseSuccess(string aLine);
        void ClearAuthToken();
    }
}
