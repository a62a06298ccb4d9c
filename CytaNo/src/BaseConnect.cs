/*
 * Exposes the AI chat, token-count and embedding functions to COM clients as one class. Startup
 * must run first, because every other call reads the global configuration and language that it
 * sets up. Each chat or AI call gets the conversation as a JSON string and parses it into a fresh
 * AIActionFun. Results go back as JSON-serialized ActionChatResponse objects, either returned
 * directly or pushed to an IActionStreamHandler. The synchronous entry points block on their
 * static async counterparts.
 */
using AIService;
using AIService.Action;
using AIService.Service;
using CytaNo.Function;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace CytaNo
{
    /// <summary>
    /// ClassInterfaceType.None with ComDefaultInterface means COM clients reach these members only
    /// through IBaseConnect.
    /// </summary>
    [ComVisible(true),
     ProgId("JalbetorAI.Base"),
     Guid("19089F34-8B82-4A9D-B214-2FF7286DF3CA"),
     ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IBaseConnect))]
    public class BaseConnect : IBaseConnect
    {
        public void Startup(int aOfficeType, int aVersion, nint aOfficeHwnd, int appLangID)
        {
            // Sets up the GlobalHelperBase state that the other methods depend on, such as
            // CurrentAIConfiguration and CurrentLang.
            GlobalHelperBase.InitializeGlobal(aOfficeType, aVersion, aOfficeHwnd, appLangID);
            // Replaces the process-wide protocol set used for HTTPS requests made through
            // ServicePointManager.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public string[] GetOllamaChatModelList()
        {
            // If no language is loaded yet, false is passed as the Chinese-language flag.
            return AIService.Service.LocalAI.GetChatModelNameList(GlobalHelperBase.CurrentLang?.IsChineseLangID ?? false).ToArray();
        }

        public bool CheckOllama(string aChatModelName, bool aCheckChat, bool aCheckEmbedding, bool aDownload, bool aShowSuccessHint)
        {
            return CheckOllamaMain(aChatModelName, aCheckChat, aCheckEmbedding, aDownload, aShowSuccessHint);
        }

        /// <summary>
        /// Returns false when Startup has not produced a configuration. Otherwise it switches the
        /// active provider to LocalAI before running the check.
        /// </summary>
        public static bool CheckOllamaMain(string aChatModelName, bool aCheckChat, bool aCheckEmbedding, bool aDownload, bool aShowSuccessHint)
        {
            if (GlobalHelperBase.CurrentAIConfiguration == null)
                return false;

            var index = GlobalHelperBase.CurrentAIConfiguration.GetServiceProviderIndex(AIService.AIServerType.LocalAI.ToString());
            // If no provider matches LocalAI, GetServiceProviderIndex returns -1 and the index
            // falls back to the first provider, 0.
            GlobalHelperBase.CurrentAIConfiguration.ServiceProviderIndex = (index == -1) ? 0 : index;

            // GetAwaiter().GetResult() blocks the calling thread until the check finishes and
            // rethrows any failure without wrapping it in an AggregateException.
            return GlobalHelperBase.CurrentAIConfiguration.CheckOllama(aCheckChat, aCheckEmbedding, aDownload, aShowSuccessHint, aChatModelName).GetAwaiter().GetResult();
        }

        public void CloseOllama()
        {
            LocalAI.CloseOllama();
        }

        public int GetTokenCount(string aConversationJSON, string aMessage, string aModelName)
        {
            return GetTokenCountMain(aConversationJSON, aMessage, aModelName);
        }

        public static int GetTokenCountMain(string aConversationJSON, string aMessage, string aModelName)
        {
            // JObject.Parse throws on malformed JSON, and that exception reaches the caller.
            var aiAction = new AIActionFun(JObject.Parse(aConversationJSON));             
            return aiAction.GetTokenCount(aMessage, aModelName);
        }

        public string GetModelList()
        {
            // Null when no configuration has been loaded.
            return GlobalHelperBase.CurrentAIConfiguration?.ModelListString;
        }

        public float[] GetEmbedding(string aConversationJSON, string aMessage)
        {
            return GetEmbeddingAsync(aConversationJSON, aMessage).GetAwaiter().GetResult();
        }

        public static async Task<float[]> GetEmbeddingAsync(string aConversationJSON, string aMessage)
        {
            var aiAction = new AIActionFun(JObject.Parse(aConversationJSON));            
            return await aiAction.GetEmbedding(aMessage);
        }

        public string ActionChat(string aConversationJSON, string aCurrentMessage)
        {
            return ActionChatAsync(aConversationJSON, aCurrentMessage).GetAwaiter().GetResult(); 
        }

        public static async Task<string> ActionChatAsync(string aConversationJSON, string aCurrentMessage)
        {
            var messageList = JObject.Parse(aConversationJSON);       
            var aiAction = new AIActionFun(messageList);            
            ActionChatResponse response = await aiAction.ActionChat(aCurrentMessage, null);

            // The raw error code is replaced with text from CurrentLang before the response is
            // serialized.
            response.ErrorCode = GlobalHelperBase.CurrentLang.GetAIErrorText(aiAction, response.ErrorCode);

            return  JsonConvert.SerializeObject(response);
        }

        public void ActionChatStream(string aConversationJSON, string aCurrentMessage, IActionStreamHandler handler)
        {            
            // Returns as soon as streaming starts. Results reach the handler from
            // ActionChatStreamAsync itself, while this continuation runs only when that task
            // faults and sends one response with empty content and the innermost exception message
            // as its error.
            ActionChatStreamAsync(aConversationJSON, aCurrentMessage, handler).ContinueWith(t =>
                handler.HandleResult(JsonConvert.SerializeObject(new ActionChatResponse("", t.Exception.GetBaseException().Message))),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public static async Task ActionChatStreamAsync(string aConversationJSON, string aCurrentMessage, IActionStreamHandler handler)
        {
            JObject messageList = JObject.Parse(aConversationJSON);  
            var aiAction = new AIActionFun(messageList);

            ActionChatResponse response = await aiAction.ActionChatStream(aCurrentMessage,
                null,
                (string receivedString) => {
                    // Each received chunk is sent as its own response with an empty error code.
                    var sc = new ActionChatResponse(receivedString, "");
                    handler.HandleResult(JsonConvert.SerializeObject(sc));
                },
                () => handler.DoCancel()
            );   

            // A stream ends with exactly one final message: either the localized error or a
            // response carrying aiAction.EndMarker, which lets the handler tell the end of the
            // stream apart from further chunks.
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                response.ErrorCode = GlobalHelperBase.CurrentLang.GetAIErrorText(aiAction, response.ErrorCode);
                string responseJSON = JsonConvert.SerializeObject(response);
                handler.HandleResult(responseJSON);
            }
            else
            {
                var sc = new ActionChatResponse(aiAction.EndMarker.ToString(), "");
                handler.HandleResult(JsonConvert.SerializeObject(sc));
            }
        }
    }
}
