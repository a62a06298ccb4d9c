/*
 * A chat completion request. The copy constructor takes every setting of another request (or
 * none), so a conversation can build a fresh request per call. Null properties are left out of
 * the body; DashScope requests also ask for its message result format.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AIService.Chat
{
	public class ChatRequest : BaseRequest
	{
		[JsonProperty("messages")]
		public IList<ChatMessage> Messages { get; set; }

		[JsonProperty("n")]
		public int? NumChoicesPerMessage { get; set; }

		[JsonProperty("stream")]
		public bool Stream { get; set; }

		[JsonProperty("temperature")]
		public double? Temperature { get; set; }

		[JsonIgnore]
		public bool IsDashScopeAI { get; set; }

		/// <summary>
		/// DashScope answers with output.choices only when asked for the "message" format.
		/// </summary>
		[JsonProperty("result_format")]
		public string ResultFormat => IsDashScopeAI ? "message" : null;

		public ChatRequest(ChatRequest aBasedOn)
		{
			if (aBasedOn == null)
				return;
			Model = aBasedOn.Model;
			Messages = aBasedOn.Messages;
			NumChoicesPerMessage = aBasedOn.NumChoicesPerMessage;
			Stream = aBasedOn.Stream;
			Temperature = aBasedOn.Temperature;
			IsDashScopeAI = aBasedOn.IsDashScopeAI;
		}
	}
}
