/*
 * Lists the available models and fetches details for one model, using the EndpointBase HTTP
 * helpers and parsing the replies with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AIService.Models;

/// https://beta.openai.com/docs/api-reference/models
public class ModelsEndpoint : EndpointBase, IModelsEndpoint
{ 
  #region 保护成员

  protected override string Endpoint => "models";

  #endregion

  #region 构造函数

  internal ModelsEndpoint(Service.BaseAI api) : base(api) { }

  #endregion
    
  #region API 方法实现

  /// <summary>
  /// The ID is appended as a path segment after the endpoint URL.
  /// </summary>
  public async Task<Model> RetrieveModelDetailsAsync(string aID)
  { var json = await HttpGetContent($"{Url}/{aID}");
    return JsonConvert.DeserializeObject<Model>(json);
  }

  public async Task<List<Model>> GetModelsAsync()
  { var result = await HttpGet<JsonHelperRoot>();
    return result.data;
  }

  /// <summary>
  /// The auth argument is ignored; the call just forwards to the one-argument overload.
  /// </summary>
  [System.Obsolete("请使用不带 APIAuthentication 参数的重载方法，因为自定义授权不再使用。")]
  public async Task<Model> RetrieveModelDetailsAsync(string aID, APIAuthentication auth = null)
  { return await RetrieveModelDetailsAsync(aID);
  }
            
  #endregion

  #region 类定义

  private class JsonHelperRoot : APIResultBase
  { [JsonProperty("data")]
    public List<Model> data { get; set; }

    /// <summary>
    /// Maps the JSON "object" field to obj, because object is a C# keyword.
    /// </summary>
    [JsonProperty("object")]
    public string obj { get; set; }
  }

  #endregion
}
