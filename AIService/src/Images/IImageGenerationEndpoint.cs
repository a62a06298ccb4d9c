/*
 * Declares image generation from either a full request or a prompt string with an optional model.
 */
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using AIService.Models;

namespace AIService.Images
{
    public interface IImageGenerationEndpoint
    {
        Task<ImageResult> CreateImageAsync(ImageGenerationRequest aRequest);
        Task<ImageResult> CreateImageAsync(string aInput, AIService.Models.Model aModel = null);
    }
}
