/*
 * Connects to Zhipu using the API key as a bearer token and sets its API version and URL pattern.
 * It reports one context size for every model, uses the Zhipu embedding model and maps Zhipu's
 * numeric error codes to StatusType.
 */
using AIService.Images;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AIService.Service;

  /// 文档：https://platform.openai.com/docs/quickstart/introduction
public class ZhipuAI : BaseAI
{
  
  #region 特定的 AI 接口实现

  public ZhipuAI(APIAuthentication apiKeys) : base(apiKeys)
  { ServerType = AIServerType.ZhipuAI;
    APIVersion = "v4";
    APIUrlFormat = "https://open.bigmodel.cn/api/paas/{0}/{1}";
  }

  /// <summary>
  /// Every model name gets 128000, with no per-model lookup.
  /// </summary>
  public override int CountMaxToken(string aModelName)
  { return 128000;
  }

  public override void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
  { // 设置 AI 认证信息。
    aClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Auth.APIKey);
  }

  public override async Task<float[]> GetEmbedding(string aPrompt)
  {
    return await Embeddings.GetEmbeddingsAsync(AIService.Models.Model.Zhipu_TextEmbedding, new[] { aPrompt } );
  }

  /// <summary>
  /// Codes 1302 through 1305 all mean QuotaExceeded; anything else is Unknown.
  /// </summary>
  public override StatusType GetOpenAIDetailsType(string aErrorCode)
  { switch (aErrorCode)
    { case "1000": return StatusType.InvalidAPIKey;
      case "1211": return StatusType.ModelNotFound;
      case "1261": return StatusType.TokenTooLong;
      case "1302":
      case "1303":
      case "1304":
      case "1305": return StatusType.QuotaExceeded;
      default: return StatusType.Unknown;
    }
  }
    

  #endregion
}
