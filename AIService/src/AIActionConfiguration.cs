/*
 * Defines the provider names and the shape of the preset that AIActionFun reads. The snake_case
 * JSON keys map onto AIActionConfiguration, whose ServiceName must equal the name of one
 * AIServerType member.
 */
using AIService.Embedding;
using AIService.Service;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AIService
{
    #region Enum
    /// <summary>
    /// Members are matched by their ToString names, so renaming one stops presets that use the old
    /// name from selecting it.
    /// </summary>
    public enum AIServerType
    {
        OpenAI,
        AzureAI,
        DashScopeAI,
        BaiduAI,
        ZhipuAI,
        SenseNovaAI,
        CustomAI,
        GoogleAI,
        LocalAI
    }
    #endregion
}

namespace AIService.Action
{
    public class AIActionConfiguration
    {
        [JsonProperty("service_name")]
        public string ServiceName { get; set; }
        [JsonProperty("api_key")]
        public string APIKey { get; set; }
        [JsonProperty("secret_key")]
        public string SecretKey { get; set; }
        [JsonProperty("model_name")]
        public string ModelName { get; set; }
        [JsonProperty("model_embedding")]
        public string ModelEmbedding { get; set; }
        [JsonProperty("api_base")]
        public string APIBase { get; set; }
        [JsonProperty("api_version")]
        public string APIVersion { get; set; }
        [JsonProperty("api_temperature")]
        public double? Temperature { get; set; }
        [JsonProperty("message_role")]
        public string MessageRole { get; set; }
        [JsonProperty("message_command")]
        public string MessageCommand { get; set; }
        /// <summary>
        /// Upper bound on inserted history messages; 0, which is also the value when the key is
        /// missing, adds none.
        /// </summary>
        [JsonProperty("history_message_count")]
        public int HistoryMessageCount { get; set; }
        [JsonProperty("embedding_DB_name")]
        public string EmbeddingDBName { get; set; }
        /// <summary>
        /// A format string with {0} for the stored prompt and {1} for its completion, optionally
        /// split into two blocks by a blank line.
        /// </summary>
        [JsonProperty("embedding_prompt")]
        public string EmbeddingPrompt { get; set; }
        /// <summary>
        /// Filled by GetConversation with the pairs it actually used, rather than read from the
        /// preset.
        /// </summary>
        [JsonProperty("embedded_conversationList")]
        public List<SearchResult> EmbeddedConversationList { get; set; }
        [JsonProperty("log_path")]
        public string LogPath { get; set; }
        [JsonProperty("login")]
        public LoginRequest Login { get; set; }
    }
}
