/*
 * Works with a local Ollama install in two ways. As a BaseAI service, it takes its base address
 * from the stored APIKey value. Through static helpers, it finds, starts, stops and queries the
 * Ollama executables by way of cmd.exe. The helpers chain together: model listing calls RunOllama,
 * which locates the install through OLLAMA_HOME or PATH, starts the app if its processes are
 * missing, and then parses the output of ollama list. CheckOllama combines these into an
 * OllamaResult naming any chat or embedding model still to pull, and PullOllamaModel runs a
 * visible pull and re-lists models to confirm it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AIService.Chat;
using AIService.Embedding;
using AIService.Models;
using static AIService.Service.LocalAI;

namespace AIService.Service
{
    public class LocalAI : BaseAI
    {

        //Reference documents
        //https://ollama.github.io/ollama-java/apidocs/index.html
        public LocalAI(APIAuthentication apiKeys) : base(apiKeys)
        {
            ServerType = AIServerType.LocalAI;
            APIVersion = "v1";
            // The value held as APIKey is used as the server's base address, and the same value is
            // also sent as the Bearer token below.
            APIUrlFormat = apiKeys.APIKey + "/{0}/{1}";
        }
        public override void EmbeddingInit(string aModelEmbedding)
        {
            // Embeddings go to the fixed /api/embeddings path on the same base address rather than
            // through the versioned format, so the model argument is not used.
            Embeddings.EmbeddingUrlFormat = Auth.APIKey + "/api/embeddings";
        }
        public override int CountMaxToken(string aModelName)
        {
            // Every local model gets the same 6000-token limit.
            return 6000;
        }
        public override void ConfigureHttpClientAuthentication(HttpClient aClient, object aPostData, bool aStreaming = false)
        {
            aClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Auth.APIKey);
        }
        public override async Task<float[]> GetEmbedding(string aPrompt)
        {
            // Always uses the Nomic embedding model from GetEmbeddingModel.
            return await Embeddings.GetEmbeddingsAsync(LocalAI.GetEmbeddingModel, new string[] { aPrompt });
        }

        /// <summary>
        /// Matches whole error codes exactly, so text that merely contains a code falls to Unknown.
        /// rate_limit_exceeded and insufficient_quota both map to QuotaExceeded, and "404" maps to
        /// InvalidRequest.
        /// </summary>
        public override StatusType GetOpenAIDetailsType(string aErrorCode)
        {
            switch (aErrorCode)
            {
                case "invalid_api_key":
                    return StatusType.InvalidAPIKey;

                case "model_not_found":
                    return StatusType.ModelNotFound;

                case "context_length_exceeded":
                    return StatusType.TokenTooLong;

                case "rate_limit_exceeded":
                case "insufficient_quota":
                    return StatusType.QuotaExceeded;

                case "404":
                    return StatusType.InvalidRequest;
                default:
                    return StatusType.Unknown;
            }
        }
        /// <summary>
        /// Only embedding bodies change: the first element of the input array becomes a single
        /// prompt string and the rest are dropped, e.g. input ["a","b"] becomes prompt "a". An
        /// empty or non-array input is left as it is.
        /// </summary>
        public override void ConvertPostData(ref string aJsonContent, ref string aContentType, object aPostData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonContent);
                if (aPostData is EmbeddingRequest)
                {
                    if (jsonObject["input"] is JArray inputJson && inputJson.Count > 0)
                    {
                        string inputString = inputJson.First.ToString();
                        jsonObject.Remove("input");
                        jsonObject["prompt"] = inputString;
                    }
                }
                aJsonContent = jsonObject.ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wraps the single embedding vector in a one-element data list at index 0, matching the
        /// single prompt that ConvertPostData sends.
        /// </summary>
        public override void ConvertResult(ref string aJsonContent, object aPostData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(aJsonContent);
                if (aPostData is EmbeddingRequest)
                {
                    JArray jsonEmbedding = jsonObject["embedding"] as JArray;
                    JObject newElement = new JObject() { ["object"] = "embedding", ["index"] = 0, ["embedding"] = jsonEmbedding };
                    JArray newJsonArray = new JArray() { newElement };
                    jsonObject.RemoveAll();
                    jsonObject["object"] = "list";
                    jsonObject["data"] = newJsonArray;
                }
                aJsonContent = jsonObject.ToString();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Written after each command in ExecuteCommand so the cmd.exe session ends and ReadToEnd
        /// can return.
        /// </summary>
        public static readonly string Exit = "exit";
        /// <summary>
        /// Process checks and kills use these file names without the extension.
        /// </summary>
        public static readonly string OllamaApp = "ollama app.exe";
        public static readonly string OllamaMainApp = "ollama.exe";
        public static readonly string OllamaServerApp = "ollama_llama_server.exe";
        public static readonly string OllamaList = "ollama list";
        public static readonly string OllamaVersion = "client version";
        /// <summary>
        /// {0} takes a model name that PullOllamaModel validates first.
        /// </summary>
        public static readonly string OllamaPullModel = "ollama pull {0}";
        public static readonly string OllamaRemoveModel = "ollama rm {0}";
        public static readonly string OllamaRunModel = "ollama run {0}";
        public static readonly string OllamaDownloadUrl = "https://ollama.com/download/OllamaSetup.exe";

        /// <summary>
        /// Holds the captured standard output and standard error of one ExecuteCommand run.
        /// </summary>
        public class CommandResult
        {
            public string Output { get; set; }
            public string Error { get; set; }
        }
        public class OllamaResult
        {
            public bool IsInstalled { get; set; }
            public string ChatModel { get; set; }
            public string EmbeddingModel { get; set; }
            /// <summary>
            /// True only when Ollama is installed and neither name is set; a non-empty ChatModel or
            /// EmbeddingModel names a model that still has to be pulled.
            /// </summary>
            public bool IsSuccessful => IsInstalled && string.IsNullOrEmpty(ChatModel) && string.IsNullOrEmpty(EmbeddingModel);
            /// <summary>
            /// Starts in the passing state; CheckOllama only clears IsInstalled or fills in missing
            /// model names.
            /// </summary>
            public OllamaResult()
            {
                IsInstalled = true;
                ChatModel = string.Empty;
                EmbeddingModel = string.Empty;
            }
        }

        /// <summary>
        /// Its ModelID is the name CheckOllama looks for in the installed list.
        /// </summary>
        public static Model GetEmbeddingModel => Model.Nomic_TextEmbedding;
        public static Model GetEmbeddingModelName => GetEmbeddingModel.ModelID;

        /// <summary>
        /// Returns false when no install is found. Returns true at once if the app and main
        /// processes are already running. Otherwise it starts the app executable without waiting,
        /// so true means launched, not ready.
        /// </summary>
        public static bool RunOllama()
        {
            //Check
            if (!CheckOllamaInstalled())
            {
                return false;
            }
            else if (CheckOllamaRunning())
            {
                return true;
            }

            //Run app
            ProcessStartInfo processStartInfo = new ProcessStartInfo(GetOllamaInstallPath()) { UseShellExecute = false };
            Process.Start(processStartInfo);
            return true;
        }
        /// <summary>
        /// Kills the tray app, the main executable and the model server in that order; does nothing
        /// when no install is found.
        /// </summary>
        public static void CloseOllama()
        {
            //Check
            if (!CheckOllamaInstalled())
            {
                return;
            }

            //Find existing processes
            CloseProcesses(OllamaApp);
            CloseProcesses(OllamaMainApp);
            CloseProcesses(OllamaServerApp);
        }
        /// <summary>
        /// Kills every process with the given name and waits for each one to exit; an exception on
        /// one process is ignored and the loop moves on to the next.
        /// </summary>
        public static void CloseProcesses(string aPath)
        {
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(aPath));
            foreach (var process in processes)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// True when at least one process with that name exists.
        /// </summary>
        public static bool CheckProcesses(string aPath)
        {
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(aPath));
            return processes.Any();
        }

        public static async Task<bool> PullOllamaModel(string aModelName, string aMessage = "")
        {
            // Rejects empty names and any name with a character outside letters, digits and . _ :
            // / -, so nothing else is placed into the shell command.
            if (string.IsNullOrEmpty(aModelName) || !Regex.IsMatch(aModelName, @"^[A-Za-z0-9._:/\-]+$"))
            {
                return false;
            }
            string command = string.Format(OllamaPullModel, aModelName);
            // ExecuteVisibleCommand awaits nothing, so this task completes only after the pull
            // window's process exits; success is then judged by whether the name appears in ollama
            // list.
            await Task.Run(() => { ExecuteVisibleCommand(command, aMessage); });
            await Task.Delay(100);
            return CheckOllamaModel(aModelName);
        }

        /// <summary>
        /// Compares against the full list, embedding models included, in which :latest has already
        /// been stripped, e.g. qwen:latest in the list matches qwen.
        /// </summary>
        public static bool CheckOllamaModel(string aModelName)
        {
            //Check Ollama list
            HashSet<string> modelNameList = GetModelNameList(false);
            return modelNameList.Contains(aModelName);
        }

        //Search user install directory
        public static string GetOllamaInstallPath()
        {
            try
            {
                //https://github.com/ollama/ollama/blob/main/docs/faq.md#how-can-i-use-ollama-with-visual-studio-code
                //Check Ollama environment variable
                string pathToCheck = Environment.GetEnvironmentVariable("OLLAMA_HOME");
                // OLLAMA_HOME wins if that folder holds ollama app.exe; otherwise machine PATH
                // entries are searched before user PATH entries, and the first folder containing
                // the app is returned.
                if (!string.IsNullOrEmpty(pathToCheck) && File.Exists(GetOllamaAppPath(pathToCheck)))
                {
                    return GetOllamaAppPath(pathToCheck);
                }

                //Check PATH variables
                string pathVariable = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) + ";" + Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);
                if (!string.IsNullOrEmpty(pathVariable))
                {
                    foreach (string path in pathVariable.Split(';'))
                    {
                        if (!string.IsNullOrEmpty(path) && File.Exists(GetOllamaAppPath(path)))
                        {
                            return GetOllamaAppPath(path);
                        }
                    }
                }
            }
            catch
            {
            }

            // Empty means not installed; an exception during the search also ends here.
            return string.Empty;
        }
        public static string GetOllamaAppPath(string aPath)
        {
            // The result is the folder plus ollama app.exe, e.g. C:\x gives C:\x\ollama app.exe.
            return Path.Combine(aPath, OllamaApp);
        }
        /// <summary>
        /// Adds each name as a Model owned by LocalAI; an exception stops the adding but keeps the
        /// entries already added.
        /// </summary>
        public static void GetChatModelList(ObservableCollection<Model> aModelList, bool aIsChineseLangID)
        {
            try
            {
                foreach (string item in GetChatModelNameList(aIsChineseLangID))
                {
                    Model newModel = new Model(item) { OwnedBy = AIServerType.LocalAI.ToString() };
                    aModelList.Add(newModel);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Starts from built-in suggestions chosen by language, one for Chinese and three
        /// otherwise, then adds installed non-embedding models. The set keeps an installed model
        /// with the same ID as a suggestion only once.
        /// </summary>
        public static HashSet<string> GetChatModelNameList(bool aIsChineseLangID)
        {
            HashSet<string> modelNameList = null;
            if (aIsChineseLangID)
            {
                modelNameList = new HashSet<string>() { Model.Local_7B.ModelID };
            }
            else
            {
                modelNameList = new HashSet<string>() { Model.Local_llama3.ModelID, Model.Local_mistral.ModelID, Model.Local_gemma.ModelID };
            }

            foreach (string item in GetModelNameList(true))
            {
                modelNameList.Add(item);
            }

            return modelNameList;
        }
        /// <summary>
        /// Starts Ollama if needed, then parses the output of ollama list. Lines are split on
        /// newlines and columns on tabs, with blank pieces dropped. Only rows with exactly four
        /// columns count, and the NAME header row is skipped. Returns an empty set if Ollama is not
        /// installed or anything throws.
        /// </summary>
        public static HashSet<string> GetModelNameList(bool aSkipEmbed)
        {
            HashSet<string> modelNameList = new HashSet<string>();
            try
            {
                if (RunOllama())
                {
                    string result = ExecuteCommand(OllamaList).Output;
                    string[] resultLines = result.Split('\n');
                    foreach (string resultLine in resultLines)
                    {
                        if (!string.IsNullOrWhiteSpace(resultLine))
                        {
                            // e.g. a row qwen:latest, id, size, modified, separated by tabs, gives
                            // four columns and the name qwen once :latest is removed; shell prompt
                            // and banner lines do not give four columns.
                            string[] columns = resultLine.Split('\t').Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                            if (columns.Length == 4)
                            {
                                string modelName = columns[0];
                                if (!modelName.StartsWith("NAME"))
                                {
                                    // With aSkipEmbed, names containing embed or all-minilm are
                                    // left out.
                                    if (!aSkipEmbed || (!modelName.Contains("embed") && !modelName.Contains("all-minilm"))) //Skip check embed
                                    {
                                        modelName = modelName.Replace(":latest", "").Trim(); //Remove :latest from qwen:latest
                                        modelNameList.Add(modelName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return modelNameList;
        }
        /// <summary>
        /// Runs the command inside a hidden cmd.exe session fed through standard input, followed by
        /// exit. It returns all standard output and error, so the output also holds the shell's own
        /// lines besides the command's.
        /// </summary>
        public static CommandResult ExecuteCommand(string aCommand)
        {
            //Create process
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                // PATH is rebuilt from the machine and user values so that an install added to
                // PATH after this process started can still be found.
                process.StartInfo.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) + ";" + Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);
                process.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                process.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;
                process.Start();

                //Execute command
                using (StreamWriter writer = process.StandardInput)
                {
                    // Disposing the writer after exit closes input, so the shell quits and both
                    // streams reach their end.
                    writer.WriteLine(aCommand);
                    writer.WriteLine(Exit);
                }

                //Read result
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();

                //Clean
                process.WaitForExit();

                return new CommandResult() { Output = output, Error = error };
            }
        }

        /// <summary>
        /// Opens a visible console window that runs the command with /c, so the window closes when
        /// the command finishes.
        /// </summary>
        public static async void ExecuteVisibleCommand(string aCommand, string aMessage = "")
        {
            //Create process
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "cmd.exe";

                process.StartInfo.CreateNoWindow = false; //Shows the command prompt window
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) + ";" + Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);

                //Execute command
                if (string.IsNullOrEmpty(aMessage))
                {
                    process.StartInfo.Arguments = "/c " + aCommand;
                }
                else
                {
                    // Prefixes each ^ & | < > in the message with the cmd escape ^, e.g. a&b is
                    // echoed as a&b instead of being split into a second command.
                    string safeMessage = Regex.Replace(aMessage, @"[\^&|<>]", "^$0");
                    // echo. prints a blank line between the message and the command's own output.
                    process.StartInfo.Arguments = "/c echo " + safeMessage + " & echo. & " + aCommand; //Shows a message before execution
                }
                process.Start();

                //Clean
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The list is fetched once up front, which also starts Ollama if it is installed, and is
        /// reused for both the chat check and the embedding check.
        /// </summary>
        public static OllamaResult CheckOllama(string aModelName, bool aCheckChat, bool aCheckEmbedding)
        {
            //Check results
            OllamaResult ollamaResult = new OllamaResult();

            //Get Ollama list
            HashSet<string> modelNameList = GetModelNameList(false);

            //Check model
            if (CheckIsAINow(aModelName))
            {
                // When CheckIsAINow holds for the name, the chat model is never reported missing,
                // and the install is checked only when embeddings are checked.
                if (aCheckEmbedding) //Embedding just needs Ollama
                {
                    if (!CheckOllamaInstalled())
                    {
                        ollamaResult.IsInstalled = false;
                    }
                }
                ollamaResult.ChatModel = string.Empty;
            }
            else
            {
                // For any other name the install is always checked, and with aCheckChat the exact
                // name must be in the list, e.g. qwen passes when ollama list shows qwen:latest.
                if (!CheckOllamaInstalled())
                {
                    ollamaResult.IsInstalled = false;
                }
                if (aCheckChat)
                {
                    if (!modelNameList.Contains(aModelName))
                    {
                        ollamaResult.ChatModel = aModelName;
                    }
                }
            }

            //Check embedding model
            if (aCheckEmbedding)
            {
                // Independent of the branch above, the embedding model is reported whenever its ID
                // is absent from the list.
                if (!modelNameList.Contains(GetEmbeddingModelName))
                {
                    ollamaResult.EmbeddingModel = GetEmbeddingModelName;
                }
            }

            return ollamaResult;
        }
        public static bool CheckOllamaInstalled()
        {
            return !string.IsNullOrEmpty(GetOllamaInstallPath());
        }
        public static bool CheckOllamaRunning()
        {
            if (!CheckOllamaInstalled())
            {
                return false;
            }
            // Running means both the app process and the main executable process exist; the model
            // server process is not required.
            return CheckProcesses(OllamaApp) && CheckProcesses(OllamaMainApp);
        }
        public static bool CheckOllamaExpired()
        {
            // True once the current local time is past a fixed cutoff.
            return DateTime.Now > new DateTime(2024, 9, 1);
        }
    }
}
