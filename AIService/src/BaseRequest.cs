/*
 * Supplies the model name that request payloads serialize as the JSON "model" property.
 */
using Newtonsoft.Json;

namespace AIService;

public class BaseRequest
{
    [JsonProperty("model")]
    public string Model { get; set; }
}
