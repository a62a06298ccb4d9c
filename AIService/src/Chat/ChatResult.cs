/*
 * Maps a chat answer: full replies carry a Message in each choice, streamed chunks a Delta.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AIService.Chat
{
	public class ChatResult : APIResultBase
	{
		[JsonProperty("choices")]
		public List<ChatChoice> Choices { get; set; }
	}

	public class ChatChoice
	{
		[JsonProperty("index")]
		public int Index { get; set; }

		[JsonProperty("message")]
		public ChatMessage Message { get; set; }

		[JsonProperty("delta")]
		public ChatMessage Delta { get; set; }
	}
}
