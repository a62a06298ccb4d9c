/*
 * Carries the texts to embed, serialized as the input array, next to the model held by the base
 * request. The two-argument constructor fills both.
 */
using Newtonsoft.Json;

namespace AIService.Embedding
{
	/// <summary>
	/// Request object to get embeddings for
	/// </summary>
	public class EmbeddingRequest : BaseRequest
	{
		/// <summary>
		/// ID of the prompt(s), as a string or array of strings
		/// </summary>
		[JsonProperty("input")]
		public string[] Input { get; set; }
		
		public EmbeddingRequest() { }

		public EmbeddingRequest(Models.Model aModel, params string[] input)
		{
			Model = aModel;
			Input = input;
		}
	}
}
