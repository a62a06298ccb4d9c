/*
 * Sends embedding requests through the base class's HTTP POST and returns the deserialized result.
 * The endpoint path is chosen from the server type and placed into EmbeddingUrlFormat to form the
 * request URL. The overloads that take a model and input texts build an EmbeddingRequest and pass
 * it to the overload that takes a request.
 */
using System.Threading.Tasks;
using AIService.Models;
using AIService.Service;

namespace AIService.Embedding
{
	public class EmbeddingEndpoint : EndpointBase, IEmbeddingEndpoint
	{
		protected override string Endpoint
		{
			get
			{
				// Most providers share the plain embeddings path, and any server type not listed
				// gets an empty path.
				switch (BaseAPI.ServerType)
				{
					case AIServerType.OpenAI:
					case AIServerType.AzureAI:
					case AIServerType.BaiduAI:
					case AIServerType.ZhipuAI:
					case AIServerType.SenseNovaAI:
					case AIServerType.CustomAI:
					case AIServerType.LocalAI:
						return "embeddings";
					case AIServerType.DashScopeAI:
						return "services/embeddings/text-embedding/text-embedding";
					case AIServerType.GoogleAI:
						return "batchEmbedContents";
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// 向量化模型URL格式
		/// </summary>
		public string EmbeddingUrlFormat { get; set; }

		/// <summary>
		/// 向量化URL
		/// </summary>
		protected string EmbeddingUrl => EmbeddingUrlFormat == default ? default : string.Format(EmbeddingUrlFormat, Endpoint);

		/// <summary>
		/// Default parameters to use for Embedding requests
		/// </summary>
		public EmbeddingRequest DefaultEmbeddingRequestArgs { get; set; } = new EmbeddingRequest();

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="aBaseAPI"></param>
		internal EmbeddingEndpoint(BaseAI aBaseAPI) : base(aBaseAPI)
		{
		}

		/// <summary>
		/// Creates an embedding vector representing the input request
		/// </summary>
		/// <param name="aRequest"></param>
		/// <returns></returns>
		public async Task<EmbeddingResult> CreateEmbeddingAsync(EmbeddingRequest aRequest)
		{
			return await base.HttpPost<EmbeddingResult>(EmbeddingUrl, aRequest);
		}

		/// <summary>
		/// Creates an embedding vector representing the input text.
		/// </summary>
		/// <param name="aModel"></param>
		/// <param name="aInput"></param>
		/// <returns></returns>
		public async Task<EmbeddingResult> CreateEmbeddingAsync(Model aModel, params string[] aInput)
		{
			var request = new EmbeddingRequest(aModel, aInput);
			return await CreateEmbeddingAsync(request);
		}

		/// <summary>
		/// 获取文本的向量表示
		/// </summary>
		/// <param name="aModel"></param>
		/// <param name="aInput"></param>
		/// <returns></returns>
		public async Task<float[]> GetEmbeddingsAsync(Model aModel, params string[] aInput)
		{
			var request = new EmbeddingRequest(aModel, aInput);
			var response = await CreateEmbeddingAsync(request);
			// Only the vector at index 0 is returned, so when several inputs are sent the rest are
			// dropped. A null response or null Data gives null.
			return response?.Data?[0]?.Embedding;
		}
	}
}
