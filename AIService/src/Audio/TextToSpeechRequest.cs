/*
 * A text-to-speech request: the text to speak plus optional voice, speed and audio format next to
 * the model held by the base request. Unset values are left out of the body.
 */
using Newtonsoft.Json;

namespace AIService.Audio
{
	public class TextToSpeechRequest : BaseRequest
	{
		[JsonProperty("input")]
		public string Input { get; set; }

		[JsonProperty("voice")]
		public string Voice { get; set; }

		[JsonProperty("speed")]
		public double? Speed { get; set; }

		[JsonProperty("response_format")]
		public string ResponseFormat { get; set; }
	}
}
