/*
 * An image generation request: the prompt plus optional model, size, quality and response format.
 * Unset values are left out of the body.
 */
using Newtonsoft.Json;

namespace AIService.Images
{
	public class ImageGenerationRequest : BaseRequest
	{
		[JsonProperty("prompt")]
		public string Prompt { get; set; }

		[JsonProperty("size"), JsonConverter(typeof(ImageSize.ImageSizeJsonConverter))]
		public ImageSize Size { get; set; }

		[JsonProperty("quality"), JsonConverter(typeof(ImageQuality.ImageQualityJsonConverter))]
		public ImageQuality Quality { get; set; }

		[JsonProperty("response_format"), JsonConverter(typeof(ImageResponseFormat.ImageResponseJsonConverter))]
		public ImageResponseFormat ResponseFormat { get; set; }

		public ImageGenerationRequest(string aPrompt, Models.Model aModel)
		{
			Prompt = aPrompt;
			Model = aModel;
		}

		public ImageGenerationRequest(string aPrompt, Models.Model aModel, ImageSize aSize, ImageQuality aQuality, ImageResponseFormat aResponseFormat) : this(aPrompt, aModel)
		{
			Size = aSize;
			Quality = aQuality;
			ResponseFormat = aResponseFormat;
		}
	}
}
