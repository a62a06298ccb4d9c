/*
 * Connects to SenseNova, whose chat responses use a status-plus-data envelope and whose requests
 * need a short-lived signed token instead of the raw key. Each SendRequest asks GetTokenAsync for
 * a token. GetTokenAsync reuses a cached HS256 JWT or, under a static lock, builds a new one
 * through GenerateTokenAsync. The cache is static, so all instances share one token. ConvertResult
 * reshapes responses into the choices layout used by the chat types, and GetOpenAIDetailsType maps
 * the provider's numeric error codes to StatusType.
 */
using AIService.Chat;
using AIService.Embedding;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AIService.Service;

  /// 文档：https://platform.openai.com/docs/quickstart/introduction
public class SenseNovaAI : BaseAI
{

  #region 静态成员

  /// <summary>
  /// Shared by every instance. It keeps the token, its expiry and the credentials it was signed
  /// with, so a change of credentials can be detected.
  /// </summary>
  private static TokenResponse AuthToken;               // 认证信息 Token
  private static LoginRequest Login;                    // 认证信息
  /// <summary>
  /// The single permit lets only one caller at a time check or regenerate the token.
  /// </summary>
  public static SemaphoreSlim LoginLock = new SemaphoreSlim(1, 1);

  #endregion

  #region 保护成员

  /// <summary>
  /// This lifetime is written into both the JWT exp claim and the cached Expires.
  /// </summary>
  private readonly int TokenValidityDay = 30;           // 30 天

  #endregion
    
  #region 公共方法
    
  #region 特定的 AI 接口实现

  public SenseNovaAI(APIAuthentication apiKeys) : base(apiKeys)
  { ServerType = AIServerType.SenseNovaAI;
    APIVersion = "v1";                      // 2024.6.25 使用的是 v1 beta
    APIUrlFormat = "https://api.sensenova.cn/{0}/llm/{1}";
  }

  /// <summary>
  /// For example, SenseChat_32K gives 32000; names not listed fall back to 4000, the same as
  /// SenseChat.
  /// </summary>
  public override int CountMaxToken(string aModelName)
  { // 模型不同对应的最大值也不同
    try
    {
      if (aModelName == AIService.Models.Model.SenseChat_5)
        return 128000;
      if (aModelName == AIService.Models.Model.SenseChat)
        return 4000;
      if (aModelName == AIService.Models.Model.SenseChat_32K)
        return 32000;
      if (aModelName == AIService.Models.Model.SenseChat_128K)
        return 128000;
      if (aModelName == AIService.Models.Model.SenseChat_Turbo)
        return 32000;
    }
    catch
    { }
    return 4000;
  }

  public override async Task<float[]> GetEmbedding(string aPrompt)
  { return await Embeddings.GetEmbeddingsAsync(AIService.Models.Model.SenseNova_TextEmbedding, new[] { aPrompt });
  }
        
  /// <summary>
  /// Codes arrive as numeric strings, e.g. "17" and "18" both mean TokenTooLong; unlisted codes
  /// give Unknown.
  /// </summary>
  public override StatusType GetOpenAIDetailsType(string aErrorCode)
  { switch (aErrorCode)
    { case "16": return StatusType.InvalidAPIKey;
      case "5": return StatusType.ModelNotFound;
      case "17":
      case "18": return StatusType.TokenTooLong;
      case "8": return StatusType.QuotaExceeded;
      default: return StatusType.Unknown;
    }
  }

  #endregion
  #endregion
    
  #region 重载方法
    
  /// <summary>
  /// Dropping the static token forces the next GetTokenAsync call to sign a new one.
  /// </summary>
  public override void ClearAuthToken()
  { LoginLock.Wait();
    AuthToken = null;
    LoginLock.Release();
  }
    
  /// <summary>
  /// Rewrites the raw response JSON in place through the ref parameter.
  /// </summary>
  public override void ConvertResult(ref string aJsonContent, object aPostData)
  { JObject jsonObject = JObject.Parse(aJsonContent);
    if (aPostData is ChatRequest chatPost)
    { string errCode = jsonObject["status"]["code"].ToString();
      if (errCode != "0")
        throw new Exception(errCode);
      bool streaming = chatPost.Stream;
      // The payload sits under "data". From here on jsonObject is that inner object, so the
      // envelope and its status are left out of the output.
      jsonObject = jsonObject["data"] as JObject;
      var jsonArray = jsonObject["choices"] as JArray;
      // Streaming chunks carry the text in "delta" and full replies in "message"; only the first
      // choice is read.
      String lvContent = streaming ? jsonArray[0]["delta"].ToString() : jsonArray[0]["message"].ToString();
      var lvList = new List<ChatChoice>();
      // The text is rewrapped as a single Assistant choice at index 0, set as Delta or Message to
      // match the request mode.
      if (streaming)
        lvList.Add(new ChatChoice()
          { Index = 0, 
            Delta = new ChatMessage(ChatMessageRole.Assistant, lvContent)
          }
        );
      else
        lvList.Add(new ChatChoice()
          { Index = 0, 
            Message = new ChatMessage(ChatMessageRole.Assistant, lvContent)
          }
        );
      jsonObject["choices"] = JArray.FromObject(lvList);
    }
    else if (aPostData is EmbeddingRequest)
      ReplaceJsonKey(jsonObject, "embeddings", "data");
    aJsonContent = jsonObject.ToString();
  }
  
  public async Task<string> GetTokenAsync(APIAuthentication auth)
  { await LoginLock.WaitAsync();
    try
    { // 检查 token 是否存在且未过期，并且 app key 未改变
      // Regenerates when no token exists, when it expires within two days, or when the API or
      // secret key differs from the pair it was signed with. A fresh 30-day token is therefore
      // reused for about 28 days.
      if (string.IsNullOrEmpty(AuthToken?.Token) || 
         AuthToken.Expires < DateTime.UtcNow.AddDays(2) || 
         AuthToken.Auth.APIKey != auth.APIKey || 
         AuthToken.Auth.SecretKey != auth.SecretKey)
      { await GenerateTokenAsync(auth);
      }
      return AuthToken.Token;
    }
    finally
    { LoginLock.Release();
    }
  }

  public async Task GenerateTokenAsync(APIAuthentication auth)
  { // 创建 header
    // Signs with HMAC-SHA256 over the UTF-8 bytes of SecretKey, and iss carries APIKey. nbf is set
    // five seconds back so a server whose clock runs slightly behind still accepts the token.
    var header = new JwtHeader(
      new SigningCredentials(
        new SymmetricSecurityKey(Encoding.UTF8.GetBytes(auth.SecretKey)),
        SecurityAlgorithms.HmacSha256
      )
    );
    // 创建 payload
    var payload = new JwtPayload
    { { "iss", auth.APIKey },
      { "exp", DateTimeOffset.UtcNow.AddDays(TokenValidityDay).ToUnixTimeSeconds() }, // 过期时间
      { "nbf", DateTimeOffset.UtcNow.AddSeconds(-5).ToUnixTimeSeconds() },            // 生效时间
    };
    // 创建 JWT
    var token = new JwtSecurityToken(header, payload);
    // 转换为 HMAC 加密 token
    var tokenHandler = new JwtSecurityTokenHandler();
    // Produces the compact header.payload.signature string, signed with the credentials above.
    var tokenString = tokenHandler.WriteToken(token);
    // 缓存登录结果
    AuthToken = new TokenResponse() 
    { Token = tokenString,
      Expires = DateTime.UtcNow.AddDays(TokenValidityDay),
      Auth = auth,
    };
  }

  /// <summary>
  /// The token is set on each request message, not on the client's defaults. For streaming, the
  /// call returns once headers arrive so the body can be read as it comes in.
  /// </summary>
  public override async Task<HttpResponseMessage> SendRequest(HttpClient aClient, HttpRequestMessage aRequestMessage, bool aStreaming)
  { aRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await GetTokenAsync(Auth));
    return await aClient.SendAsync(aRequestMessage, aStreaming ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead);
  }

  #endregion
}
