/*
 * Shared HTTP plumbing for API endpoints. Derived endpoints call HttpGet, HttpPost, HttpPut,
 * HttpDelete, HttpGetContent, HttpRequest or HttpStreamingRequest, and all of them go through
 * HttpRequestRaw. That method resolves the URL, serializes the body, builds a fresh authenticated
 * HttpClient, sends through BaseAI and turns non-success replies into HttpRequestException with
 * the error fields in Data. Each step calls a BaseAI hook that can rewrite the URL, body, error
 * text or result, so one class serves several server variants.
 */
using AIService;
using AIService.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace AIService;

public abstract class EndpointBase
{
    private const string UserAgent = "HttpClient";

    /// <summary>
    /// The <see cref="BaseAI"/> object used to perform actions on the endpoint.
    /// </summary>
    public readonly Service.BaseAI BaseAPI;

    /// <summary>
    /// The name of the API endpoint, used as part of the URL to call.
    /// </summary>
    protected abstract string Endpoint { get; }

    /// <summary>
    /// Constructor of the api endpoint.  Rather than instantiating this yourself, access it through an instance of <see cref="BaseAI"/>.
    /// </summary>
    /// <param name="aBaseAPI">The api endpoint to be used.</param>
    internal EndpointBase(Service.BaseAI aBaseAPI)
    {
        BaseAPI = aBaseAPI;
    }

    /// <summary>
    /// Gets the URL of the endpoint, for the given API version, in order to call it.  (https://apiurl.com/v1/endpoint, for example.)
    /// </summary>
    protected string Url => string.Format(BaseAPI.APIUrlFormat, BaseAPI.APIVersion, Endpoint);

    /// <summary>
    /// Gets an error message for the given parameters.
    /// </summary>
    /// <param name="aResultAsString"></param>
    /// <param name="aResponse"></param>
    /// <param name="aName"></param>
    /// <param name="aDescription"></param>
    /// <returns></returns>
    protected string GetErrorMessage(string aResultAsString, HttpResponseMessage aResponse, string aName, string aDescription = "") => $"Error at {aName} ({aDescription}) with HTTP status code: {aResponse.StatusCode}. Content: {aResultAsString ?? "<no content>"}";

    /// <summary>
    /// Gets an <see cref="HttpClient"/> with the proper Authentication, organization, and <see cref="HttpClient.DefaultRequestHeaders"/> already configured to call the OpenAI API endpoint.
    /// <para>Be sure to dispose of the <see cref="HttpClient"/> when you're done with it.</para>
    /// </summary>
    /// <returns></returns>
    protected HttpClient GetClient(object aPostData, bool aStreaming = false)
    {
        // A new client is built for every request; HttpRequestRaw disposes it in its finally
        // block.
        HttpClient httpClient = new HttpClient();

        // The post data is passed so the server variant can choose headers per request kind; it
        // runs before User-Agent and organization are added.
        BaseAPI.ConfigureHttpClientAuthentication(httpClient, aPostData, aStreaming);
        httpClient.DefaultRequestHeaders.Add("User-Agent", UserAgent);

        // The organization header is added only when Auth exists and carries a non-empty
        // organization.
        if (BaseAPI.Auth != null && !String.IsNullOrEmpty(BaseAPI.Auth.OpenAIOrganization))
        {
            httpClient.DefaultRequestHeaders.Add("OpenAI-Organization", BaseAPI.Auth.OpenAIOrganization);
        }

        return httpClient;
    }
    public class HttpContentType 
    {
        public const string Json = "application/json";
        public const string SsmlXml = "application/ssml+xml";
    }

    /// <summary>
    /// Returns the response only on a success status and throws on every other status, so callers
    /// never see an error response.
    /// </summary>
    private async Task<HttpResponseMessage> HttpRequestRaw(string aUrl = null, HttpMethod aVerb = null, object aPostData = null, bool aStreaming = false)
    {
        if (String.IsNullOrEmpty(aUrl))
        {
            // Url fills APIUrlFormat with {0}=APIVersion and {1}=Endpoint; for format
            // "R/openai/deployments/M/{1}?api-version={0}", version "V" and endpoint "embeddings"
            // this gives "R/openai/deployments/M/embeddings?api-version=V".
            aUrl = this.Url;

        }

        if (aVerb == null)
        {
            aVerb = HttpMethod.Get;
        }

        HttpResponseMessage response = null;
        string resultAsString = null;

        // Runs after the defaults are applied, so the hook always receives a concrete URL and may
        // replace it by reference.
        BaseAPI.ConvertUrl(ref aUrl, aStreaming);
        HttpRequestMessage req = new HttpRequestMessage(aVerb, aUrl);

        if (aPostData != null)
        {
            // Prebuilt HttpContent is sent unchanged and skips both JSON serialization and
            // ConvertPostData.
            if (aPostData is HttpContent)
            {
                req.Content = aPostData as HttpContent;
            }
            else
            {
                // Null properties are omitted, so unset optional fields never reach the server as
                // explicit nulls.
                string jsonContent = JsonConvert.SerializeObject(aPostData, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                string contentType = HttpContentType.Json;
                // The hook may replace both body and content type; AzureAI turns a text-to-speech
                // request into SSML here.
                BaseAPI.ConvertPostData(ref jsonContent, ref contentType, aPostData);
                var stringContent = new StringContent(jsonContent, System.Text.Encoding.UTF8, contentType);

                req.Content = stringContent;
            }
        }

        var client = GetClient(aPostData, aStreaming);

        try
        {
            // Logs the request before sending by reading the content as a string.
            await LoggerService.WriteRequestLog(aUrl, req.Content);
            response = await BaseAPI.SendRequest(client, req , aStreaming);

            if (response.IsSuccessStatusCode)
            {
                // The response is handed back undisposed and the caller owns it; the client is
                // still disposed in finally.
                return response;
            }

            resultAsString = await response.Content.ReadAsStringAsync();
            LoggerService.WriteResponseLog(resultAsString);
            // Lets the server variant reshape the error body into the {"error":{...}} form parsed
            // below.
            BaseAPI.ConvertErrorResponse(ref resultAsString, aPostData);

            var httpRequestException = new HttpRequestException(resultAsString);

            try
            {
                var error = JsonConvert.DeserializeObject<APIErrorResponse>(resultAsString);

                // The error code falls back to the message:
                // {"error":{"message":"bad","code":null}} puts "bad" under Data["code"].
                if (String.IsNullOrEmpty(error.Error.ErrorCode))
                {
                    error.Error.ErrorCode = error.Error.Message;
                }

                httpRequestException.Data.Add("message", error.Error.Message);
                httpRequestException.Data.Add("type", error.Error.ErrorType);
                httpRequestException.Data.Add("param", error.Error.Parameter);
                httpRequestException.Data.Add("code", error.Error.ErrorCode);
            }
            catch (Exception e)
            {
                // A body that is not JSON, or has no "error" object, ends here: the new exception
                // keeps the same message, carries the parse failure as its inner exception and has
                // no Data entries.
                throw new HttpRequestException(httpRequestException.Message, e);
            }

            throw httpRequestException;
        }
        finally
        {
            client?.Dispose();
        }
    }

    internal async Task<string> HttpGetContent(string aUrl = null, HttpMethod aVerb = null, object aPostData = null)
    {
        var response = await HttpRequestRaw(aUrl, aVerb, aPostData);
        // Reads the whole successful body as text and logs it without JSON parsing.
        var resultAsString = await response.Content.ReadAsStringAsync();
        LoggerService.WriteResponseLog(resultAsString);
        return resultAsString;
    }

    internal async Task<Stream> HttpRequest(string aUrl = null, HttpMethod aVerb = null, object aPostData = null)
    {
        var response = await HttpRequestRaw(aUrl, aVerb, aPostData);
        // Returns the raw body stream for callers that consume it without JSON parsing.
        return await response.Content.ReadAsStreamAsync();
    }

    private async Task<T> HttpRequest<T>(string aUrl = null, HttpMethod aVerb = null, object aPostData = null) where T : APIResultBase
    {
        HttpResponseMessage response = await HttpRequestRaw(aUrl, aVerb, aPostData);

        var resultAsString = await response.Content.ReadAsStringAsync();

        // Even with a success status, a body that the server variant flags as an error is thrown
        // as a plain Exception carrying that body.
        if (BaseAPI.CheckResponseError(resultAsString))
        {
            throw new Exception(resultAsString);
        }

        // The hook may rewrite the body into the JSON shape of T before deserialization.
        BaseAPI.ConvertResult(ref resultAsString, aPostData);

        T res = JsonConvert.DeserializeObject<T>(resultAsString);

        try
        {
            // Headers are read in this order and GetValues throws when a header is missing, so the
            // first missing header, or a non-numeric Openai-Processing-Ms, leaves every later
            // field unset without failing the call.
            res.Organization = response.Headers.GetValues("Openai-Organization").FirstOrDefault();
            res.RequestId = response.Headers.GetValues("X-Request-ID").FirstOrDefault();
            res.ProcessingTime = TimeSpan.FromMilliseconds(int.Parse(response.Headers.GetValues("Openai-Processing-Ms").First()));
            res.OpenAIVersion = response.Headers.GetValues("Openai-Version").FirstOrDefault();

            // The model named in the body wins; the Openai-Model header is used only when the body
            // has none.
            if (string.IsNullOrEmpty(res.Model))
            {
                res.Model = response.Headers.GetValues("Openai-Model").FirstOrDefault();
            }
        }
        catch (Exception)
        {
            // Best effort
        }

        return res;
    }

    /// <summary>
    /// These wrappers only fix the HTTP verb and return the typed result of HttpRequest&lt;T&gt;.
    /// </summary>
    internal Task<T> HttpGet<T>(string? aUrl = null) where T : APIResultBase
    {
        return HttpRequest<T>(aUrl, HttpMethod.Get);
    }

    internal Task<T> HttpPost<T>(string aUrl = null, object aPostData = null) where T : APIResultBase
    {
        return HttpRequest<T>(aUrl, HttpMethod.Post, aPostData);
    }

    internal Task<T> HttpDelete<T>(string aUrl = null, object aPostData = null) where T : APIResultBase
    {
        return HttpRequest<T>(aUrl, HttpMethod.Delete, aPostData);
    }

    internal Task<T> HttpPut<T>(string aUrl = null, object aPostData = null) where T : APIResultBase
    {
        return HttpRequest<T>(aUrl, HttpMethod.Put, aPostData);
    }

    protected async IAsyncEnumerable<T> HttpStreamingRequest<T>(string aUrl = null, HttpMethod aVerb = null, object aPostData = null) where T : APIResultBase
    {
        // The streaming flag reaches ConvertUrl, GetClient and SendRequest, so server variants can
        // treat streamed calls differently.
        var response = await HttpRequestRaw(aUrl, aVerb, aPostData, true);

        string responseOrganization = null;
        string responseRequestId = null;
        TimeSpan responseProcessingTime = TimeSpan.Zero;
        string responseOpenAIVersion = null;
        string responseModel = null;

        // Headers are read once here, with the same missing-header behaviour as HttpRequest<T>,
        // and copied onto every chunk yielded below.
        try
        {
            responseOrganization = response.Headers.GetValues("Openai-Organization").FirstOrDefault();
            responseRequestId = response.Headers.GetValues("X-Request-ID").FirstOrDefault();
            responseProcessingTime = TimeSpan.FromMilliseconds(int.Parse(response.Headers.GetValues("Openai-Processing-Ms").First()));
            responseOpenAIVersion = response.Headers.GetValues("Openai-Version").FirstOrDefault();
            responseModel = response.Headers.GetValues("Openai-Model").FirstOrDefault();
        }
        catch (Exception)
        {
            // Best effort
        }

        string allString = "";

        using (var stream = await response.Content.ReadAsStreamAsync())
        using (StreamReader reader = new StreamReader(stream))
        {
            while (true)
            {
                string line = await reader.ReadLineAsync();

                if (line == null)
                {
                    break;
                }

                LoggerService.WriteResponseLog(line);
                allString += line + Environment.NewLine;

                // Server-sent event lines are unwrapped: "data: {...}" loses its prefix and
                // leading spaces and leaves "{...}".
                if (line.StartsWith("data:"))
                {
                    line = line.Substring("data:".Length);
                }

                line = line.TrimStart();

                // "data: [DONE]" reduces to "[DONE]" and ends the sequence without reading any
                // more of the stream.
                if (line == "[DONE]")
                {
                    yield break;
                }
                else
                {
                    // Error lines throw with the raw line; lines that do not pass the success
                    // check are skipped and never deserialized.
                    if (BaseAPI.CheckStreamResponseError(line))
                    {
                        throw new Exception(line);
                    }

                    if (!BaseAPI.CheckStreamResponseSuccess(line))
                    {
                        continue;
                    }
                }

                // Each chunk can be rewritten into the JSON shape of T before deserialization.
                BaseAPI.ConvertResult(ref line, aPostData);
                T res = JsonConvert.DeserializeObject<T>(line);
                res.Organization = responseOrganization;
                res.RequestId = responseRequestId;
                res.ProcessingTime = responseProcessingTime;
                res.OpenAIVersion = responseOpenAIVersion;
                
                // As in HttpRequest<T>, the header model is only a fallback for chunks that name
                // no model.
                if (string.IsNullOrEmpty(res.Model))
                {
                    res.Model = responseModel;
                }

                yield return res;
            }
        }

    }

    /// <summary>
    /// Matches error bodies of the form {"error":{"message","type","param","code"}} that
    /// HttpRequestRaw parses.
    /// </summary>
    internal class APIErrorResponse
    {
        [JsonProperty("error")]
        public APIErrorResponseError Error { get; set; }
    }

    internal class APIErrorResponseError
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("type")]
        public string ErrorType { get; set; }

        [JsonProperty("param")]
        public string Parameter { get; set; }

        [JsonProperty("code")]
        public string ErrorCode { get; set; }
    }
}
