/*
 * Adapts the shared request pipeline to a chat service that authenticates with OAuth client
 * credentials and returns its reply text under "result". ConvertPostData rewrites outgoing chat
 * JSON: system turns become user turns, consecutive turns of one role are merged, and "model" is
 * dropped. SendRequest then appends an access token obtained through GetTokenAsync, and
 * ConvertResult reshapes the reply into an OpenAI-style "choices" array. The token lives in one
 * static field shared by every instance and guarded by GetAccessTokenLock. GetTokenAsync and
 * ClearAuthToken take that lock, while GetAccessTokenAsync expects its caller to hold it already.
 */
using AIService.Audio;
using AIService.Chat;
using AIService.Embedding;
using AIService.Images;
using AIService.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AIService.Service
{
    public class BaiduAI : BaseAI
    {
        /// <summary>
        /// Single-slot semaphore that serializes every read and write of AuthToken across all
        /// instances. It is not reentrant, so GetAccessTokenAsync must never try to take it again.
        /// </summary>
        public static SemaphoreSlim GetAccessTokenLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Static, so all BaiduAI instances share one token. It also keeps the credentials that
        /// obtained it, which lets GetTokenAsync refetch when a different key pair asks.
        /// </summary>
        private static AccessTokenResponse AuthToken;
        public BaiduAI(APIAuthentication apiKeys, string aModel)
            : base(apiKeys)
        {
            ServerType = AIServerType.BaiduAI;
            APIVersion = "v1";
            // The doubled braces survive interpolation as literal {0} and {1} placeholders, while
            // the model is inserted now; aModel "m" gives
            // ".../ai_custom/{0}/wenxinworkshop/{1}/m".
            APIUrlFormat = $"https://aip.baidubce.com/rpc/2.0/ai_custom/{{0}}/wenxinworkshop/{{1}}/{aModel}";
        }
        public override void EmbeddingInit(string aModelEmbedding)
        {
            // Built by concatenation rather than interpolation, so APIVersion is inserted now and
            // only {0} stays a placeholder; with "v1" and model "m" this gives
            // ".../ai_custom/v1/wenxinworkshop/{0}/m".
            Embeddings.EmbeddingUrlFormat = $"https://aip.baidubce.com/rpc/2.0/ai_custom/" + APIVersion + "/wenxinworkshop/{0}/" + aModelEmbedding;
        }
        public override bool CheckStreamResponseSuccess(string aLine)
        {
            // Plain substring test: a streamed line counts as successful whenever the text
            // "result" appears anywhere in it.
            return aLine.Contains("result");
        }
        public override int CountMaxToken(string aModelName)
        {
            try
            {
                // Only Ernie35_128K gets 128000; every other name, the two preview models
                // included, gets 5000.
                if (aModelName == Model.Ernie4_Preview) return 5000;
                else if (aModelName == Model.Ernie35_Preview) return 5000;
                else if (aModelName == Model.Ernie35_128K) return 128000;
                else return 5000;
            }
            catch { }
            return 5000;
        }
        public async override Task<float[]> GetEmbedding(string aPrompt)
        {
            // Always requests Model.Baidu_TextEmbedding, whatever model name was given to
            // EmbeddingInit.
            return await Embeddings.GetEmbeddingsAsync(Model.Baidu_TextEmbedding, aPrompt);
        }
        public override StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            try
            {
                // The argument may be a raw JSON error body. Its error_code is used, or
                // error_description when that is missing; non-JSON input throws, is swallowed, and
                // the original string is matched as it stands.
                JObject json = JObject.Parse(aErrorCode);
                aErrorCode = json["error_code"]?.ToString() ?? string.Empty;
                if (string.IsNullOrEmpty(aErrorCode)) aErrorCode = json["error_description"]?.ToString() ?? string.Empty;
            }
            catch { }

            // Codes are compared as strings. For example, {"error_code":336103} becomes "336103"
            // and yields TokenTooLong, while a body holding only error_description "unknown client
            // id" yields InvalidAPIKey.
            switch (aErrorCode)
            {
                case "unknown client id":
                    return StatusType.InvalidAPIKey;
                case "Client authentication failed":
                    return StatusType.InvalidSecretKey;
                case "3":
                    return StatusType.ModelNotFound;
                case "336103":
                    return StatusType.TokenTooLong;
                case "17":
                    return StatusType.QuotaExceeded;
                case "18":
                    return StatusType.QuotaExceeded;
                case "19":
                    return StatusType.QuotaExceeded;
                default:
                    return StatusType.Unknown;
            }
        }
        public override bool CheckResponseError(string aValue)
        {
            // Whole non-streamed bodies use the same marker test as stream lines.
            return CheckStreamResponseError(aValue);
        }
        public override bool CheckStreamResponseError(string aLine)
        {
            // Matches the quoted key directly followed by a colon, as compact JSON writes it; a
            // space before the colon would not match.
            return aLine.Contains("\"error_code\":");
        }
        public override void ClearAuthToken()
        {
            // Uses the blocking Wait. With the token cleared, the next GetTokenAsync call fetches
            // a fresh one.
            GetAccessTokenLock.Wait();
            AuthToken = null;
            GetAccessTokenLock.Release();
        }
        public override void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData)
        {
            try
            {
                // The final assignment sits inside the try, so on unparsable JSON or a missing
                // "messages" array the body is left exactly as it came in; aContentType is never
                // changed.
                var json = JObject.Parse(aJsonContent);
                if (aPostData is ChatRequest req)
                {
                    // 获取JSON中的messages数组
                    var messages = json["messages"] as JArray;
                    var filteredMessages = new JArray();

                    // 上一个消息的角色
                    string previousRole = string.Empty;
                    // Example: [system "A", user "B", assistant "C", user "D"] becomes [user
                    // "A\r\nB", assistant "C", user "D"], so that no two adjacent messages share a
                    // role.
                    foreach (var message in messages)
                    {
                        // Replace works on substrings, so any role text containing "system" has
                        // that part rewritten.
                        var role = message["role"].ToString();

                        // 将"system"角色替换为"user"
                        role = role.Replace("system", "user");
                        message["role"] = role;

                        // 使用"\r\n"连接上下文
                        var content = message["content"].ToString();
                        // previousRole starts empty, so the first message is always added rather
                        // than merged.
                        if (role == previousRole)
                        {
                            // The merge edits the entry already held in filteredMessages, not the
                            // incoming message.
                            var lastMessage = filteredMessages.Last;
                            lastMessage["content"] = lastMessage["content"] + "\r\n" + content;
                        }
                        else
                        {
                            filteredMessages.Add(message);
                        }

                        // 更新上一个角色
                        previousRole = role;
                    }

                    // 将过滤后的消息数组重新赋值给JSON对象
                    json["messages"] = filteredMessages;


                    // The model already forms part of the URL built in the constructor, so the
                    // body drops it.
                    json.Remove("model");
                }
                else if (aPostData is EmbeddingRequest ebd)
                {
                    json.Remove("model");
                }
                aJsonContent = json.ToString();
            }
            catch { }
        }
        public override void ConvertResult(ref string aJsonContent, object aPostData)
        {
            try
            {
                // For chat, the "result" text moves into choices[0], as Delta when streaming and
                // as Message otherwise, and all other fields stay. A body without "result" throws
                // at the ToString call and is left unchanged.
                var json = JObject.Parse(aJsonContent);
                if (aPostData is ChatRequest req)
                {
                    bool stream = req.Stream;
                    var content = json["result"].ToString();
                    json.Remove("result");
                    var choices = new List<ChatChoice>();

                    if (stream) choices.Add(new ChatChoice { Index = 0, Delta = new ChatMessage(ChatMessageRole.Assistant, content) });
                    else choices.Add(new ChatChoice { Index = 0, Message = new ChatMessage(ChatMessageRole.Assistant, content) });

                    // Serialized with the default JSON serializer, so ChatChoice's own attributes
                    // decide the property names.
                    json["choices"] = JArray.FromObject(choices);
                }
                aJsonContent = json.ToString();
            }
            catch { }
        }
        public async Task<string> GetTokenAsync(APIAuthentication auth)
        {
            await GetAccessTokenLock.WaitAsync();
            try
            {
                // Refetch when there is no token, when it expires within two days, or when the key
                // pair differs. Example: with ExpiresIn of 2592000 seconds (30 days), a refetch
                // happens after about 28 days.
                if (string.IsNullOrEmpty(AuthToken?.AccessToken)
                    || AuthToken.Expires < DateTime.UtcNow.AddDays(2)
                    || AuthToken.Auth.APIKey != auth.APIKey
                    || AuthToken.Auth.SecretKey != auth.SecretKey)
                {
                    // Runs while the lock is held and overwrites the static AuthToken.
                    await GetAccessTokenAsync(auth);
                }
                // If the fetch throws, the exception propagates and the finally block still
                // releases the lock.
                return AuthToken.AccessToken;
            }
            finally
            {
                GetAccessTokenLock.Release();
            }
        }
        private async Task GetAccessTokenAsync(APIAuthentication auth)
        {
            using (HttpClient client = new HttpClient())
            {
                string url = $"https://aip.baidubce.com/oauth/2.0/token";
                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("grant_type", "client_credentials"),
                    new KeyValuePair<string, string>("client_id", auth.APIKey),
                    new KeyValuePair<string, string>("client_secret", auth.SecretKey)
                });

                // Credentials go in a form-encoded body, and a new HttpClient is used for each
                // fetch.
                HttpResponseMessage response = await client.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    AuthToken = JsonConvert.DeserializeObject<AccessTokenResponse>(await response.Content.ReadAsStringAsync());
                    // The credentials are stored so GetTokenAsync can compare them on later calls.
                    AuthToken.Auth = auth;
                }
                else
                {
                    // A failed status throws with the response body as its message, and AuthToken
                    // keeps its previous value.
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }
            }
        }
        public override async Task<HttpResponseMessage> SendRequest(HttpClient aClient, HttpRequestMessage aRequestMessage, bool aStreaming)
        {
            // Uses the Auth given to the constructor. The token is appended with "?", which gives
            // a valid URL only while the request URI has no query string.
            string url = aRequestMessage.RequestUri.ToString();
            // 获取访问令牌
            var accessToken = await GetTokenAsync(Auth);

            // 将令牌作为查询参数添加到URL
            aRequestMessage.RequestUri = new Uri($"{url}?access_token={accessToken}");

            // 发送请求
            return await aClient.SendAsync(aRequestMessage, aStreaming ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
        }
        public class AccessTokenResponse
        {
            /// <summary>
            /// Set when the deserializer constructs the object, so Expires counts from receipt; for
            /// example, ExpiresIn 3600 gives one hour after the response arrived.
            /// </summary>
            private readonly DateTime Obtained = DateTime.UtcNow;
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }
            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }
            public APIAuthentication Auth { get; set; }
            public DateTime Expires { get { return Obtained.AddSeconds(ExpiresIn); } }
        }
    }
}
