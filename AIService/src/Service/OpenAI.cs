/*
 * Adapts the shared BaseAI pipeline to OpenAI. The constructor sets the server type, the API
 * version and the URL pattern. The overrides pick fixed models for chat, embeddings, images and
 * speech, attach the API key as a bearer token, report each model's context limit and turn OpenAI
 * error code strings into StatusType values. The media methods hand their work to inherited
 * endpoint clients (Embeddings, ImageGenerations, TextToSpeech, Transcriptions, Translations) and
 * add only file handling and fixed request parameters.
 */
using AIService.Chat;
using AIService.Images;
using AIService.Models;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AIService.Service;

  /// 文档：https://platform.openai.com/docs/quickstart/introduction
public class OpenAI : BaseAI
{
  
  #region 特定的 AI 接口实现

  public OpenAI(APIAuthentication apiKeys) : base(apiKeys)
  { ServerType = AIServerType.OpenAI;
    APIVersion = "v1";                      // 2024.6.25 使用的还是 v1
    APIUrlFormat = "https://api.openai.com/{0}/{1}";
  }

  /// <summary>
  /// Chat requests on this service always use ChatGPT_Turbo.
  /// </summary>
  public override AIService.Models.Model GetServiceChatModel(int aRequestToken)
  { return AIService.Models.Model.ChatGPT_Turbo;
  }

  public override AIService.Models.Model GetServiceEmbeddingModel()
  { return AIService.Models.Model.ChatGPT_TextEmbedding;
  }
    
  /// <summary>
  /// Returns the context window for a model name, e.g. GPT4_O gives 128000 and ChatGPT_Turbo gives
  /// 16385; any name not matched falls through to 4096.
  /// </summary>
  public override int CountMaxToken(string aModelName)
  { // 模型不同对应的最大值也不同
    try
    {
      if (aModelName == AIService.Models.Model.GPT4)
        return 8192;
      if (aModelName == AIService.Models.Model.GPT4_Turbo || aModelName == AIService.Models.Model.GPT4_O)
        return 128000;
      if (aModelName == AIService.Models.Model.ChatGPT_Turbo)
        return 16385;
    }
    catch
    { }
    return 4096;
  }

  public override void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
  { // 设置 AI 认证信息。
    // The key goes on the client's default headers, so every later request made through this
    // HttpClient carries it.
    aClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Auth.APIKey);
  }

  public override async Task<float[]> GetEmbedding(string aPrompt)
  {
    // The prompt is sent as a one-element array.
    return await Embeddings.GetEmbeddingsAsync(AIService.Models.Model.ChatGPT_TextEmbedding, new String[]{ aPrompt });
  }
  
  public override async Task<String> GetImageBase64(string aPrompt)
  {
    // Asks DALL-E 3 for a 1024 image in high-definition quality, returned as base64 data rather
    // than a URL.
    ImageGenerationRequest request = new ImageGenerationRequest(aPrompt, AIService.Models.Model.DALLE3, ImageSize._1024, ImageQuality.HighDefinition, ImageResponseFormat.B64_json);

    var imageResult = await ImageGenerations.CreateImageAsync(request);
    // Only the first returned image is used; First throws if the response holds no images.
    return imageResult.Data.First().Base64Data;
  }

  public override async Task GenerateSpeechFile(string aInput, string aOutPath, string aFileName)
  {
    // ".mp3" is appended to the name, so aOutPath "out" and aFileName "reply" give out/reply.mp3,
    // matching the "mp3" format requested below.
    String outFilePath = Path.Combine(aOutPath, aFileName + ".mp3");
    await TextToSpeech.SaveSpeechToFileAsync(aInput, outFilePath, "onyx", 1, "mp3", AIService.Models.Model.TTS_HD);
  }
  
  public override async Task PlaySpeechStream(string aInput)
  {
    // The stream stays open until playback finishes and is disposed afterwards.
    using (var stream = await TextToSpeech.GetSpeechAsStreamAsync(aInput, "onyx", 1, "mp3", AIService.Models.Model.TTS_HD))
    {  await PlayAudioStreamAsync(stream);
    }
  }

  public override async Task<String> TranscribeAudioFile(String aFilePath, String aResponseFormat, String aLanguage = null, String aPrompt = null)
  {
    // The file is opened read-only and held until the upload returns; its bare file name is sent
    // along with the content.
    using (var fileStream = File.OpenRead(aFilePath))
    { return await Transcriptions.GetAsFormatAsync(fileStream, Path.GetFileName(aFilePath), aResponseFormat, aLanguage, aPrompt);
    }
  }

  public override async Task<String> TranslationsAudioFile(String aFilePath, String aResponseFormat, String aPrompt = null)
  {
    using (var fileStream = File.OpenRead(aFilePath))
    { return await Translations.GetAsFormatAsync(fileStream, Path.GetFileName(aFilePath), aResponseFormat, "en", aPrompt);
    }
  }

  public override StatusType GetOpenAIDetailsType(string aErrorCode)
  { StatusType result;
    // Both rate_limit_exceeded and insufficient_quota become QuotaExceeded, and any other code,
    // including null, becomes Unknown.
    switch (aErrorCode)
    { case "invalid_api_key": 
        result = StatusType.InvalidAPIKey; 
        break;
      case "model_not_found": 
        result = StatusType.ModelNotFound;
        break;
      case "context_length_exceeded":
        result = StatusType.TokenTooLong;
        break;
      case "rate_limit_exceeded":
      case "insufficient_quota":
        result = StatusType.QuotaExceeded;
        break;
      default: 
        result = StatusType.Unknown;
        break;
    }
    return result;
  }

  #endregion
}
