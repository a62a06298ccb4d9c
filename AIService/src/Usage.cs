/*
 * Token counts of a request, read from the prompt_tokens and total_tokens fields of a result.
 */
using Newtonsoft.Json;

namespace AIService;

public class Usage
{
    /// <summary>
    /// The prompt tokens they were submitted; least to subtract from tokens used.
    /// </summary>
    [JsonProperty("prompt_tokens")]
    public int PromptTokens { get; set; }

    /// <summary>
    /// The total number of tokens used by this request/response.
    /// </summary>
    [JsonProperty("total_tokens")]
    public int TotalTokens { get; set; }
}
