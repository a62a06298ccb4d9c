/*
 * Uploads audio as a multipart form and returns the text answer in the requested format, either
 * transcribed in its own language or translated to English. A service may set
 * TranscriptionUrlFormat to send to its own deployment, with the endpoint path filled into {0}.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using AIService.Service;

namespace AIService.Audio
{
	public class TranscriptionEndpoint : EndpointBase, ITranscriptionEndpoint
	{
		private readonly bool IsTranslation;

		protected override string Endpoint => IsTranslation ? "audio/translations" : "audio/transcriptions";

		/// <summary>
		/// 转录URL格式
		/// </summary>
		public string TranscriptionUrlFormat { get; set; }

		protected string TranscriptionUrl => TranscriptionUrlFormat == default ? default : string.Format(TranscriptionUrlFormat, Endpoint);

		internal TranscriptionEndpoint(BaseAI aBaseAPI, bool aIsTranslation) : base(aBaseAPI)
		{
			IsTranslation = aIsTranslation;
		}

		/// <summary>
		/// Translations are always English, so the language is sent only for transcriptions.
		/// </summary>
		public async Task<string> GetAsFormatAsync(Stream aAudioStream, string aFileName, string aResponseFormat, string aLanguage = null, string aPrompt = null)
		{
			var content = new MultipartFormDataContent();
			content.Add(new StreamContent(aAudioStream), "file", aFileName);
			content.Add(new StringContent("whisper-1"), "model");
			if (!string.IsNullOrEmpty(aResponseFormat))
				content.Add(new StringContent(aResponseFormat), "response_format");
			if (!IsTranslation && !string.IsNullOrEmpty(aLanguage))
				content.Add(new StringContent(aLanguage), "language");
			if (!string.IsNullOrEmpty(aPrompt))
				content.Add(new StringContent(aPrompt), "prompt");
			return await HttpGetContent(TranscriptionUrl, HttpMethod.Post, content);
		}
	}
}
