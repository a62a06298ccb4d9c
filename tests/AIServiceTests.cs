// AIService jobs and provider rules, run through AIActionFun against the local LLM stand-in (stubs/LLMService).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AIService;
using AIService.Action;
using AIService.Chat;
using AIService.Embedding;
using AIService.Images;
using AIService.Models;
using AIService.Service;
using LLMService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

public sealed class LLMServiceFixture : IDisposable
{
    public LLMServer Server { get; }
    public string Folder { get; } = Directory.CreateTempSubdirectory("aiservice-tests-").FullName;

    public LLMServiceFixture()
    {
        // Binding to port 0 lets the OS pick a free port. The probe reads that port and is
        // stopped, so the server can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The server is told which models it serves, in this order, and
        // Models_ListsWhatTheServerServes expects exactly gpt-4o then gpt-3.5-turbo.
        Server = new LLMServer(port, Model.GPT4_O, Model.ChatGPT_Turbo).Start();
    }

    public void Dispose()
    {
        Server.Dispose();
        // Any failure to delete the folder is swallowed, so disposal never fails the run.
        try { Directory.Delete(Folder, true); } catch { }
    }
}

public class AIServiceTests : IClassFixture<LLMServiceFixture>
{
    const string Role = "You are terse.", Command = "Answer the mail.", Secret = "0123456789abcdef0123456789abcdef";
    readonly LLMServiceFixture fx;

    public AIServiceTests(LLMServiceFixture aFixture) => fx = aFixture;

    /// <summary>
    /// The model used per service when a test names none. AzureAI gets a deployment name instead of
    /// a model id.
    /// </summary>
    static readonly Dictionary<string, string> ChatModels = new()
    {
        ["OpenAI"] = Model.ChatGPT_Turbo, ["AzureAI"] = "chat-deployment", ["DashScopeAI"] = Model.Qwen_Max, ["BaiduAI"] = Model.Ernie35_Preview,
        ["ZhipuAI"] = Model.Glm4, ["SenseNovaAI"] = Model.SenseChat_5, ["GoogleAI"] = Model.Google_Gemini15, ["LocalAI"] = Model.Local_llama3,
        ["CustomAI"] = Model.ChatGPT_Turbo,
    };

    /// <summary>
    /// Builds the preset as the add-in does (provider settings merged with the action's settings and its knowledge store),
    /// then points a provider whose host is fixed in its code at the stand-in through the public URL format setters.
    /// </summary>
    AIActionFun Fun(string aService, string aKey = "key", string aModel = null, string aDB = null)
    {
        // LocalAI receives the server's base URL where every other service gets a key. aKey
        // defaults to "key", and tests pass LLMServer.BadKey to provoke a rejection.
        var config = new JObject { ["service_name"] = aService, ["api_key"] = aService == "LocalAI" ? fx.Server.BaseUrl : aKey, ["model_name"] = aModel ?? ChatModels[aService] };
        if (aService is "BaiduAI" or "SenseNovaAI")
            config["secret_key"] = Secret;
        // For CustomAI the key travels as the login password.
        if (aService == "CustomAI")
            config["login"] = new JObject { ["username"] = "user", ["password"] = aKey };
        if (aService == "AzureAI")
        {
            config["model_embedding"] = "embedding-deployment";
            config["api_base"] = fx.Server.BaseUrl;
            config["api_version"] = "2024-02-01";
        }
        // Values go in as strings where the add-in stores them so (temperature, stream).
        // history_message_count 4 is what caps the six messages in the history test.
        var action = new JObject { ["message_role"] = Role, ["message_command"] = Command, ["api_temperature"] = "0.2", ["stream"] = bool.TrueString, ["history_message_count"] = 4 };
        // A knowledge store is set up only when a test names one, inside the fixture folder.
        // embedding_prompt shapes each found pair as Question/Answer text, which the knowledge
        // tests compare against.
        if (aDB != null)
        {
            action["embedding_DB_name"] = Path.Combine(fx.Folder, aDB);
            action["embedding_prompt"] = "Question: {0}\n\nAnswer: {1}";
        }
        // The preset starts as a copy of the provider settings and the action keys are written
        // over it, so an action key with the same name wins.
        var preset = new JObject(config);
        foreach (var item in action)
            preset[item.Key] = item.Value;
        // Every provider logs into the shared fixture folder, where
        // Chat_EachProviderConvertsRequestAndAnswer reads log.txt.
        preset["log_path"] = fx.Folder;

        var fun = new AIActionFun(preset);
        var ai = fun.ServiceAIAPI;
        ai.APIUrlFormat = Regex.Replace(ai.APIUrlFormat, "^https?://[^/]+", fx.Server.BaseUrl);
        // Providers without an embedding URL leave it null and are skipped. This pattern matches
        // only https, so an http format is left as it is.
        if (ai.Embeddings.EmbeddingUrlFormat != null)
            ai.Embeddings.EmbeddingUrlFormat = Regex.Replace(ai.Embeddings.EmbeddingUrlFormat, "^https://[^/]+", fx.Server.BaseUrl);
        // Baidu's token host is a literal in its code, so the key itself is put in its token cache as the access token.
        if (ai is BaiduAI)
            typeof(BaiduAI).GetField("AuthToken", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new BaiduAI.AccessTokenResponse { AccessToken = aKey, ExpiresIn = 2592000, Auth = ai.Auth });
        // The custom server's login URL is fixed in its code; its token cache holds a token the server has since revoked.
        if (ai is CustomAI)
        {
            typeof(CustomAI).GetField("LoginUrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ai, fx.Server.BaseUrl + "/api/login");
            typeof(CustomAI).GetField("AuthToken", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new TokenResponse { Token = LLMServer.BadKey, Expires = DateTime.UtcNow.AddHours(1) });
        }
        return fun;
    }

    static string Reply(bool aMerged, string aInput) => aMerged
        ? $"Reply to 1 message(s): {Role}\r\n{Command}\r\n{aInput}"
        : $"Reply to 2 message(s): {Command}\r\n{aInput}";

    // Each provider with whether its conversion merges the system message into the user's.
    public static TheoryData<string, bool> ChatProviders => new()
    {
        { "OpenAI", false }, { "AzureAI", false }, { "DashScopeAI", false }, { "BaiduAI", true },
        { "SenseNovaAI", false }, { "GoogleAI", true }, { "LocalAI", false }, { "CustomAI", false },
    };

    [Theory]
    [MemberData(nameof(ChatProviders))]
    public async Task Chat_EachProviderConvertsRequestAndAnswer(string aService, bool aMergesSystemIntoUser)
    {
        // The log is shared by all tests using the fixture, so the lines already there are counted
        // first and only the lines this request adds are checked.
        string log = Path.Combine(fx.Folder, "log.txt");
        int logged = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

        var result = await Fun(aService).ActionChat("Hello", null);

        // An empty ErrorCode marks success.
        Assert.Equal("", result.ErrorCode);
        Assert.Equal(Reply(aMergesSystemIntoUser, "Hello"), result.Response);
        string request = string.Join("\n", File.ReadAllLines(log).Skip(logged));
        Assert.Contains("Request: ", request);
        Assert.Contains("Hello", request);
    }

    [Theory]
    [MemberData(nameof(ChatProviders))]
    public async Task StreamedChat_EachProviderHandsOverItsChunks(string aService, bool aMergesSystemIntoUser)
    {
        var chunks = new List<string>();

        // The cancel callback always answers false. More than one chunk shows the reply came in
        // pieces, and their concatenation must equal the unstreamed reply.
        var result = await Fun(aService).ActionChatStream("Hello there", null, chunks.Add, () => false);

        Assert.Equal("", result.ErrorCode);
        Assert.True(chunks.Count > 1);
        Assert.Equal(Reply(aMergesSystemIntoUser, "Hello there"), string.Concat(chunks));
    }

    [Fact]
    public async Task GoogleAI_BlockedCandidateComesBackAsAChoiceWithoutText()
    {
        var chat = await Fun("GoogleAI").GetConversation(LLMServer.Unsafe, null);

        Assert.Null(await chat.GetResponseFromChatbotAsync());
        Assert.Null(Assert.Single(chat.MostRecentApiResult.Choices).Message.Content);
    }

    [Fact]
    public async Task StreamedChat_StopsHandingOverOnCancel()
    {
        var chunks = new List<string>();

        // The cancel check turns true once two chunks are in, so no third word chunk is handed
        // over, and the result still counts as success.
        var result = await Fun("OpenAI").ActionChatStream("Hello", null, chunks.Add, () => chunks.Count == 2);

        Assert.Equal("", result.ErrorCode);
        Assert.Equal(new[] { "Reply ", "to " }, chunks);
    }

    [Fact]
    public void TokenCount_UsesCl100k()
    {
        // cl100k splits "hello world" into two tokens, "hello" and " world".
        Assert.Equal(2, Fun("OpenAI").GetTokenCount("hello world", Model.ChatGPT_Turbo));
    }

    /// <summary>
    /// ZhipuAI appears here though not in ChatProviders, and CustomAI is left out.
    /// </summary>
    [Theory]
    [InlineData("OpenAI")]
    [InlineData("AzureAI")]
    [InlineData("DashScopeAI")]
    [InlineData("BaiduAI")]
    [InlineData("ZhipuAI")]
    [InlineData("SenseNovaAI")]
    [InlineData("GoogleAI")]
    [InlineData("LocalAI")]
    public async Task Embedding_EachProviderReturnsTheServersVector(string aService)
    {
        const string text = "The quick brown fox";

        // LLMServer.Embed gives the vector the server sends for the text, so each provider must
        // hand it back unchanged in value and order.
        Assert.Equal(LLMServer.Embed(text), await Fun(aService).GetEmbedding(text));
    }

    [Fact]
    public async Task KnowledgeRows_AreAddedOnceCountedAndCleared()
    {
        var fun = Fun("OpenAI", aDB: "rows.db");
        // combine is a field beyond prompt and completion. The duplicate case sends this same JSON
        // twice.
        const string row = "{\"prompt\":\"How do I reset my password?\",\"completion\":\"Open Settings and choose Reset.\",\"combine\":true}";

        Assert.True((await fun.AddKnowledgeRow(row)).Response);
        // A second add of the same row is refused without error: Response is false, ErrorCode is
        // empty, and only 2 rows are counted after a different row is added.
        var again = await fun.AddKnowledgeRow(row);
        Assert.True((await fun.AddKnowledgeRow("{\"prompt\":\"Where is the office?\",\"completion\":\"At the harbour.\"}")).Response);

        Assert.False(again.Response);
        Assert.Equal("", again.ErrorCode);
        Assert.Equal(2, fun.GetKnowledgeRowCount());
        Assert.True(fun.ClearKnowledgeTable());
        Assert.Equal(0, fun.GetKnowledgeRowCount());
    }

    [Fact]
    public void KnowledgeStore_OpensUnderAPlainFileName()
    {
        // A bare relative name puts the database in the current working directory, not the fixture
        // folder, so the finally block deletes it. The GUID keeps the name unique.
        string plain = $"plain-{Guid.NewGuid():N}.db";
        try
        {
            // A one-element vector is enough for the store to accept a row.
            Assert.True(new SQLiteVectorData(plain).AddSingleRow("Hi", "Hello", new float[] { 1 }));
            Assert.True(File.Exists(plain));
        }
        finally { File.Delete(plain); }
    }

    [Fact]
    public async Task KnowledgeRow_WithABadKeyReportsTheErrorCode()
    {
        var result = await Fun("OpenAI", LLMServer.BadKey, aDB: "refused.db").AddKnowledgeRow("{\"prompt\":\"Hi\",\"completion\":\"Hello\"}");

        Assert.False(result.Response);
        Assert.Equal("invalid_api_key", result.ErrorCode);
    }

    [Fact]
    public async Task Models_ListsWhatTheServerServes()
    {
        var models = await Fun("OpenAI").ServiceAIAPI.Models.GetModelsAsync();

        // The order is the one the fixture gave the server, and OwnedBy is OpenAI for both.
        Assert.Equal(new[] { "gpt-4o", "gpt-3.5-turbo" }, models.Select(m => m.ModelID));
        Assert.All(models, m => Assert.Equal("OpenAI", m.OwnedBy));
    }

    [Fact]
    public async Task Chat_PicksUpTheStoredPairCloseToTheInput()
    {
        var fun = Fun("OpenAI", aDB: "pairs.db");
        await fun.AddKnowledgeRow("{\"prompt\":\"How do I reset my password?\",\"completion\":\"Open Settings and choose Reset.\"}");
        await fun.AddKnowledgeRow("{\"prompt\":\"Where is the office?\",\"completion\":\"At the harbour.\"}");

        // The input is close to the first stored prompt only.
        var result = await fun.ActionChat("how can I reset my password", null);

        // Exactly one pair is picked, the password one; the harbour pair is not.
        Assert.Equal("How do I reset my password?", Assert.Single(fun.Configuration.EmbeddedConversationList).Prompt);
        // Three messages reach the server: the role, the picked pair, and the command with the
        // input.
        Assert.Equal($"Reply to 3 message(s): {Command}\r\nhow can I reset my password", result.Response);
    }

    [Fact]
    public async Task Chat_KeepsTheAnswerOfAPairFoundAfterOneWithoutAnswer()
    {
        var fun = Fun("OpenAI", aDB: "partial.db");
        // A pair with an empty completion is stored first, then a near-identical pair that has an
        // answer.
        await fun.AddKnowledgeRow("{\"prompt\":\"How can I reset my password?\",\"completion\":\"\"}");
        await fun.AddKnowledgeRow("{\"prompt\":\"How do I reset my password?\",\"completion\":\"Open Settings and choose Reset.\"}");

        var chat = await fun.GetConversation("how can I reset my password", null);

        // Expected order: the role, the answered pair formatted by embedding_prompt, the
        // unanswered pair as its question alone, then the command with the input. The
        // second-stored pair keeps its answer even though it is found together with the first.
        Assert.Equal(new[] { Role, "Question: How do I reset my password?\n\nAnswer: Open Settings and choose Reset.", "Question: How can I reset my password?", Command + "\r\nhow can I reset my password" },
            chat.Messages.Select(m => m.Content));
    }

    [Fact]
    public async Task History_IsCappedAtItsCountAndPutBeforeTheInputNewestLast()
    {
        // Six messages, m1 to m6, alternating user and assistant.
        var history = Enumerable.Range(1, 6).Select(i => new ChatMessage(i % 2 == 1 ? ChatMessageRole.User : ChatMessageRole.Assistant, "m" + i)).ToList();

        var chat = await Fun("OpenAI").GetConversation("Hello", history);

        // With history_message_count 4, only m1 to m4 are kept and they come out reversed. The
        // list is thus read as newest first, and m1, the newest, sits right before the input.
        Assert.Equal(new[] { Role, "m4", "m3", "m2", "m1", Command + "\r\nHello" }, chat.Messages.Select(m => m.Content));
    }

    [Fact]
    public async Task Image_ComesBackAsBase64Png()
    {
        var png = Convert.FromBase64String(await Fun("OpenAI").GetImageBase64("a red fox"));

        // 137 80 78 71 are the first four bytes of the PNG signature. Bytes 16 to 19 hold the IHDR
        // width, big-endian, which must be 1024.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
        Assert.Equal(1024, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);

        // The request's size, quality and format read back from its JSON as written.
        var request = new ImageGenerationRequest("a red fox", Model.DALLE3);
        // The JSON is populated into a request built without size, quality or format, so the
        // asserted values can only come from what was serialized.
        JsonConvert.PopulateObject(JsonConvert.SerializeObject(new ImageGenerationRequest("a red fox", Model.DALLE3, ImageSize._1024, ImageQuality.HighDefinition, ImageResponseFormat.B64_json)), request);
        Assert.Equal(new[] { "1024x1024", "hd", "b64_json" }, new[] { request.Size.ToString(), request.Quality.ToString(), request.ResponseFormat.ToString() });
    }

    [Fact]
    public async Task SpeechFile_IsWrittenUnderTheNameAsMp3()
    {
        await Fun("OpenAI").ServiceAIAPI.GenerateSpeechFile("Hello", fx.Folder, "reply");

        var audio = File.ReadAllBytes(Path.Combine(fx.Folder, "reply.mp3"));
        Assert.Equal("RIFF", Encoding.ASCII.GetString(audio, 0, 4));
        Assert.Equal(44 + 5 * 1600 * 2, audio.Length);
    }

    [Fact]
    public async Task Transcription_ReturnsTheSpokenText()
    {
        var fun = Fun("OpenAI");
        await fun.ServiceAIAPI.GenerateSpeechFile("Meet at 10.", fx.Folder, "memo");

        var result = await fun.TranscribeAudio(Path.Combine(fx.Folder, "memo.mp3"), "text");

        Assert.Equal("", result.ErrorCode);
        Assert.Equal("Meet at 10.", result.Response);
    }

    [Fact]
    public async Task AINow_StreamsTheConnectOutputUpToItsEndMarker()
    {
        // Local_AINow is a model object, so its ModelID string is passed.
        var fun = Fun("LocalAI", aModel: Model.Local_AINow.ModelID);
        // Thirty joined repeats make a 299-character input, which comes back in more than one
        // chunk.
        var input = string.Join(" ", Enumerable.Repeat("Hi there.", 30));
        var chunks = new List<string>();

        var result = await fun.ActionChatStream(input, null, chunks.Add, () => false);

        Assert.Equal("", result.ErrorCode);
        Assert.True(chunks.Count > 1);
        // The whole conversation, flattened by CombineMessageList and trimmed, is expected back
        // followed by EndMarker as the stream's last text.
        Assert.Equal(fun.CombineMessageList(await fun.GetConversation(input, null)).Trim() + fun.EndMarker, string.Concat(chunks));
    }

    /// <summary>
    /// Each listed provider gets LLMServer.BadKey; BaiduAI, LocalAI and CustomAI have no case here.
    /// </summary>
    [Theory]
    [InlineData("OpenAI", StatusType.InvalidAPIKey)]
    [InlineData("AzureAI", StatusType.InvalidAPIKey)]
    [InlineData("DashScopeAI", StatusType.InvalidAPIKey)]
    [InlineData("ZhipuAI", StatusType.InvalidAPIKey)]
    [InlineData("SenseNovaAI", StatusType.InvalidAPIKey)]
    [InlineData("GoogleAI", StatusType.InvalidAPIKey)]
    public async Task BadKey_ErrorCodeMapsToStatus(string aService, StatusType aExpected)
    {
        var fun = Fun(aService, LLMServer.BadKey);

        var result = await fun.ActionChat("Hello", null);

        // A rejected chat leaves Response empty and carries the server's code in ErrorCode, which
        // GetOpenAIDetailsType maps to a status.
        Assert.Equal("", result.Response);
        Assert.NotEqual("", result.ErrorCode);
        Assert.Equal(aExpected, fun.GetOpenAIDetailsType(result.ErrorCode));
    }

    [Fact]
    public async Task LocalAI_RefusesAPromptOverItsContextLength()
    {
        var fun = Fun("LocalAI");

        // 5000 repeats of "word " make 25000 characters, more than the local model accepts.
        var result = await fun.ActionChat(string.Concat(Enumerable.Repeat("word ", 5000)), null);

        Assert.Equal("context_length_exceeded", result.ErrorCode);
        // The code context_length_exceeded maps to TokenTooLong.
        Assert.Equal(StatusType.TokenTooLong, fun.GetOpenAIDetailsType(result.ErrorCode));
    }
}
