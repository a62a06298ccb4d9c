/*
 * Creates images by posting an ImageGenerationRequest to the images/generations endpoint and
 * returning the parsed ImageResult. The string overload builds the request from a prompt and an
 * optional model, then follows the same path as the request overload.
 */
using AIService.Service;
using AIService.Models;
using System.Threading.Tasks;

namespace AIService.Images;

/// <summary>
/// ImageGeneration API
/// </summary>
/// <seealso href="https://platform.openai.com/docs/api-reference/images/create">ImageGeneration reference</seealso>
public class ImageGenerationEndpoint : EndpointBase, IImageGenerationEndpoint
{
  #region 构造函数

  /// <summary>
  /// Appended to the service URL to form the request address.
  /// </summary>
  protected override string Endpoint => "images/generations";

  internal ImageGenerationEndpoint(BaseAI aBaseAPI) : base(aBaseAPI) { }

  #endregion
    
  #region API 方法实现

  /// <summary>
  /// Creates an image given a prompt.
  /// </summary>
  /// <param name="aInput">The prompt with which to generate the image.</param>
  /// <param name="aModel">Required if using `dall-e-3` with `content-moderation` capability.</param>
  /// <returns><see cref="ImageResult"/>.</returns>
  public async Task<ImageResult> CreateImageAsync(string aInput, Model aModel = null)
  { ImageGenerationRequest lvRequest = new(aInput, aModel);
    // When no model is given, null is passed on, leaving the choice to the ImageGenerationRequest
    // constructor.
    return await CreateImageAsync(lvRequest);
  }

  /// <summary>
  /// Creates an image given a prompt.
  /// </summary>
  /// <param name="aRequest">The <see cref="ImageGenerationRequest"/>.</param>
  /// <returns><see cref="ImageResult"/>.</returns>
  public async Task<ImageResult> CreateImageAsync(ImageGenerationRequest aRequest)
  { return await HttpPost<ImageResult>(aPostData: aRequest);
  }

  #endregion
}
