/*
 * Maps the embedding response JSON. Each Data item holds one vector and its position index, and
 * Usage carries the token counts. The implicit float[] conversion lets a result stand in directly
 * for its first vector.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace AIService.Embedding
{
	/// <summary>
	/// A vector representation of a given input that can be easily consumed by machine learning models and algorithms.
	/// </summary>
	public class EmbeddingResult : APIResultBase
	{
		/// <summary>
		/// Embedding data
		/// </summary>
		[JsonProperty("data")]
		public List<Data> Data
		{
			get; set;
		}

		/// <summary>
		/// Usage statistics for token usage
		/// </summary>
		[JsonProperty("usage")]
		public Usage Usage
		{
			get; set;
		}

		/// <summary>
		/// 隐式转换
		/// </summary>
		/// <param name="aEmbeddingResult"></param>
		public static implicit operator float[](EmbeddingResult aEmbeddingResult)
		{
			// An empty Data list yields null. The result and its Data list must not be null, since
			// neither is checked before FirstOrDefault.
			var e = aEmbeddingResult.Data.FirstOrDefault();
			return e?.Embedding;
		}
	}

	/// <summary>
	/// 向量数据
	/// </summary>
	public class Data
	{
		/// <summary>
		/// 结果对象= 'embedding'
		/// </summary>
		[JsonProperty("object")]
		public string Object { get; set; }

		/// <summary>
		/// 向量数值
		/// </summary>
		[JsonProperty("embedding")]
		public float[] Embedding { get; set; }
		
		/// <summary>
		/// 向量序号
		/// </summary>
		[JsonProperty("index")] 
		public int Index { get; set; }
	}
}
