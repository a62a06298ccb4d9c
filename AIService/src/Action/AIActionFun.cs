/*
 * Turns a JSON preset into a provider client and drives every action against it. The constructor
 * deserializes the preset into Configuration, picks a BaseAI subclass by ServiceName and, when a
 * database name is given, opens a SQLite vector store; all later calls share these three fields.
 * GetConversation assembles the prompt from role, command, history and stored question-answer
 * pairs under a token budget. ActionChat or ActionChatStream then send it either through the
 * provider's web API or, for models CheckIsAINow accepts, through a polled Connect process. Most
 * failures come back as error codes in small response objects rather than as exceptions.
 */
using AIService.Action;
using AIService.Chat;
using AIService.Embedding;
using AIService.Interface;
using AIService.Models;
using AIService.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace AIService.Action
{
    public class AIActionFun
    {
        /// <summary>
        /// Deserialized from the preset in the constructor; GetConversation reads its prompt
        /// settings and overwrites EmbeddedConversationList on every call.
        /// </summary>
        public AIActionConfiguration Configuration;
        /// <summary>
        /// Stays null when ServiceName matches none of the branches in the constructor.
        /// </summary>
        public BaseAI ServiceAIAPI;
        /// <summary>
        /// Null unless the preset names an embedding database; GetConversation and the
        /// knowledge-row methods check for that before using it.
        /// </summary>
        public BaseVectorData VectorData;
        /// <summary>
        /// RunIPCAsync stops polling once the accumulated process output contains this character.
        /// </summary>
        public readonly char EndMarker = '\u0001'; // Unicode character "Start of Heading" (SOH)
        /// <summary>
        /// Serializes AddSingleRow calls from concurrent AddKnowledgeRow requests; embeddings are
        /// fetched before the lock is taken.
        /// </summary>
        private readonly object LockAddRowObj = new object();

        /// <summary>
        /// The preset's keys follow the JsonProperty names in AIActionConfiguration; any exception
        /// during setup is caught here, leaving the fields after the failing step unassigned.
        /// </summary>
        public AIActionFun(JObject aConversationJSON)
        {
            try
            {
                Configuration = JsonConvert.DeserializeObject<AIActionConfiguration>(aConversationJSON.ToString());

                string serviceName = Configuration.ServiceName;
                string apiKey = Configuration.APIKey;
                string secret = Configuration.SecretKey;
                string model = Configuration.ModelName;

                // ServiceName is compared exactly with the enum member names, so the preset must
                // match their spelling and case, e.g. "OpenAI".
                if (serviceName == AIServerType.CustomAI.ToString())
                {
                    // custom login
                    LoginRequest loginRequest = Configuration.Login;
                    ServiceAIAPI = new CustomAI("http://localhost:5000", loginRequest);
                }
                else
                {
                    if (serviceName == AIServerType.OpenAI.ToString())
                    {
                        ServiceAIAPI = new OpenAI(apiKey);
                    }
                    else if (serviceName == AIServerType.AzureAI.ToString())
                    {
                        // Only Azure takes its embedding model from the preset (model_embedding);
                        // Google and Baidu use fixed Model values, and LocalAI passes an empty
                        // name.
                        ServiceAIAPI = new AzureAI(apiKey, Configuration.APIBase, model, Configuration.APIVersion);
                        ServiceAIAPI.EmbeddingInit(Configuration.ModelEmbedding);
                    }
                    else if (serviceName == AIServerType.GoogleAI.ToString())
                    {
                        ServiceAIAPI = new GoogleAI(apiKey, model);
                        ServiceAIAPI.EmbeddingInit(Model.Google_TextEmbedding);
                    }
                    else if (serviceName == AIServerType.DashScopeAI.ToString())
                    {
                        ServiceAIAPI = new DashScopeAI(apiKey);
                    }
                    else if (serviceName == AIServerType.BaiduAI.ToString())
                    {
                        // Baidu and SenseNova need both the key and the secret, wrapped together
                        // in APIAuthentication.
                        var auth = new APIAuthentication(apiKey, secret);
                        ServiceAIAPI = new BaiduAI(auth, model);
                        ServiceAIAPI.EmbeddingInit(Model.Baidu_TextEmbedding);
                    }
                    else if (serviceName == AIServerType.ZhipuAI.ToString())
                    {
                        ServiceAIAPI = new ZhipuAI(apiKey);
                    }
                    else if (serviceName == AIServerType.SenseNovaAI.ToString())
                    {
                        var auth = new APIAuthentication(apiKey, secret);
                        ServiceAIAPI = new SenseNovaAI(auth);
                    }
                    else if (serviceName == AIServerType.LocalAI.ToString())
                    {
                        ServiceAIAPI = new LocalAI(apiKey);
                        ServiceAIAPI.EmbeddingInit(string.Empty);
                    }
                }

                // set log path
                ServiceAIAPI?.SetLogPath(Configuration.LogPath);

                string embeddingDBName = Configuration.EmbeddingDBName;
                if (!string.IsNullOrEmpty(embeddingDBName))
                {
                    // Without a database name VectorData stays null, and prompts get no retrieved
                    // context.
                    VectorData = new SQLiteVectorData(embeddingDBName, 0.5);
                }
            }
            catch { }
        }

        /// <summary>
        /// Cancellation is checked before each chunk is handed on, so a chunk that arrives after
        /// cancel turns true is dropped. Breaking disposes the enumerator, which shuts the process
        /// down.
        /// </summary>
        public async Task StreamResponseFromRunIPCAsync(System.Action<string> aResultHandler, Func<bool> aDoCancel, Conversation aChat)
        {
            await foreach (string partialResult in RunIPCAsync(aChat))
            {
                if (aDoCancel())
                    break;
                aResultHandler(partialResult);
            }
        }

        /// <summary>
        /// Starts a Connect process with the flattened conversation and turns its growing output
        /// into a stream of new text only.
        /// </summary>
        public async IAsyncEnumerable<string> RunIPCAsync(Conversation aChat)
        {
            // create connect
            IConnect connect = new Connect();
            try
            {
                string assistantMessages = this.CombineMessageList(aChat);            
                connect.Startup(assistantMessages);
                string oldResult = string.Empty;

                // loop wait subsystem response result
                while (true)
                {
                    // GetOutAllStr returns everything produced so far, so only the part past
                    // oldResult is new: seeing "Hel" and then "Hello" yields "Hel" and then "lo".
                    string result = connect.GetOutAllStr();
                    if (!string.IsNullOrEmpty(result))
                    {
                        string newResult = result.Substring(oldResult.Length);
                        if (!string.IsNullOrEmpty(newResult))
                        {
                            yield return newResult;
                        }
                        oldResult = result;
                        // The chunk holding the end marker is yielded before the loop stops, so
                        // consumers receive the marker character too.
                        if (result.Contains(EndMarker))
                        {
                            break;
                        }
                    }
                    // Polls every 100 ms, including while the output is still empty. There is no
                    // timeout, so the loop runs until the marker arrives or the consumer stops
                    // enumerating.
                    await Task.Delay(100);
                }
            }
            finally
            {
                // Also runs when a consumer breaks out of await foreach, because disposing the
                // async enumerator executes this finally block.
                connect.Shutdown();
            }
        }

        /// <summary>
        /// Roles are dropped. Each message's content gets the extra "\r\n" plus AppendLine's
        /// newline, which leaves one blank line between messages.
        /// </summary>
        public string CombineMessageList(Conversation aChat)
        {
            // create assistant mode message list 
            var messageBuilder = new StringBuilder();
            foreach (ChatMessage message in aChat.Messages)
            {
                messageBuilder.AppendLine(message.Content + "\r\n");
            }
            return messageBuilder.ToString();
        }

        /// <summary>
        /// Waits for the whole reply. On failure Response is empty and ErrorCode holds the
        /// exception's "code" data entry, or its message when that entry is missing or empty; for
        /// example, "context_length_exceeded" thrown by GetConversation.
        /// </summary>
        public async Task<ActionChatResponse> ActionChat(string aCurrentMessage, List<ChatMessage> aHistoryMessageList)
        {
            try
            {
                Conversation chat = await GetConversation(aCurrentMessage, aHistoryMessageList);
                string response = await chat.GetResponseFromChatbotAsync();
                return new ActionChatResponse(response);
            }
            catch (Exception ex)
            {
                string errorCode = "";
                if (ex.Data.Contains("code"))
                {
                    errorCode = ex.Data["code"]?.ToString();
                }
                if (string.IsNullOrEmpty(errorCode))
                {
                    errorCode = ex.Message;
                }
                return new ActionChatResponse("", errorCode);
            }
        }

        /// <summary>
        /// Text reaches the caller only through aResultHandler. The returned Response is always
        /// empty, and ErrorCode follows the same rules as ActionChat.
        /// </summary>
        public async Task<ActionChatResponse> ActionChatStream(string aCurrentMessage, List<ChatMessage> aHistoryMessageList, System.Action<string> aResultHandler, Func<bool> aDoCancel)
        {
            try
            {
                Conversation chat = await GetConversation(aCurrentMessage, aHistoryMessageList);
                // Models that CheckIsAINow accepts run through the local Connect process instead
                // of an HTTP stream.
                if (BaseAI.CheckIsAINow(chat.Model))
                {
                    // run ai invoke stream response
                    await StreamResponseFromRunIPCAsync(
                    aResultHandler,
                    aDoCancel,
                    chat);
                }
                else
                {
                    // ai web api stream response
                    await chat.StreamResponseFromChatbotAsync(aResultHandler, aDoCancel);
                }
                return new ActionChatResponse("");
            }
            catch (Exception ex)
            {
                string errorCode = "";
                if (ex.Data.Contains("code"))
                {
                    errorCode = ex.Data["code"]?.ToString();
                }
                if (string.IsNullOrEmpty(errorCode))
                {
                    errorCode = ex.Message;
                }
                return new ActionChatResponse("", errorCode);
            }
        }

        /// <summary>
        /// Builds the request in this order: system role, command plus current input, history, then
        /// retrieved pairs. It keeps a running RequestToken total and checks it against two thirds
        /// of the model's maximum.
        /// </summary>
        public async Task<Conversation> GetConversation(string aCurrentMessage, List<ChatMessage> aHistoryMessageList)
        {
            Conversation chat = ServiceAIAPI.Chat.CreateConversation();
            chat.Model = Configuration.ModelName;
            chat.RequestParameters.Temperature = Configuration.Temperature;

            chat.RequestToken = 0;
            // Integer arithmetic: a 4096-token model gives 4096 * 2 / 3 = 2730. A result of 0
            // turns off the history and retrieval budget checks.
            int tokenLimit = ServiceAIAPI.CountMaxToken(chat.Model) * 2 / 3;

            // set role
            string role = Configuration.MessageRole;
            chat.RequestToken += GetTokenCount(role, chat.Model);
            chat.AppendSystemMessage(role);

            // set command
            string commandPrompt = Configuration.MessageCommand + "\r\n" + aCurrentMessage;
            chat.RequestToken += GetTokenCount(commandPrompt, chat.Model);
            chat.AppendUserInput(commandPrompt);

            // For LocalAI only, the request fails early when role and command alone exceed the
            // budget; ActionChat then reports the code set here.
            if (ServiceAIAPI.ServerType == AIServerType.LocalAI)
            {
                if (chat.RequestToken > tokenLimit)
                {
                    // create error
                    var exception = new HttpRequestException("messages is too long");
                    exception.Data["code"] = "context_length_exceeded";
                    throw exception;
                }
            }

            // set history messages
            if (aHistoryMessageList != null)
            {
                int historyInsertCount = 0;
                for (int i = 0; i < aHistoryMessageList.Count; i++)
                {
                    ChatMessage chatMessage = aHistoryMessageList[i];
                    // Stops at the first message that would overflow the budget, or once
                    // HistoryMessageCount messages have been added. With a count of 0, no history
                    // is added.
                    if ((tokenLimit != 0 && chat.RequestToken + GetTokenCount(chatMessage.Content, chat.Model) > tokenLimit) ||
                        historyInsertCount >= Configuration.HistoryMessageCount)
                        break;
                    chat.RequestToken += GetTokenCount(chatMessage.Content, chat.Model);
                    // Each message goes in right after the system message, which reverses the
                    // list's order: items [a, b] become system, b, a, current input.
                    chat.InsertMessage(1, chatMessage);
                    historyInsertCount++;
                }
            }

            // use embedding
            if (VectorData != null && VectorData.GetRowCount() > 0)
            {
                // Retrieval is skipped entirely when the history has already pushed the total past
                // the budget.
                if (tokenLimit == 0 || chat.RequestToken <= tokenLimit)
                {
                    string embeddingPrompt = Configuration.EmbeddingPrompt;
                    List<SearchResult> searchEmbedding = await SearchVector(aCurrentMessage);
                    if (searchEmbedding != null)
                    {
                        // Replaced on every call and filled only with the pairs actually inserted,
                        // so callers can see which stored answers shaped this prompt.
                        Configuration.EmbeddedConversationList = new List<SearchResult>();
                        for (int i = 0; i < searchEmbedding.Count; i++)
                        {
                            SearchResult result = searchEmbedding[i];
                            string resultPrompt = embeddingPrompt;

                            // if Completion is empty, remove second part prompt
                            if (string.IsNullOrEmpty(result.Completion))
                            {
                                // Expects embedding_prompt to hold two blocks separated by a blank
                                // line, with {1} in the second; e.g. "Q: {0}\n\nA: {1}" becomes
                                // "Q: {0}" for this result only. With any other number of blocks
                                // the template is kept as it is.
                                string[] parts = embeddingPrompt.Replace("\r\n", "\n").Split(new string[] { "\n\n" }, System.StringSplitOptions.None);
                                if (parts.Length == 2)
                                {
                                    resultPrompt = parts[0];
                                }
                            }

                            // build prompt
                            string prompt = string.Format(resultPrompt, result.Prompt, result.Completion);

                            // add token check
                            if (tokenLimit != 0 && chat.RequestToken + GetTokenCount(prompt, chat.Model) > tokenLimit)
                                break;

                            // insert to prompt
                            chat.RequestToken += GetTokenCount(prompt, chat.Model);
                            // Also inserted at index 1, so all retrieved pairs sit before the
                            // history: the first search result ends up next to the history and the
                            // last one right after the system message.
                            chat.InsertUserInput(1, prompt);

                            // add used data
                            Configuration.EmbeddedConversationList.Add(result);
                        }
                    }
                }
            }

            return chat;
        }

        /// <summary>
        /// Returns 0 when no service was created, so no text counts against the budget.
        /// </summary>
        public int GetTokenCount(string aMessage, string aModelName)
        {
            if (ServiceAIAPI == null)
                return 0;
            return ServiceAIAPI.GetTokenCount(aMessage, aModelName);
        }

        public async Task<float[]> GetEmbedding(string aMessage)
        {
            if (ServiceAIAPI == null)
                return null;
            return await ServiceAIAPI.GetEmbedding(aMessage);
        }

        /// <summary>
        /// aMessage is JSON for AddEmbedding, holding a prompt, a completion and a combine flag.
        /// Returns false when there is no store, when the exact pair already exists, or when no
        /// embedding comes back; errors map to ErrorCode as in ActionChat.
        /// </summary>
        public async Task<ActionEmbeddingResponse> AddKnowledgeRow(string aMessage)
        {
            ActionEmbeddingResponse falseResponse = new ActionEmbeddingResponse(false);
            try
            {
                if (VectorData == null)
                    return falseResponse;
                AddEmbedding row = JsonConvert.DeserializeObject<AddEmbedding>(aMessage);
                string prompt = row.Prompt;
                string completion = row.Completion;

                // check question and response has been exists in database
                if (VectorData.IsPromptAndCompletionExists(prompt, completion))
                    return falseResponse;

                // With Combine set, the vector covers question and answer; e.g. "Hi" and "Hello"
                // embed "Hi\r\nHello". The prompt and completion are still stored separately.
                string embeddingPrompt = (row.Combine) ? prompt + "\r\n" + completion : prompt;

                // get prompt embedding
                float[] promptEmbedding = await GetEmbedding(embeddingPrompt);
                lock (LockAddRowObj)
                {
                    if (promptEmbedding != null && promptEmbedding.Length > 0)
                    {
                        return new ActionEmbeddingResponse(VectorData.AddSingleRow(prompt, completion, promptEmbedding));
                    }
                }
            }
            catch (Exception ex) 
            {
                string errorCode = "";
                if (ex.Data.Contains("code"))
                {
                    errorCode = ex.Data["code"]?.ToString();
                }
                if (string.IsNullOrEmpty(errorCode))
                {
                    errorCode = ex.Message;
                }
                return new ActionEmbeddingResponse(false, errorCode);
            }
            return falseResponse;
        }

        public int GetKnowledgeRowCount()
        {
            // 0 when no store is configured.
            return VectorData?.GetRowCount() ?? 0;
        }

        /// <summary>
        /// False when no store is configured; otherwise returns what DeleteAllRows reports.
        /// </summary>
        public bool ClearKnowledgeTable()
        {
            // delete all data
            return VectorData?.DeleteAllRows() ?? false;
        }

        /// <summary>
        /// Fetches the aTopN nearest rows, then drops those below the store's SimilarityThreshold,
        /// so fewer than aTopN may return. Any failure, including a null VectorData, yields null,
        /// which GetConversation treats as no context.
        /// </summary>
        public async Task<List<SearchResult>> SearchVector(string aPrompt, int aTopN = 3)
        {
            // get prompt embedding
            try
            {
                float[] promptEmbedding = await ServiceAIAPI.GetEmbedding(aPrompt);
                var filterSearchResult = VectorData.Search(promptEmbedding, aTopN)
                    .Where(result => result.Similarity >= VectorData.SimilarityThreshold).ToList();
                return filterSearchResult;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Unlike the other actions, exceptions from the provider propagate to the caller.
        /// </summary>
        public async Task<string> GetImageBase64(string aPrompt)
        {
            return await ServiceAIAPI.GetImageBase64(aPrompt);
        }

        /// <summary>
        /// aResponseFormat is passed straight to the provider; errors map to ErrorCode as in
        /// ActionChat.
        /// </summary>
        public async Task<ActionChatResponse> TranscribeAudio(string aFilePath, string aResponseFormat)
        {
            try
            {
                var answer = await ServiceAIAPI.TranscribeAudioFile(aFilePath, aResponseFormat);
                return new ActionChatResponse(answer);
            }
            catch (Exception ex)
            {
                string errorCode = "";
                if (ex.Data.Contains("code"))
                {
                    errorCode = ex.Data["code"]?.ToString();
                }
                if (string.IsNullOrEmpty(errorCode))
                {
                    errorCode = ex.Message;
                }
                return new ActionChatResponse("", errorCode);
            }
        }

        /// <summary>
        /// Turns an ErrorCode returned by the methods above into a StatusType; GetOpenAIDetailID
        /// maps in the opposite direction.
        /// </summary>
        public StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            return ServiceAIAPI.GetOpenAIDetailsType(aErrorCode);
        }

        public string GetOpenAIDetailID(StatusType aStatusType)
        {
            return ServiceAIAPI.GetOpenAIDetailID(aStatusType);
        }
    }

    /// <summary>
    /// An empty ErrorCode means success; on failure Response is empty.
    /// </summary>
    public class ActionChatResponse
    {
        public string Response { get; set; }
        public string ErrorCode { get; set; }
        public ActionChatResponse(string aResponse = "", string aErrorCode = "")
        {
            Response = aResponse;
            ErrorCode = aErrorCode;
        }
    }

    /// <summary>
    /// Response is false both for a rejected row and for an error; only ErrorCode tells them apart,
    /// because it stays empty for a plain rejection.
    /// </summary>
    public class ActionEmbeddingResponse
    {
        public bool Response { get; set; }
        public string ErrorCode { get; set; }
        public ActionEmbeddingResponse(bool aResponse, string aErrorCode = "")
        {
            Response = aResponse;
            ErrorCode = aErrorCode;
        }
    }
}
