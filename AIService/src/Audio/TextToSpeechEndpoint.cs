/*
 * Turns text into speech audio by posting a TextToSpeechRequest through the base class and
 * returning the raw audio body, as a stream or saved to a file. A service may set SpeechUrlFormat
 * to send to its own speech host, with the endpoint path filled into {0}.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using AIService.Models;
using AIService.Service;

namespace AIService.Audio
{
	public class TextToSpeechEndpoint : EndpointBase, ITextToSpeechEndpoint
	{
		protected override string Endpoint => BaseAPI.ServerType == AIServerType.AzureAI ? "cognitiveservices" : "audio/speech";

		/// <summary>
		/// 语音URL格式
		/// </summary>
		public string SpeechUrlFormat { get; set; }

		protected string SpeechUrl => SpeechUrlFormat == default ? default : string.Format(SpeechUrlFormat, Endpoint);

		internal TextToSpeechEndpoint(BaseAI aBaseAPI) : base(aBaseAPI)
		{
		}

		public async Task<Stream> GetSpeechAsStreamAsync(string aInput, string aVoice = null, double? aSpeed = null, string aResponseFormat = null, Model aModel = null)
		{
			var request = new TextToSpeechRequest { Input = aInput, Voice = aVoice, Speed = aSpeed, ResponseFormat = aResponseFormat, Model = aModel };
			return await HttpRequest(SpeechUrl, HttpMethod.Post, request);
		}

		public async Task SaveSpeechToFileAsync(string aInput, string aFilePath, string aVoice = null, double? aSpeed = null, string aResponseFormat = null, Model aModel = null)
		{
			using (var stream = await GetSpeechAsStreamAsync(aInput, aVoice, aSpeed, aResponseFormat, aModel))
			using (var file = File.Create(aFilePath))
			{
				await stream.CopyToAsync(file);
			}
		}
	}
}
