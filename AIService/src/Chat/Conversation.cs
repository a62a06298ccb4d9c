/*
 * Keeps a chat message history and sends it to a chat endpoint, either for one full reply or for a
 * stream of reply pieces. Every send builds a fresh ChatRequest from RequestParameters with a
 * snapshot of the current messages, so later appends never change a request already built.
 * GetResponseFromChatbotAsync and the string streaming path append the assistant's reply to the
 * history and record MostRecentApiResult. The other streaming overloads all wrap
 * StreamResponseEnumerableFromChatbotAsync or StreamFullResponseEnumerableFromChatbotAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AIService.Models;

namespace AIService.Chat
{

    /// <summary>
    /// Used to hold a conversation with chatbot or chatGPT which provides the ability to get responses and continue to build up the message list.
    /// </summary>
    public class Conversation
    {
        /// <summary>
        /// What API Endpoint this conversation is connected to.
        /// </summary>
        private ChatEndpoint Endpoint;

        /// <summary>
        /// List of Chat Messages.  
        /// </summary>
        private List<ChatMessage> _Messages;

        /// <summary>
        /// Request parameters for future calls.  Temperature, max_results, etc can be set/changed via this object.
        /// </summary>
        public ChatRequest RequestParameters { get; private set; }

        /// <summary>
        /// Stores nothing of its own: it reads and writes the model name held in RequestParameters,
        /// so a change here applies to every later request.
        /// </summary>
        public Model Model { get { return RequestParameters.Model; } set { RequestParameters.Model = value; } }

        /// <summary>
        /// The most recent result returned by the API.
        /// </summary>
        public ChatResult MostRecentApiResult { get; private set; }

        /// <summary>
        ///     How many tokens to request back from the api.
        /// </summary>
        public int RequestToken { get; set; }

        /// <summary>
        /// The list of messages for the conversation.  This is initially empty.
        /// </summary>
        public IList<ChatMessage> Messages { get { return _Messages; } }

        /// <summary>
        /// Roughly estimates the number tokens used by the prompts. This is the sum of all prompt messages + 5 for
		///     formatting.
        /// </summary>
        public int PromptTokens
        {
            get
            {
                // Sums a per-message estimate over the whole history, system and assistant
                // messages included; for example, messages counted at 10 and 3 tokens give 15 + 8
                // = 23, and an empty history gives 0.
                var promptCount = 0;

                foreach (var m in _Messages)
                {
                    {
                        // The estimate uses only Content, so a message's role never changes the
                        // count.
                        promptCount += Endpoint.BaseAPI.GetTokenCount(m.Content, "") + 5;
                    }
                }

                return promptCount;
            }
        }

        /// <summary>
        /// When set to true (default) allows this conversation to automatically truncate earlier messages in the conversation when the max token limit is exceeded. 
        /// </summary>
        public bool AutoTruncateOnContextLengthExceeded { get; set; } = true; 


        #region Constructors

        /// <summary>
        ///    Used to construct a new conversation from an API Endpoint.
        /// </summary>
        /// <param name="aEndpoint">Defines which API Endpoint (version/model)</param>
        public Conversation(ChatEndpoint aEndpoint, Model aModel = null, ChatRequest aDefaultChatRequestArgs = null, bool aCopyMessages = false)
        {
            // Any Messages in the passed arguments become this conversation's history only when
            // aCopyMessages is true.
            this.RequestParameters = new ChatRequest(aDefaultChatRequestArgs);

            if (aModel != null)
                this.RequestParameters.Model = aModel;

            // The cast needs the runtime Messages object to be a List<ChatMessage>; any other
            // IList implementation makes the constructor throw InvalidCastException.
            if (aCopyMessages && (RequestParameters.Messages != null))
                this._Messages = (List<ChatMessage>)this.RequestParameters.Messages;
            else
                this._Messages = new List<ChatMessage>(); // Default to empty list.

            this.Endpoint = aEndpoint;

            // These two values are forced after the caller's arguments are applied, so a default
            // request cannot turn on streaming or ask for several choices here.
            RequestParameters.NumChoicesPerMessage = null;

            RequestParameters.Stream = false;

            // The flag is set only for this server type and is never cleared, so it holds for
            // every request this conversation builds.
            if (Endpoint.BaseAPI.ServerType == AIServerType.DashScopeAI)
                RequestParameters.IsDashScopeAI = true;
        }


        #endregion

        #region Methods


        /// <summary>
        /// Event intended to allow last minute changes to the message list (e.g. summarization) when truncation is needed.
        /// </summary>
        public event EventHandler<List<ChatMessage>> OnTruncationNeeded;

        /// <summary>
        /// Adds a message.
        /// </summary>
        /// <param name="aMessage"></param>
        public void AppendMessage(ChatMessage aMessage)
        {
            _Messages.Add(aMessage);
        }

        /// <summary>
        /// Adds a message defined by a role and a text.
        /// </summary>
        /// 
        /// <param name="aRole"></param>
        /// <param name="aText"></param>
        public void AppendMessage(ChatMessageRole aRole, string aText)
        {
            AppendMessage(new ChatMessage(aRole, aText));
        }

        public void AppendUserInput(string aText)
        {
            AppendMessage(new ChatMessage(ChatMessageRole.User, aText));
        }

        public void AppendSystemMessage(string aContent)
        {
            AppendMessage(new ChatMessage(ChatMessageRole.System, aContent));
        }

        public void AppendExampleChatbotOutput(string aContent)
        {
            AppendMessage(new ChatMessage(ChatMessageRole.Assistant, aContent));
        }



        /// <summary>
        /// Inserts a message at the given index.
        /// </summary>
        /// 
        /// <param name="index"></param>
        /// <param name="aMessage"></param>
        public void InsertMessage(int index, ChatMessage aMessage)
        {
            // Index equal to Count appends at the end; anything outside 0..Count is ignored
            // without an error, so with 3 messages index 3 appends while index 4 or -1 does
            // nothing.
            if (index >= 0 && index <= _Messages.Count)
            {
                _Messages.Insert(index, aMessage);
            }
        }

        public void InsertMessage(int index, ChatMessageRole aRole, string aText)
        {
            InsertMessage(index, new ChatMessage(aRole, aText));

        }


        public void InsertUserInput(int index, string aText)
        {
            InsertMessage(index, new ChatMessage(ChatMessageRole.User, aText));
        }

        public void InsertSystemMessage(int index, string aContent)
        {
            InsertMessage(index, new ChatMessage(ChatMessageRole.System, aContent));
        }

        public void InsertExampleChatbotOutput(int index, string aContent)
        {
            InsertMessage(index, new ChatMessage(ChatMessageRole.Assistant, aContent));
        }


        /// <summary>
        /// Returns the raw result without touching the history or MostRecentApiResult, so the
        /// caller must append any reply it wants to keep.
        /// </summary>
        public async Task<ChatResult> GetFullResponseFromChatbotAsync()
        {
            try
            {
                // ToList sends a copy of the history, so messages appended while the call is
                // pending are not part of this request.
                var cr = new ChatRequest(this.RequestParameters) { Messages = _Messages.ToList() };

                var result = await this.Endpoint.CreateChatCompletionAsync(cr);
                return result;
            }
            catch (HttpRequestException h_ex)
            {
                throw h_ex;
            }
        }


        /// <summary>
        /// Gets the response from the chatbot and adds it to the messages list.
        /// </summary>
        public async Task<string> GetResponseFromChatbotAsync()
        {
            try
            {
                var cr = new ChatRequest(this.RequestParameters) { Messages = _Messages.ToList() };

                var result = await this.Endpoint.CreateChatCompletionAsync(cr);

                // Recorded before the choices are checked, so a result with no choices still
                // replaces the previous one.
                this.MostRecentApiResult = result;

                // Only the first choice is kept; extra choices are dropped.
                if (result.Choices != null && result.Choices.Count > 0)
                {
                    var newMessage = result.Choices[0].Message;

                    // The reply joins the history here, so the next call sends it as context.
                    AppendMessage(newMessage);

                    return newMessage.Content;
                }
            }
            catch (HttpRequestException h_ex)
            {
                throw h_ex;
            }


            // Reached when the result has no choices; nothing is appended in that case.
            return null;
        }


        /// <summary>
        /// *** Deprecated.  Be sure any references to method are renamed to GetResponseFromChatbotAsync(); ***
        /// </summary>
        [Obsolete("Conversation.GetResponseFromChatbot() has been renamed to GetResponseFromChatbotAsync to follow .NET naming guidelines.  Please update any references to GetResponseFromChatbotAsync().  This alias will be removed in a future version.")]
        public Task<string> GetResponseFromChatbot()
        {
            // Same behaviour as GetResponseFromChatbotAsync, kept under the old name.
            return GetResponseFromChatbotAsync();
        }

        /// <summary>
        /// Streams a the response from the chatbot, calling aResultHandler for each response received, with the full response appended as a chatbot message at the end.
        /// 
        /// You can cancel the streaming at any time by returning true from aDoCancel.
        /// </summary>
        /// <param name="aResultHandler">Called when a response is received.  (for outside token counting, etc)</param>
        /// <param name="aDoCancel">Return true at any time to cancel the stream.</param>
        public async Task StreamResponseFromChatbotAsync(Action<string> aResultHandler, Func<bool> aDoCancel)
        {

            await foreach (string res in StreamResponseEnumerableFromChatbotAsync())
            {
                // aDoCancel is checked before each piece reaches the handler, so the piece that
                // arrives on cancel is never delivered. Breaking out disposes the inner iterator
                // before its loop ends, so a cancelled reply is not appended to the history.
                if (aDoCancel())
                    break;

                // Work-around for gpt-4o to avoid a connection receive error on Windows Forms.
                if ((string)this.Model == Model.GPT4_O.ModelID)
                    await Task.Delay(1);

                // Pieces arrive in stream order; each is one non-empty fragment, not the text so
                // far.
                aResultHandler(res);
            }


        }

        /// <summary>
        /// Streams a the response from the chatbot, calling aResultHandler for each response received, with the full response appended as a chatbot message at the end.
        /// 
        /// </summary>
        /// <param name="aResultHandler">Called when a response is received.  (for outside token counting, etc)</param>
        public async Task StreamResponseFromChatbotAsync(Action<string> aResultHandler)
        {

            await foreach (string res in StreamResponseEnumerableFromChatbotAsync())
                aResultHandler(res);


        }


        public async Task StreamResponseFromChatbotAsync(Action<int, string> aResultHandler)
        {
            // Counts only the pieces handed to the handler, starting at 0; chunks with no text do
            // not use up an index.
            var index = 0;
            await foreach (string res in StreamResponseEnumerableFromChatbotAsync())
                aResultHandler(index++, res);


        }


        public async Task StreamResponseFromChatbotAsync(Action<ChatResult> aResultHandler)
        {

            // Hands over every result unfiltered, including chunks with no text, and leaves the
            // history and MostRecentApiResult unchanged.
            await foreach (ChatResult res in StreamFullResponseEnumerableFromChatbotAsync())
                aResultHandler(res);
        }


        public async IAsyncEnumerable<ChatResult> StreamFullResponseEnumerableFromChatbotAsync()
        {
            // As an async iterator, this body runs only when enumeration starts, so the snapshot
            // holds the messages present at that moment, not when the method was called.
            var request = new ChatRequest(this.RequestParameters) { Messages = _Messages.ToList() };

            IAsyncEnumerable<ChatResult> stream;

            try
            {
                stream = this.Endpoint.StreamChatEnumerableAsync(request);
            }
            catch (HttpRequestException h_ex)
            {
                throw h_ex;
            }

            // Turns a null stream into an error at the start of enumeration instead of a
            // NullReferenceException in the loop below.
            if (stream == null)
                throw new Exception("Stream is null");

            await foreach (var res in stream)
                yield return res;
        }



        public async IAsyncEnumerable<string> StreamResponseEnumerableFromChatbotAsync()
        {
            // Collects every fragment so the whole reply can be stored as one message once the
            // stream ends.
            var responseStringBuilder = new StringBuilder();

            // Stays null until some chunk names a role; if none ever does, the reply is streamed
            // but never added to the history.
            ChatMessageRole responseRole = null;

            // Like the other paths, this snapshot is taken on first enumeration, after any
            // messages the caller appended before iterating.
            var request = new ChatRequest(this.RequestParameters) { Messages = _Messages.ToList() };

            IAsyncEnumerable<ChatResult> stream;

            try
            {
                stream = this.Endpoint.StreamChatEnumerableAsync(request);
            }
            catch (HttpRequestException h_ex)
            {
                throw h_ex;
            }

            if (stream == null)
                throw new Exception("Stream is null");

            // Stream Chat and append immediate reply to the messages list
            await foreach (var res in stream)
            {
                // Streaming chunks normally carry a Delta in the first choice; the Message branch
                // below covers chunks that carry a whole Message instead.
                if (res != null && res.Choices?.FirstOrDefault()?.Delta != null)
                {
                    var delta = res.Choices.FirstOrDefault().Delta;

                    // A role usually comes on one chunk only, so it is captured whenever present
                    // and kept for the rest of the stream.
                    if (delta.Role != null)
                        responseRole = delta.RoleValue;

                    string deltaContent = delta.Content;

                    // Empty or null fragments are skipped for both the builder and the caller, but
                    // their role and result are still recorded.
                    if (!string.IsNullOrEmpty(deltaContent))
                    {
                        responseStringBuilder.Append(deltaContent);
                        yield return deltaContent;
                    }
                }
                else if (res != null && res.Choices?.FirstOrDefault()?.Message != null)
                {
                    // DashScopeAI does not use Delta responses.
                    var message = res.Choices.FirstOrDefault().Message;

                    if (message.Role != null)
                        responseRole = message.RoleValue;

                    string deltaContent = message.Content;

                    if (!string.IsNullOrEmpty(deltaContent))
                    {
                        responseStringBuilder.Append(deltaContent);
                        yield return deltaContent;
                    }
                }
                    
                // Runs for every chunk, including ones with no usable choice or a null result, so
                // after the stream this holds the last chunk received, not a merged reply.
                this.MostRecentApiResult = res;
            }

            // Once the stream is complete, add the full message to the conversation
            if (responseRole != null)
                AppendMessage(responseRole, responseStringBuilder.ToString());

        }


        #endregion

    } // end class
} // end namespace
