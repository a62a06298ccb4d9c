/*
 * One chat message: the role travels as its text under "role", the text under "content".
 * RoleValue reads the role back as a ChatMessageRole and is not serialized.
 */
using Newtonsoft.Json;

namespace AIService.Chat
{
	public class ChatMessage
	{
		[JsonProperty("role")]
		public string Role { get; set; }

		[JsonProperty("content")]
		public string Content { get; set; }

		[JsonIgnore]
		public ChatMessageRole RoleValue => ChatMessageRole.FromString(Role);

		public ChatMessage() { }

		public ChatMessage(ChatMessageRole aRole, string aContent)
		{
			Role = aRole?.ToString();
			Content = aContent;
		}
	}
}
