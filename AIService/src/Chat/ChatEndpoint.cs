/*
 * Sends chat requests through the base class's HTTP POST, whole or streamed. The endpoint path is
 * chosen from the server type and placed into the service's APIUrlFormat; each service's
 * conversion hooks reshape the request and answer on the way.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AIService.Service;

namespace AIService.Chat
{
	public class ChatEndpoint : EndpointBase, IChatEndpoint
	{
		protected override string Endpoint
		{
			get
			{
				// Any server type not listed gets an empty path.
				switch (BaseAPI.ServerType)
				{
					case AIServerType.OpenAI:
					case AIServerType.AzureAI:
					case AIServerType.ZhipuAI:
					case AIServerType.CustomAI:
					case AIServerType.LocalAI:
						return "chat/completions";
					case AIServerType.DashScopeAI:
						return "services/aigc/text-generation/generation";
					case AIServerType.BaiduAI:
						return "chat";
					case AIServerType.SenseNovaAI:
						return "chat-completions";
					case AIServerType.GoogleAI:
						return "generateContent";
					default:
						return string.Empty;
				}
			}
		}

		internal ChatEndpoint(BaseAI aBaseAPI) : base(aBaseAPI)
		{
		}

		public Conversation CreateConversation()
		{
			return new Conversation(this);
		}

		public async Task<ChatResult> CreateChatCompletionAsync(ChatRequest aRequest)
		{
			return await base.HttpPost<ChatResult>(aPostData: aRequest);
		}

		/// <summary>
		/// Posts a copy of the request with Stream set, so the service hooks see a streamed request.
		/// </summary>
		public IAsyncEnumerable<ChatResult> StreamChatEnumerableAsync(ChatRequest aRequest)
		{
			return HttpStreamingRequest<ChatResult>(Url, HttpMethod.Post, new ChatRequest(aRequest) { Stream = true });
		}
	}
}
