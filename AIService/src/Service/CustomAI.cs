/*
 * Adapter for a service that takes a username, password and app identifier, and then expects a
 * bearer token. SendRequest obtains the token through GetTokenAsync, which logs in under LoginLock
 * when there is no token or it expires within five minutes. On a 401 response it clears the token
 * and sends one rebuilt copy with a fresh login. AuthToken is static and shared by every instance.
 * GetAppRegistration derives the login password from an MD5 hash, and GetOpenAIDetailsType maps
 * error text in several provider formats to StatusType.
 */
using AIService.Audio;
using AIService.Chat;
using AIService.Embedding;
using AIService.Images;
using AIService.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AIService.Service
{
    public class CustomAI : BaseAI
    {
        /// <summary>
        /// Guards AuthToken. It is not reentrant, so LoginAsync runs only while GetTokenAsync
        /// already holds it.
        /// </summary>
        public static SemaphoreSlim LoginLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// One token for all instances; GetTokenAsync reuses it without checking which LoginRequest
        /// produced it.
        /// </summary>
        private static TokenResponse AuthToken;
        private LoginRequest Login;
        private string LoginUrl;
        /// <summary>
        /// Auth stays null because authentication comes from logging in. A base URL "B" gives
        /// APIUrlFormat "B/{0}/{1}" and LoginUrl "B/api/login".
        /// </summary>
        public CustomAI(string aUrl, LoginRequest aLoginRequest)
            : base(null)
        {
            ServerType = AIServerType.CustomAI;
            APIVersion = "v1";
            APIUrlFormat = aUrl + "/{0}/{1}";
            Login = aLoginRequest;
            LoginUrl = aUrl + "/api/login";
        }
        public async override Task<float[]> GetEmbedding(string aPrompt)
        {
            // A null model leaves the choice of embedding model to the endpoint and the server.
            return await Embeddings.GetEmbeddingsAsync(null, aPrompt);
        }
        public override StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            // Codes are compared for equality and messages by substring, and the first matching
            // branch wins; for example, "Error: Invalid password" gives InvalidLogin. A null
            // argument throws.
            if (aErrorCode.Contains("Invalid API-key provided") || aErrorCode.Contains("API key not valid") || aErrorCode == "invalid_api_key" || aErrorCode == "401")
            {
                return StatusType.InvalidAPIKey;
            }
            else if (aErrorCode.Contains("Invalid password") || aErrorCode.Contains("User not found"))
            {
                return StatusType.InvalidLogin;
            }
            else if (aErrorCode.Contains("Model not exist") || new Regex("models/.+ is not found").IsMatch(aErrorCode) || aErrorCode == "model_not_found" || aErrorCode.Contains("DeploymentNotFound"))
            {
                return StatusType.ModelNotFound;
            }
            else if (aErrorCode.Contains("'$.messages' is too long") || aErrorCode.Contains("Request payload size exceeds the limit") || aErrorCode.Contains("Range of input length should be") || aErrorCode == "context_length_exceeded")
            {
                return StatusType.TokenTooLong;
            }
            else if (aErrorCode.Contains("rate_limit_exceeded") || aErrorCode.Contains("Throttling.RateQuota") || aErrorCode.Contains("API calls quota exceeded"))
            {
                return StatusType.QuotaExceeded;
            }
            else if (aErrorCode == "trial_limit_exceeded")
            {
                return StatusType.TrialCountExceeded;
            }
            return StatusType.Unknown;
        }
        public async Task<string> GetTokenAsync(HttpClient aClient)
        {
            await LoginLock.WaitAsync();
            try
            {
                // Log in again when there is no token or it expires within the next five minutes.
                if (string.IsNullOrEmpty(AuthToken?.Token) || AuthToken.Expires < DateTime.UtcNow.AddMinutes(5))
                {
                    await LoginAsync(aClient);
                }
                return AuthToken.Token;
            }
            finally
            {
                LoginLock.Release();
            }
        }
        private async Task LoginAsync(HttpClient aClient)
        {
            // Serialized through LoginRequest's JsonProperty names: username, password and app_id.
            StringContent loginJson = new StringContent(JsonConvert.SerializeObject(Login), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await aClient.PostAsync(LoginUrl, loginJson);
            if (response.IsSuccessStatusCode)
            {
                AuthToken = JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // A failed login throws with the response body, and the exception reaches the
                // caller of SendRequest.
                throw new Exception(await response.Content.ReadAsStringAsync());
            }
        }
        public override async Task<HttpResponseMessage> SendRequest(HttpClient aClient, HttpRequestMessage aRequestMessage, bool aStreaming)
        {
            {
                // The body and its content type are buffered before the first send so they can be
                // attached to the retry, because ByteArrayContent starts with no content type.
                byte[] content = aRequestMessage.Content == null ? null : await aRequestMessage.Content.ReadAsByteArrayAsync();
                var contentType = aRequestMessage.Content?.Headers.ContentType;
                aRequestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await GetTokenAsync(aClient));
                HttpResponseMessage response = await aClient.SendAsync(aRequestMessage, aStreaming ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
                // Only one retry is made; a second 401 is returned to the caller as it is.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.Dispose();
                    // The token is cleared under the lock, so the GetTokenAsync call below logs in
                    // again.
                    await LoginLock.WaitAsync();
                    AuthToken = null;
                    LoginLock.Release();
                    // A sent message cannot be sent again, so the retry is a new one with the same body.
                    aRequestMessage = new HttpRequestMessage(aRequestMessage.Method, aRequestMessage.RequestUri) { Content = content == null ? null : new ByteArrayContent(content) };
                    // Only the body, its content type and Authorization carry over; other request
                    // headers are not copied.
                    if (content != null)
                        aRequestMessage.Content.Headers.ContentType = contentType;
                    aRequestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await GetTokenAsync(aClient));
                    response = await aClient.SendAsync(aRequestMessage, aStreaming ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
                }
                return response;
            }
        }
        public static LoginRequest GetAppRegistration(string aName, string aCode, AppIdentifier appId)
        {
            // Returns null when either argument is blank. A code shorter than 71 characters makes
            // Substring throw ArgumentOutOfRangeException; otherwise the 20-character slice
            // starting at index 51 is hashed to form the password.
            if (string.IsNullOrWhiteSpace(aCode) || string.IsNullOrWhiteSpace(aName)) return null;
            aCode = aCode.Substring(51, 20);
            aCode = GetMD5Hash(aCode);
            var login = new LoginRequest()
            {
                Username = aName,
                Password = aCode,
                AppId = appId
            };
            return login;
        }
        /// <summary>
        /// Gives 32 lowercase hex characters; for example, "abc" hashes to
        /// "900150983cd24fb0d6963f7d28e17f72".
        /// </summary>
        public static string GetMD5Hash(string aInput)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(aInput);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
    public class LoginRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("app_id")]
        public AppIdentifier AppId { get; set; }
    }
    public class UserInfoResponse
    {
        public string TrialCount { get; set; }
        public string Balance { get; set; }
    }
    public class TokenResponse
    {
        public string Token { get; set; }
        public DateTime Expires { get; set; }
        public APIAuthentication Auth { get; set; }
    }
}
