/*
 * Declares how callers turn text into embeddings: from a model and input strings, or from a full
 * request, with settable default request arguments and URL format.
 */
using System.Threading.Tasks;
using AIService.Models;
using Newtonsoft.Json;

namespace AIService.Embedding
{
    public interface IEmbeddingEndpoint
    {
        EmbeddingRequest DefaultEmbeddingRequestArgs { get; set; }
        string EmbeddingUrlFormat { get; set; }
        Task<EmbeddingResult> CreateEmbeddingAsync(Model aModel, params string[] aInput);
        Task<EmbeddingResult> CreateEmbeddingAsync(EmbeddingRequest aRequest);
        /// <summary>
        /// Returns just a float array rather than the full result object.
        /// </summary>
        Task<float[]> GetEmbeddingsAsync(Model aModel, params string[] aInput);
    }
}
