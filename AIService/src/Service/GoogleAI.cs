/*
 * Adapts the shared BaseAI pipeline to the Gemini generateContent and batchEmbedContents
 * endpoints. The chat model is fixed into the URL at construction and the embedding model into the
 * embedding URL by EmbeddingInit; streaming swaps the method name in the URL. ConvertPostData
 * rebuilds OpenAI-style chat and embedding bodies into contents with generationConfig, or into a
 * requests array. ConvertResult maps candidates, streamed text fragments and embeddings back into
 * choices or data lists. Error text is classified by substring or regex, and each converter leaves
 * its string unchanged when anything inside throws.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AIService.Chat;
using AIService.Embedding;
using AIService.Models;
using static AIService.Service.GoogleAI;

namespace AIService.Service
{
    public class GoogleAI : BaseAI
    {
        public GoogleAI(APIAuthentication apiKeys, string aModel) : base(apiKeys)
        {
            ServerType = AIServerType.GoogleAI;
            APIVersion = "v1beta";
            // The model name is part of the base URL, so one instance targets a single chat model.
            APIUrlFormat = "https://generativelanguage.googleapis.com/{0}/models/" + aModel + ":{1}";
        }
        public override void EmbeddingInit(string aModelEmbedding)
        {
            // Uses the same API version as chat but its own embedding model name.
            Embeddings.EmbeddingUrlFormat = "https://generativelanguage.googleapis.com/" + APIVersion + "/models/" + aModelEmbedding + ":{0}";
        }
        /// <summary>
        /// Only streaming calls change the URL, by replacing generateContent with
        /// streamGenerateContent.
        /// </summary>
        public override void ConvertUrl(ref string aUrl, bool aStreaming)
        {
            if (aStreaming)
            {
                aUrl = aUrl.Replace("generateContent", "streamGenerateContent");
            }
        }
        /// <summary>
        /// A streamed line counts as successful whenever it contains the substring text anywhere,
        /// such as the "text" key of a part.
        /// </summary>
        public override bool CheckStreamResponseSuccess(string aLine)
        {
            return aLine.Contains("text");
        }
        /// <summary>
        /// Always answers Google_Gemini10, regardless of the requested token count.
        /// </summary>
        public override Model GetServiceChatModel(int aRequestToken)
        {
            return Model.Google_Gemini10;
        }

        public override Model GetServiceEmbeddingModel()
        {
            return Model.Google_TextEmbedding;
        }
        /// <summary>
        /// Authenticates through the x-goog-api-key header instead of a Bearer token; the streaming
        /// flag has no effect here.
        /// </summary>
        public override void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
        {
            aClient.DefaultRequestHeaders.Add("x-goog-api-key", Auth.APIKey);
        }
        public override async Task<float[]> GetEmbedding(string aPrompt)
        {
            return await Embeddings.GetEmbeddingsAsync(Model.Google_TextEmbedding, new string[] { aPrompt });
        }

        /// <summary>
        /// Checks run in order and the first match wins; the model check is a regex, so any model
        /// path between models/ and the phrase matches, e.g. "models/x-1 is not found".
        /// </summary>
        public override StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            if (aErrorCode.Contains("API key not valid"))
            {
                return StatusType.InvalidAPIKey;
            }
            else if (new Regex("models/.+ is not found").IsMatch(aErrorCode))
            {
                return StatusType.ModelNotFound;
            }
            else if (aErrorCode.Contains("Request payload size exceeds the limit"))
            {
                return StatusType.TokenTooLong;
            }
            else if (aErrorCode.Contains("Resource has been exhausted"))
            {
                return StatusType.QuotaExceeded;
            }
            return StatusType.Unknown;
        }
        /// <summary>
        /// The chat body is rebuilt from scratch with only contents and generationConfig, so every
        /// other top-level field, such as model and stream, is dropped. For embeddings, each input
        /// string becomes one request.
        /// </summary>
        public override void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonContent);

                if (aPostData is ChatRequest request)
                {
                    //https://ai.google.dev/api/rest/v1beta/models/generateContent
                    JObject newJsonObject = new JObject();
                    JArray jsonMessages = jsonObject["messages"] as JArray;

                    //Convert to JSON messages
                    JArray jsonContents = new JArray();
                    var lastRole = string.Empty;
                    foreach (JToken message in jsonMessages)
                    {
                        var newRole = message["role"].ToString(); //user or assistant
                        // system is sent as user and assistant as model. Because this mapping
                        // happens before the role comparison, a system message followed by a user
                        // message merges into one user entry.
                        newRole = newRole.Replace("system", "user").Replace("assistant", "model");
                        var content = message["content"].ToString();
                        if (newRole == lastRole) //Remove consecutive roles
                        {
                            // Appends to the text of the last part of the previous entry, joined
                            // with CRLF, e.g. system "s" then user "u" yields one user entry whose
                            // text is "s\r\nu".
                            JObject lastPart = (JObject)((JArray)jsonContents.Last["parts"]).Last;
                            lastPart["text"] = lastPart["text"].ToString() + "\r\n" + content;
                        }
                        else //System and user may be consecutive role so we combine them
                        {
                            JArray partsJson = new JArray(new JObject(new JProperty("text", content)));
                            JObject newMessageJson = new JObject(new JProperty("role", newRole), new JProperty("parts", partsJson));
                            jsonContents.Add(newMessageJson);
                        }
                        lastRole = newRole;
                    }
                    newJsonObject["contents"] = jsonContents;

                    //Convert chat end
                    ReplaceJsonKey(jsonObject, "max_tokens", "maxOutputTokens");
                    ReplaceJsonKey(jsonObject, "top_p", "topP");

                    //Convert chat arrays in parameters
                    NestJsonKey(jsonObject, "generationConfig", new string[] { "maxOutputTokens", "temperature", "topP" });
                    // The renames above run first so that nesting picks up maxOutputTokens and
                    // topP; the nested object is then copied across because the original
                    // jsonObject is discarded on the next line.
                    newJsonObject["generationConfig"] = jsonObject["generationConfig"];
                    jsonObject = newJsonObject;
                }
                else if (aPostData is EmbeddingRequest)
                {
                    //https://ai.google.dev/api/rest/v1beta/models/batchEmbedContents
                    JArray jsonMessages = new JArray();
                    // Each input string becomes a request carrying the same model prefixed with
                    // models/, e.g. inputs ["a","b"] with model m give two requests, each naming
                    // models/m.
                    foreach (JToken input in jsonObject["input"])
                    {
                        JObject jsonMessage = new JObject() { ["model"] = "models/" + jsonObject["model"].ToString(), ["content"] = new JObject() { ["parts"] = new JArray() { new JObject() { ["text"] = input.ToString() } } } };
                        jsonMessages.Add(jsonMessage);
                    }
                    // The original fields are cleared so the body sent holds only requests.
                    jsonObject.RemoveAll();
                    jsonObject["requests"] = jsonMessages;
                }

                aJsonContent = jsonObject.ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Streaming chat lines are treated as bare fragments, and only their text value is kept.
        /// Non-streaming chat and embedding replies are parsed as whole objects and rebuilt.
        /// </summary>
        public override void ConvertResult(ref string aJsonContent, object aPostData)
        {
            try
            {
                var request = aPostData as ChatRequest;
                if (request != null && request.Stream)
                {
                    // Works only when the line is a key-value fragment without braces, e.g.
                    // "text": "Hi" parses as {"text":"Hi"} and becomes choices[0].delta.content
                    // "Hi".
                    aJsonContent = "{" + aJsonContent + "}";
                    var jsonMessage = JObject.Parse(aJsonContent)["text"].ToString();
                    JObject jsonObject = new JObject() { ["choices"] = new JArray() { new JObject() { ["index"] = 0, ["delta"] = new JObject() { ["content"] = jsonMessage } } } };
                    aJsonContent = jsonObject.ToString();
                }
                else
                {
                    JObject jsonObject = JObject.Parse(aJsonContent);
                    if (aPostData is ChatRequest)
                    {
                        //Reformat chat json
                        JArray jsonMessages = new JArray();
                        // Each candidate becomes an OpenAI-style choice that keeps its index.
                        // content is the first part's text, and the null-conditional access leaves
                        // it null when that path is absent. finishReason is lowercased, e.g. STOP
                        // becomes stop.
                        foreach (JToken message in jsonObject["candidates"])
                        {
                            //https://ai.google.dev/api/rest/v1beta/Content
                            JObject jsonMessage = new JObject()
                            {
                                ["index"] = message["index"],
                                ["message"] = new JObject()
                                {
                                    ["role"] = ChatMessageRole.Assistant.ToString().ToLower(),
                                    ["content"] = message["content"]?["parts"]?[0]?["text"]
                                },
                                ["logprobs"] = null,
                                ["finish_reason"] = message["finishReason"]?.ToString().ToLower()
                            }; //Gemini only have text. It did not have function call yet. A blocked candidate has no content.
                            jsonMessages.Add(jsonMessage);
                        }

                        jsonObject.RemoveAll();
                        jsonObject["choices"] = jsonMessages;
                    }
                    else if (aPostData is EmbeddingRequest)
                    {
                        // Indexes are assigned by position in the embeddings array, starting at 0,
                        // so data[i] lines up with the i-th request.
                        int index = 0;
                        JArray jsonMessages = new JArray();
                        foreach (JToken message in jsonObject["embeddings"])
                        {
                            //https://ai.google.dev/api/rest/v1beta/models/batchEmbedContents#response-body
                            JArray jsonEmbedding = message["values"] as JArray;
                            JObject jsonMessage = new JObject() { ["object"] = "embedding", ["index"] = index++, ["embedding"] = jsonEmbedding };
                            jsonMessages.Add(jsonMessage);
                        }

                        jsonObject.RemoveAll();
                        jsonObject["object"] = "list";
                        jsonObject["data"] = jsonMessages;
                    }

                    aJsonContent = jsonObject.ToString();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only chat errors are reshaped. If the body is an array, its first element is used, e.g.
        /// [{"error":{...}}] becomes {"error":{...}}. The inner rename has its own try, so a body
        /// without an error object is still unwrapped.
        /// </summary>
        public override void ConvertErrorResponse(ref string aJsonContent, object aPostData)
        {
            try
            {
                if (aPostData is ChatRequest)
                {
                    JToken jsonError = JToken.Parse(aJsonContent);
                    JObject jsonObjectToken = (JObject)(jsonError is JArray ? jsonError[0] : jsonError);
                    try
                    {
                        ReplaceJsonKey((JObject)jsonObjectToken["error"], "message", "code");
                    }
                    catch
                    {
                    }
                    aJsonContent = jsonObjectToken.ToString();
                }
            }
            catch
            {
            }
        }
    }
}
