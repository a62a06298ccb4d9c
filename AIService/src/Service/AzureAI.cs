/*
 * Adapts BaseAI to a deployment-based cloud service, where each URL is built from the resource
 * name, a deployment name and the API version. The constructor fixes the chat deployment, and
 * EmbeddingInit, SpeechInit and TranscriptionInit set separate URL formats for embeddings, speech
 * and audio. The overrides choose authentication headers per request kind, turn text-to-speech
 * bodies into SSML, delegate embedding, speech and audio calls to the endpoint objects and map
 * service error codes to StatusType.
 */
using AIService.Audio;
using AIService.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;

namespace AIService.Service;

public class AzureAI: BaseAI
{
    public string ResourceName { get; set; }

    public string SpeechKey { get; set; }
    
    public string Language { get; set; }

    public string VoiceName { get; set; }

    private string ChatModel { get; set; }

    private string EmbeddingModel { get; set; }

    public AzureAI(APIAuthentication apiKeys, string aResourceName, string aModel, string aAPIVersion) : base(apiKeys)
    {
        ServerType = AIServerType.AzureAI;
        APIVersion = aAPIVersion;
        ResourceName = aResourceName;
        ChatModel = aModel;
        // Here {0} is the API version and {1} the endpoint path: resource "R", deployment "M" and
        // version "V" give "R/openai/deployments/M/{1}?api-version=V".
        APIUrlFormat = this.ResourceName + "/openai/deployments/" + aModel + "/{1}?api-version={0}";
    }

    /// <summary>
    /// Only the Embedding can be separately passed with different model, the other should have the same model for the Endpoint.
    /// </summary>
    /// <param name="aModelEmbedding"></param>
    public override void EmbeddingInit(string aModelEmbedding)
    {
        EmbeddingModel = aModelEmbedding;
        // The API version is copied into the string now, so a later change to APIVersion does not
        // reach embedding URLs; only the endpoint path stays as {0}.
        Embeddings.EmbeddingUrlFormat = ResourceName + "/openai/deployments/" + aModelEmbedding + "/{0}?api-version=" + APIVersion;
    }

    public void SpeechInit(string aSpeechRegion, string aSpeechKey, string aLanguage, string aVoiceName)
    {
        SpeechKey = aSpeechKey;
        Language = aLanguage;
        // Language and VoiceName feed the SSML voice built in ConvertPostData. The speech URL is built
        // from the region alone, with {0} left for the endpoint path.
        VoiceName = aVoiceName;
        // https://{region}.tts.speech.microsoft.com/{path}
        TextToSpeech.SpeechUrlFormat = "https://" + aSpeechRegion + ".tts.speech.microsoft.com/" + "{0}/v1";
    }

    public void TranscriptionInit(string aModelTranscription)
    {
        // Transcription and translation share one deployment, and both formats carry the API
        // version current at this call.
        Transcriptions.TranscriptionUrlFormat = ResourceName + "/openai/deployments/" + aModelTranscription + "/{0}?api-version=" + APIVersion;
        Translations.TranscriptionUrlFormat = ResourceName + "/openai/deployments/" + aModelTranscription + "/{0}?api-version=" + APIVersion;
    }

    public override Model GetServiceChatModel(int aRequestToken)
    {
        // The token count is ignored, so every chat request uses the constructor's deployment
        // model.
        return ChatModel;
    }

    public override Model GetServiceEmbeddingModel()
    {
        return EmbeddingModel;
    }

    public override void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
    {
        // Text-to-speech requests authenticate with the speech key and ask for MP3 output; every
        // other request sends the api-key header from Auth.
        if (aPostData is TextToSpeechRequest)
        {
            aClient.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", SpeechKey);
            aClient.DefaultRequestHeaders.Add("X-Microsoft-OutputFormat", "audio-16khz-128kbitrate-mono-mp3");
        }
        else
        {
            aClient.DefaultRequestHeaders.Add("api-key", Auth.APIKey);
        }
    }

    public override void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData)
    {
        // Any failure while building SSML is swallowed, leaving the JSON body and JSON content
        // type in place.
        try
        {
            TextToSpeechRequest ttsRequest = aPostData as TextToSpeechRequest;

            if (ttsRequest != null)
            {
                AzureAITTSRequest azureTTSRequest = new AzureAITTSRequest(ttsRequest.Input, Language, VoiceName);
                aJsonContent = azureTTSRequest.ToSSML();
                aContentType = EndpointBase.HttpContentType.SsmlXml;
            }
        }
        catch
        {
            // ignored
        }
    }

    public override async Task<float[]> GetEmbedding(string aPrompt)
    {
        // Sends a single-prompt batch with a null model argument and returns its vector.
        return await Embeddings.GetEmbeddingsAsync(null, new string[] { aPrompt });
    }

    public override async Task GenerateSpeechFile(string aInput, string aOutPath, string aFileName)
    {
        // For aOutPath "out" and aFileName "a", the file is written to "out/a.mp3", using the
        // platform's path separator.
        var outFilePath = Path.Combine(aOutPath, aFileName + ".mp3");
        await TextToSpeech.SaveSpeechToFileAsync(aInput, outFilePath);
    }

    public override async Task PlaySpeechStream(string aInput)
    {
        using (Stream stream = await TextToSpeech.GetSpeechAsStreamAsync(aInput))
        {
            // The response stream is disposed only after playback completes.
            await PlayAudioStreamAsync(stream);
        }
    }

    public override async Task<string> TranscribeAudioFile(string aFilePath, string aResponseFormat, string? aLanguage = null, string? aPrompt = null)
    {
        using (var fileStream = File.OpenRead(aFilePath))
        {
            // Call GetAsFormatAsync
            return await Transcriptions.GetAsFormatAsync(fileStream, Path.GetFileName(aFilePath), aResponseFormat, aLanguage, aPrompt);
        }
    }

    public override async Task<string> TranslationsAudioFile(string aFilePath, string aResponseFormat, string? aPrompt = null)
    {
        using (var fileStream = File.OpenRead(aFilePath))
        {
            // Call GetAsFormatAsync
            return await Translations.GetAsFormatAsync(fileStream, Path.GetFileName(aFilePath), aResponseFormat, "en", aPrompt);
        }
    }

    public override StatusType GetOpenAIDetailsType(string aErrorCode)
    {
        // Codes are matched as exact, case-sensitive strings, so "401" must arrive as text;
        // anything unmatched maps to StatusType.Unknown.
        switch (aErrorCode)
        {
            case "401":
                return StatusType.InvalidAPIKey;
            case "DeploymentNotFound":
                return StatusType.ModelNotFound;
            case "context_length_exceeded":
                return StatusType.TokenTooLong;
            case "Throttling.RateQuota":
                return StatusType.QuotaExceeded;
            default:
                return StatusType.Unknown;
        }
    }
}
