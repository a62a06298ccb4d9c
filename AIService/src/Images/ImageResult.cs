/*
 * Maps the JSON image response, whose data array becomes Data entries. ToString gives the first
 * entry's URL, falls back to its Base64 text, and returns null when the list is missing or empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AIService.Images
{
	public class ImageResult : APIResultBase
	{
		/// <summary>
		/// Generated image results
		/// </summary>
		[JsonProperty("data")]
		public List<Data> Data
		{
			get; set;
		}

		/// <summary>
		/// 转换成字符串
		/// </summary>
		public override string ToString()
		{
			if ((this.Data?.Count ?? 0) > 0)
			{
				return this.Data[0].Url ?? this.Data[0].Base64Data;
			}

			return default;
		}
	}

	public class Data
	{
		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("b64_json")]
		public string Base64Data { get; set; }

		public string RevisedPrompt { get; set; }
	}
}
