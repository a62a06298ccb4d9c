/*
 * The role of a chat message as its fixed wire text. The three roles are single shared instances,
 * so FromString hands back the same object and roles compare by reference; unknown text gives null.
 */
namespace AIService.Chat
{
	public class ChatMessageRole
	{
		string Value { get; set; }

		static public readonly ChatMessageRole System = new ChatMessageRole("system");
		static public readonly ChatMessageRole User = new ChatMessageRole("user");
		static public readonly ChatMessageRole Assistant = new ChatMessageRole("assistant");

		private ChatMessageRole(string aValue)
		{
			Value = aValue;
		}

		static public ChatMessageRole FromString(string aRoleName)
		{
			switch (aRoleName)
			{
				case "system":
					return System;
				case "user":
					return User;
				case "assistant":
					return Assistant;
				default:
					return null;
			}
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
