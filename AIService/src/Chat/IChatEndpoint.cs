/*
 * Exposes one member, CreateConversation, which ChatEndpoint implements by wrapping itself.
 */
namespace AIService.Chat
{
    public interface IChatEndpoint
    {
        Conversation CreateConversation();
    }
}
