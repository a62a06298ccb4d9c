/*
 * Adapts the shared BaseAI request pipeline to the DashScope service. The constructor sets the
 * server type and URL format. The override hooks rewrite OpenAI-style request JSON into
 * DashScope's nested input and parameters shape before sending, and lift fields out of its output
 * object afterward. Streaming requests add a server-sent-events header, and error bodies are
 * wrapped under an error key. Error text is matched by substring to a StatusType. Each converter
 * rewrites the JSON it is given, and if parsing or rewriting throws, it leaves the passed-in
 * string as it was.
 */
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AIService.Chat;
using AIService.Embedding;
using AIService.Models;
using static AIService.Service.DashScopeAI;

namespace AIService.Service
{
    public class DashScopeAI : BaseAI
    {

        public DashScopeAI(APIAuthentication apiKeys) : base(apiKeys)
        {
            ServerType = AIServerType.DashScopeAI;
            APIVersion = "v1";
            APIUrlFormat = "https://dashscope.aliyuncs.com/api/{0}/{1}";
        }

        /// <summary>
        /// Maps known model IDs to a token limit by equality checks in order, e.g. Qwen_Turbo gives
        /// 6000, Qwen_Plus gives 30000 and Qwen2_72BChat gives 128000; any name that matches none
        /// of them falls back to 6000.
        /// </summary>
        public override int CountMaxToken(string aModelName)
        {
            try
            {
                if (aModelName == Model.Qwen_Turbo)
                {
                    return 6000;
                }
                if (aModelName == Model.Qwen_Plus)
                {
                    return 30000;
                }
                if (aModelName == Model.Qwen_72BChat)
                {
                    return 30000;
                }
                if (aModelName == Model.Qwen15_72BChat)
                {
                    return 30000;
                }
                if (aModelName == Model.Qwen15_110BChat)
                {
                    return 30000;
                }
                if (aModelName == Model.Qwen2_72BChat)
                {
                    return 128000;
                }
            }
            catch
            {
            }
            return 6000;
        }
        /// <summary>
        /// Always answers Qwen_Max, whatever token count is requested.
        /// </summary>
        public override Model GetServiceChatModel(int aRequestToken)
        {
            return Model.Qwen_Max;
        }

        public override Model GetServiceEmbeddingModel()
        {
            return Model.Qwen_TextEmbedding;
        }
        /// <summary>
        /// Sends the stored key as a Bearer token; streaming calls also add the header that
        /// switches the reply to server-sent events. Both go on DefaultRequestHeaders, so they
        /// apply to every later request made with this client.
        /// </summary>
        public override void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
        {
            aClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Auth.APIKey);
            if (aStreaming)
            {
                aClient.DefaultRequestHeaders.Add("X-DashScope-SSE", "enable");
            }
        }
        public override async Task<float[]> GetEmbedding(string aPrompt)
        {
            return await Embeddings.GetEmbeddingsAsync(Model.Qwen_TextEmbedding, new string[] { aPrompt });
        }

        /// <summary>
        /// Classifies provider error text by substring; checks run in order and the first match
        /// wins, so text naming both an invalid key and a missing model reports InvalidAPIKey.
        /// Either of the two length phrases maps to TokenTooLong.
        /// </summary>
        public override StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            if (aErrorCode.Contains("Invalid API-key provided"))
            {
                return StatusType.InvalidAPIKey;
            }
            else if (aErrorCode.Contains("Model not exist"))
            {
                return StatusType.ModelNotFound;
            }
            else if (aErrorCode.Contains("'$.messages' is too long") || aErrorCode.Contains("Range of input length should be"))
            {
                return StatusType.TokenTooLong;
            }
            return StatusType.Unknown;
        }

        public override bool CheckStreamResponseError(string aLine)
        {
            // A streamed line counts as an error only when it carries the InvalidParameter code.
            return aLine.Contains("\"code\":\"InvalidParameter\"");
        }

        /// <summary>
        /// For chat, messages end up under input and the sampling fields end up under parameters.
        /// For embeddings, the input list becomes texts nested under input. Any other request type
        /// is only reparsed and reserialized.
        /// </summary>
        public override void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonContent);
                if (aPostData is ChatRequest request)
                {
                    JArray jsonMessages = jsonObject["messages"] as JArray;

                    //Remove consecutive roles
                    JArray jsonMessagesNew = new JArray();
                    var lastRole = string.Empty;
                    // Merges runs of same-role messages into the first one of the run, joined with
                    // CRLF, e.g. user "a", user "b", assistant "c" becomes user "a\r\nb",
                    // assistant "c"; the first message always starts a new entry because lastRole
                    // begins empty.
                    foreach (JToken message in jsonMessages)
                    {
                        var newRole = message["role"].ToString();
                        var content = message["content"].ToString();
                        if (newRole == lastRole)
                        {
                            var lastMessage = jsonMessagesNew.Last;
                            lastMessage["content"] = lastMessage["content"].ToString() + "\r\n" + content;
                        }
                        else
                        {
                            jsonMessagesNew.Add(message);
                        }
                        lastRole = newRole;
                    }
                    jsonObject["messages"] = jsonMessagesNew;

                    //Convert stream end
                    ReplaceJsonKey(jsonObject, "stream", "incremental_output");

                    //Convert chat arrays in parameters
                    NestJsonKey(jsonObject, "input", new string[] { "messages" });
                    // stream has already been renamed to incremental_output, so it is among the
                    // keys moved into parameters here; swapping these steps would leave it at the
                    // top level.
                    NestJsonKey(jsonObject, "parameters", new string[] { "result_format", "seed", "max_tokens", "top_p", "temperature", "incremental_output" });
                }
                else if (aPostData is EmbeddingRequest)
                {
                    // The top-level input array is renamed to texts first, which frees the input
                    // name for the wrapper object that then holds texts.
                    ReplaceJsonKey(jsonObject, "input", "texts");
                    NestJsonKey(jsonObject, "input", new string[] { "texts" });
                }
                aJsonContent = jsonObject.ToString();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Undoes the nesting on replies: chat choices are lifted out of output, and embeddings are
        /// lifted out and renamed to data, giving the same top-level names the OpenAI-style request
        /// converters start from.
        /// </summary>
        public override void ConvertResult(ref string aJsonContent, object aPostData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonContent);
                if (aPostData is ChatRequest)
                {
                    UnNestJsonKey(jsonObject, "output", "choices");
                }
                else if (aPostData is EmbeddingRequest)
                {
                    UnNestJsonKey(jsonObject, "output", "embeddings");
                    ReplaceJsonKey(jsonObject, "embeddings", "data");
                }
                aJsonContent = jsonObject.ToString();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Moves the message value to code and wraps the whole body under error, e.g.
        /// {"message":"X"} becomes {"error":{"code":"X"}}, so the code field holds the kind of
        /// phrase GetOpenAIDetailsType searches for.
        /// </summary>
        public override void ConvertErrorResponse(ref string aJsonContent, object aPostData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonContent);
                ReplaceJsonKey(jsonObject, "message", "code");
                JObject newJsonObject = new JObject();
                newJsonObject["error"] = jsonObject;
                aJsonContent = newJsonObject.ToString();
            }
            catch
            {
            }
        }
    }
}
