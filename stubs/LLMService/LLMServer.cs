// Stand-in for the LLM providers' servers (OpenAI, Azure OpenAI, Ollama, DashScope, Baidu, Zhipu, SenseNova, Google,
// and the custom server's login): an HttpListener on 127.0.0.1 that tells providers apart by path and headers and answers
// in each one's wire shapes. Replies are computed from the request; a key (or token issuer) equal to BadKey gets the
// provider's bad-key error, and a Google chat whose text holds Unsafe gets a candidate blocked for safety.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LLMService;

public sealed class LLMServer : IDisposable
{
    public const string BadKey = "bad-key", Unsafe = "unsafe-text";
    enum P { OpenAI, Azure, Ollama, DashScope, Baidu, Zhipu, SenseNova, Google, Custom }
    static readonly (Regex Re, P P)[] Routes =
    {
        (new(@"^/openai/deployments/(?<m>[^/]+)/(?<k>.+)$"), P.Azure),
        (new(@"^/api/v1/services/(?<k>aigc/text-generation/generation|embeddings/text-embedding/text-embedding)$"), P.DashScope),
        (new(@"^/rpc/2\.0/ai_custom/v1/wenxinworkshop/(?<k>chat|embeddings)/(?<m>[^/]+)$"), P.Baidu),
        (new(@"^/oauth/2\.0/(?<k>token)$"), P.Baidu),
        (new(@"^/api/(?<k>login)$"), P.Custom),
        (new(@"^/api/paas/v4/(?<k>.+)$"), P.Zhipu),
        (new(@"^/v1/llm/(?<k>.+)$"), P.SenseNova),
        (new(@"^/v1beta/models/(?<m>[^/:]+):(?<k>\w+)$"), P.Google),
        (new(@"^/api/(?<k>embeddings)$"), P.Ollama),
        (new(@"^/v1/(?<k>.+)$"), P.OpenAI),
    };
    readonly HttpListener listener = new();
    readonly string[] models;

    public string BaseUrl { get; }

    /// <summary>Listens on http://127.0.0.1:port/; models are what GET /v1/models lists.</summary>
    public LLMServer(int port, params string[] models)
    {
        this.models = models;
        BaseUrl = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(BaseUrl + "/");
    }

    public LLMServer Start()
    {
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        });
        return this;
    }

    public void Stop() { if (listener.IsListening) listener.Stop(); }

    public void Dispose() { Stop(); listener.Close(); }

    async Task Handle(HttpListenerContext ctx)
    {
        var res = ctx.Response;
        try { await Route(ctx.Request, res); }
        catch (Exception e) { try { await Send(res, 500, Obj(("error", Obj(("message", e.Message))))); } catch { } }
        finally { try { res.Close(); } catch { } }
    }

    async Task Route(HttpListenerRequest req, HttpListenerResponse res)
    {
        var path = req.Url.AbsolutePath;
        var auth = req.Headers["Authorization"];
        string bearer = auth != null && auth.StartsWith("Bearer ") ? auth[7..] : null;
        var route = Routes.Select(r => (r.P, M: r.Re.Match(path))).FirstOrDefault(r => r.M.Success);
        if (route.M == null) { await Send(res, 404, Obj(("error", Obj(("message", "Not found: " + path))))); return; }
        var p = route.P == P.OpenAI && bearer != null && bearer.StartsWith("http") ? P.Ollama : route.P;
        string rawKind = route.M.Groups["k"].Value, pathModel = route.M.Groups["m"].Success ? route.M.Groups["m"].Value : null;
        var kind = rawKind switch
        {
            "chat/completions" or "aigc/text-generation/generation" or "chat" or "chat-completions" or "generateContent" or "streamGenerateContent" => "chat",
            "embeddings" or "embeddings/text-embedding/text-embedding" or "batchEmbedContents" => "embed",
            "models" or "images/generations" or "audio/speech" or "audio/transcriptions" or "audio/translations" or "token" or "login" => rawKind,
            _ => null,
        };
        if (kind == null) { await Fail(res, p, 404, "not_found", "Unknown endpoint " + path); return; }
        using var ms = new MemoryStream();
        await req.InputStream.CopyToAsync(ms);
        var raw = ms.ToArray();
        if (kind == "token") { await BaiduToken(res, Encoding.UTF8.GetString(raw)); return; }
        if (kind == "login") { await CustomLogin(res, raw); return; }

        string key = p switch
        {
            P.Azure => req.Headers["api-key"],
            P.Google => req.Headers["x-goog-api-key"] ?? req.QueryString["key"],
            P.Baidu => req.QueryString["access_token"],
            P.SenseNova => JwtIssuer(bearer),
            P.Ollama => "none",
            _ => bearer,
        };
        if (string.IsNullOrEmpty(key) || key == BadKey)
        {
            var (status, code, msg) = p switch
            {
                P.OpenAI => (401, "invalid_api_key", "Incorrect API key provided."),
                P.Azure => (401, "401", "Access denied due to invalid subscription key or wrong API endpoint."),
                P.DashScope => (401, "InvalidApiKey", "Invalid API-key provided."),
                P.Baidu => (200, "110", "Access token invalid or no longer valid"),
                P.Zhipu => (401, "1000", "Authentication failed."),
                P.SenseNova => (401, "16", "invalid api key"),
                _ => (400, "INVALID_ARGUMENT", "API key not valid. Please pass a valid API key."),
            };
            await Fail(res, p, status, code, msg);
            return;
        }
        if (p == P.Azure && req.QueryString["api-version"] == null) { await Fail(res, p, 404, "404", "Resource not found"); return; }
        if (kind == "audio/transcriptions" || kind == "audio/translations") { await Transcribe(res, p, raw, req.ContentType ?? "", kind.EndsWith("translations")); return; }
        if (kind == "models") { await Send(res, 200, Obj(("object", "list"), ("data", new JsonArray(models.Select(m => (JsonNode)Obj(("id", m), ("object", "model"), ("created", 0), ("owned_by", p.ToString()))).ToArray())))); return; }

        JsonNode body;
        try { body = JsonNode.Parse(raw); } catch (JsonException e) { await Fail(res, p, 400, "invalid_request_error", "Invalid JSON body: " + e.Message); return; }
        string model = pathModel ?? (string)body["model"];
        if (model == null && kind is "chat" or "embed" && p is P.OpenAI or P.Zhipu or P.SenseNova or P.DashScope or P.Ollama) { await Fail(res, p, 400, "invalid_request_error", "you must provide a model parameter"); return; }
        if (kind == "chat") await Chat(req, res, p, body, model, rawKind == "streamGenerateContent");
        else if (kind == "embed") await Embeddings(res, p, body, model);
        else if (kind == "images/generations") await Image(res, p, body);
        else await Speech(res, p, body);
    }

    async Task Chat(HttpListenerRequest req, HttpListenerResponse res, P p, JsonNode body, string model, bool googleStream)
    {
        var list = (p switch { P.DashScope => body["input"]?["messages"], P.Google => body["contents"], _ => body["messages"] }) as JsonArray;
        var msgs = list?.Select(m => (Role: (string)m["role"], Text: p == P.Google
            ? string.Concat((m["parts"] as JsonArray ?? new JsonArray()).Select(t => (string)t["text"])) : (string)m["content"])).ToList();
        if (msgs == null || msgs.Count == 0 || msgs.Any(m => m.Role == null || m.Text == null)) { await Fail(res, p, 400, "invalid_request_error", "messages must be a non-empty list of role and content"); return; }
        if (p == P.Google && msgs.Any(m => m.Role != "user" && m.Role != "model")) { await Fail(res, p, 400, "INVALID_ARGUMENT", "Please use a valid role: user, model."); return; }
        if (p == P.Baidu && (msgs.Count % 2 == 0 || msgs.Where((m, i) => m.Role != (i % 2 == 0 ? "user" : "assistant")).Any())) { await Fail(res, p, 200, "336006", "the length of messages must be an odd number"); return; }

        // The reply only echoes the message count and the last message; for example, two messages
        // ending in "hi" give "Reply to 2 message(s): hi". No model runs, and fields such as
        // temperature or max_tokens are ignored, unlike on the real providers.
        string reply = $"Reply to {msgs.Count} message(s): {msgs[^1].Text}";
        bool stream = p switch { P.DashScope => req.Headers["X-DashScope-SSE"] == "enable", P.Google => googleStream, _ => (bool?)body["stream"] == true };
        bool dsMessage = (string)body["parameters"]?["result_format"] == "message", dsIncremental = (bool?)body["parameters"]?["incremental_output"] == true;
        JsonObject DashScopeOutput(string text, bool last) => dsMessage
            ? Obj(("choices", Arr(Obj(("finish_reason", last ? "stop" : "null"), ("message", Obj(("role", "assistant"), ("content", text)))))))
            : Obj(("text", text), ("finish_reason", last ? "stop" : "null"));
        JsonObject Answer(string text, bool delta, bool last, int i) => p switch
        {
            P.DashScope => Obj(("output", DashScopeOutput(text, last)), ("request_id", Guid.NewGuid().ToString())),
            P.Baidu => Obj(("id", "as-" + i), ("object", "chat.completion"), ("created", Now), ("sentence_id", i), ("is_end", last), ("result", text), ("need_clear_history", false)),
            P.SenseNova => Obj(("data", Obj(("choices", Arr(Obj(("index", 0), ("role", "assistant"), (delta ? "delta" : "message", text), ("finish_reason", last ? "stop" : "")))))), ("status", Obj(("code", 0), ("message", "ok")))),
            P.Google => Obj(("candidates", Arr(Obj(("content", Obj(("parts", Arr(Obj(("text", text)))), ("role", "model"))), ("finishReason", last ? "STOP" : null), ("index", 0))))),
            _ => Obj(("id", "chatcmpl-" + i), ("object", delta ? "chat.completion.chunk" : "chat.completion"), ("created", Now), ("model", model),
                ("choices", Arr(Obj(("index", 0), (delta ? "delta" : "message", text == null ? Obj() : i == 0 || !delta ? Obj(("role", "assistant"), ("content", text)) : Obj(("content", text))), ("finish_reason", last ? "stop" : null))))),
        };
        if (p == P.Google && msgs.Any(m => m.Text.Contains(Unsafe)))
        {
            var blocked = Obj(("candidates", Arr(Obj(("finishReason", "SAFETY"), ("index", 0), ("safetyRatings", Arr(Obj(("category", "HARM_CATEGORY_DANGEROUS_CONTENT"), ("probability", "HIGH"))))))));
            if (stream) { res.ContentType = "application/json"; await Write(res, "[" + blocked.ToJsonString() + "]"); } else await Send(res, 200, blocked);
            return;
        }
        if (!stream) { await Send(res, 200, Answer(reply, false, true, 0)); return; }

        var pieces = Regex.Matches(reply, @"\S+\s*|\s+").Select(m => m.Value).ToList();
        res.ContentType = p == P.Google ? "application/json" : "text/event-stream";
        res.SendChunked = true;
        var sb = new StringBuilder();
        for (int i = 0; i < pieces.Count; i++)
        {
            bool last = i == pieces.Count - 1 && p != P.OpenAI && p != P.Azure && p != P.Zhipu && p != P.Ollama;
            var chunk = Answer(p == P.DashScope && !dsIncremental ? sb.Append(pieces[i]).ToString() : pieces[i], true, last, i);
            await Write(res, p switch
            {
                P.Google => (i == 0 ? "[" : ",\r\n") + chunk.ToJsonString(new JsonSerializerOptions { WriteIndented = true }),
                P.DashScope => $"id:{i + 1}\nevent:result\n:HTTP_STATUS/200\ndata:{chunk.ToJsonString()}\n\n",
                _ => $"data: {chunk.ToJsonString()}\n\n",
            });
        }
        await Write(res, p switch
        {
            P.Google => "]",
            P.SenseNova => "data:[DONE]\n\n",
            P.DashScope or P.Baidu => "",
            _ => $"data: {Answer(null, true, true, pieces.Count).ToJsonString()}\n\ndata: [DONE]\n\n",
        });
    }

    async Task Embeddings(HttpListenerResponse res, P p, JsonNode body, string model)
    {
        var input = p switch
        {
            P.DashScope => body["input"]?["texts"],
            P.Google => new JsonArray((body["requests"] as JsonArray ?? new JsonArray()).Select(r => (JsonNode)string.Concat((r["content"]?["parts"] as JsonArray ?? new JsonArray()).Select(t => (string)t["text"]))).ToArray()),
            P.Ollama => body["prompt"],
            _ => body["input"],
        };
        var texts = input is JsonArray a ? a.Select(t => (string)t).ToList() : new List<string> { (string)input };
        if (texts.Count == 0 || texts.Any(string.IsNullOrEmpty)) { await Fail(res, p, 400, "invalid_request_error", "input must be non-empty text"); return; }
        var vectors = texts.Select(t => new JsonArray(Embed(t).Select(f => (JsonNode)f).ToArray())).ToList();
        await Send(res, 200, p switch
        {
            P.DashScope => Obj(("output", Obj(("embeddings", Arr(vectors.Select((v, i) => Obj(("text_index", i), ("embedding", v))).ToArray())))), ("request_id", Guid.NewGuid().ToString())),
            P.Google => Obj(("embeddings", Arr(vectors.Select(v => Obj(("values", v))).ToArray()))),
            P.Ollama => Obj(("embedding", vectors[0])),
            P.SenseNova => Obj(("embeddings", Arr(vectors.Select((v, i) => Obj(("index", i), ("embedding", v), ("status_code", 0))).ToArray()))),
            _ => Obj(("object", p == P.Baidu ? "embedding_list" : "list"), ("model", model), ("data", Arr(vectors.Select((v, i) => Obj(("object", "embedding"), ("index", i), ("embedding", v))).ToArray()))),
        });
    }

    /// <summary>Normalised hashed character trigrams: texts sharing many trigrams score close under cosine similarity.</summary>
    public static float[] Embed(string text, int dim = 256)
    {
        var v = new float[dim];
        var s = " " + Regex.Replace(text.ToLowerInvariant(), @"\s+", " ").Trim() + " ";
        for (int i = 0; i + 3 <= s.Length; i++)
        {
            uint h = 2166136261;
            foreach (char c in s.AsSpan(i, 3)) h = (h ^ c) * 16777619;
            v[h % dim]++;
        }
        var n = (float)Math.Sqrt(v.Sum(x => x * x));
        return n == 0 ? v : v.Select(x => x / n).ToArray();
    }

    async Task Image(HttpListenerResponse res, P p, JsonNode body)
    {
        string prompt = (string)body["prompt"], size = (string)body["size"] ?? "1024x1024", format = (string)body["response_format"] ?? "url";
        var wh = Regex.Match(size, @"^(\d+)x(\d+)$");
        if (string.IsNullOrEmpty(prompt) || !wh.Success || format is not ("url" or "b64_json")) { await Fail(res, p, 400, "invalid_request_error", "prompt, size WxH and response_format url|b64_json are required"); return; }
        var b64 = Convert.ToBase64String(Png(int.Parse(wh.Groups[1].Value), int.Parse(wh.Groups[2].Value), Hash(prompt)));
        // For the url format this returns a data URL holding the PNG itself, where OpenAI returns
        // a link to a hosted image; all n images are identical, and fields such as model, quality
        // and style are ignored.
        var data = Enumerable.Range(0, (int?)body["n"] ?? 1).Select(_ => Obj((format, format == "url" ? "data:image/png;base64," + b64 : b64), ("revised_prompt", prompt))).ToArray();
        await Send(res, 200, Obj(("created", Now), ("data", Arr(data))));
    }

    /// <summary>A solid PNG whose colour comes from the prompt.</summary>
    static byte[] Png(int w, int h, uint rgb)
    {
        var raw = new byte[h * (1 + 3 * w)];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) { int o = y * (1 + 3 * w) + 1 + 3 * x; raw[o] = (byte)(rgb >> 16); raw[o + 1] = (byte)(rgb >> 8); raw[o + 2] = (byte)rgb; }
        using var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Chunk(string type, byte[] data)
        {
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint c = 0xFFFFFFFF;
            foreach (var b in td) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            png.Write(BE((uint)data.Length)); png.Write(td); png.Write(BE(~c));
        }
        Chunk("IHDR", BE((uint)w).Concat(BE((uint)h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
        using (var z = new MemoryStream())
        {
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw);
            Chunk("IDAT", z.ToArray());
        }
        Chunk("IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    const int Rate = 16000, Seg = Rate / 10;

    /// <summary>PCM WAV (whatever format is asked; no encoder here): one 0.1 s tone per character, pitch from its code.</summary>
    async Task Speech(HttpListenerResponse res, P p, JsonNode body)
    {
        // OpenAI requires model and voice and honours response_format, with MP3 by default, and
        // speed; here model and voice are not required, speed is only range-checked, and the body
        // is always WAV.
        string input = (string)body["input"];
        double speed = (double?)body["speed"] ?? 1;
        if (string.IsNullOrEmpty(input) || input.Length > 4096 || speed < 0.25 || speed > 4) { await Fail(res, p, 400, "invalid_request_error", "input (1-4096 chars) and speed 0.25-4 are required"); return; }
        var pcm = new byte[input.Length * Seg * 2];
        for (int i = 0; i < input.Length; i++)
        {
            int code = input[i] < 32 || input[i] > 126 ? '?' : input[i];
            double f = 300 + 30 * (code - 32);
            for (int t = 0; t < Seg; t++) BitConverter.TryWriteBytes(pcm.AsSpan((i * Seg + t) * 2), (short)(12000 * Math.Cos(2 * Math.PI * f * t / Rate)));
        }
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        w.Write("RIFF"u8); w.Write(36 + pcm.Length); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(Rate); w.Write(Rate * 2); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(pcm.Length); w.Write(pcm);
        res.ContentType = "audio/wav";
        await Write(res, wav.ToArray());
    }

    /// <summary>Decodes the tones Speech writes (counting zero crossings per 0.1 s) from a multipart upload.</summary>
    async Task Transcribe(HttpListenerResponse res, P p, byte[] raw, string contentType, bool translate)
    {
        var parts = new Dictionary<string, byte[]>();
        var boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)");
        if (boundary.Success)
        {
            var b = Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value);
            for (int i = IndexOf(raw, b, 0), next; i >= 0 && (next = IndexOf(raw, b, i + b.Length)) >= 0; i = next)
            {
                int hdrEnd = IndexOf(raw, "\r\n\r\n"u8.ToArray(), i);
                var name = Regex.Match(Encoding.UTF8.GetString(raw, i, hdrEnd - i), "\\bname=\"?([^\";\r\n]+)").Groups[1].Value;
                parts[name] = raw[(hdrEnd + 4)..(next - 2)];
            }
        }
        string Field(string n) => parts.TryGetValue(n, out var v) ? Encoding.UTF8.GetString(v) : null;
        var wav = parts.GetValueOrDefault("file");
        if (Field("model") == null || wav == null) { await Fail(res, p, 400, "invalid_request_error", "file and model are required"); return; }
        int data = IndexOf(wav, "data"u8.ToArray(), 12);
        // Only 16 kHz mono 16-bit PCM WAV is accepted, while OpenAI's transcription endpoint also
        // takes formats such as MP3. Only the tones Speech writes come back as their text; any
        // other audio yields characters taken from raw zero-crossing counts.
        if (wav.Length < 44 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || BitConverter.ToInt16(wav, 20) != 1 || BitConverter.ToInt16(wav, 22) != 1
            || BitConverter.ToInt32(wav, 24) != Rate || BitConverter.ToInt16(wav, 34) != 16 || data < 0) { await Fail(res, p, 400, "invalid_request_error", "Invalid file format."); return; }
        var samples = new short[(wav.Length - data - 8) / 2];
        Buffer.BlockCopy(wav, data + 8, samples, 0, samples.Length * 2);
        var text = new StringBuilder();
        for (int s = 0; s + Seg <= samples.Length; s += Seg)
        {
            int crossings = Enumerable.Range(s + 1, Seg - 1).Count(t => samples[t] < 0 != samples[t - 1] < 0);
            text.Append((char)(32 + Math.Clamp((int)Math.Round((crossings - 60) / 6.0), 0, 94)));
        }
        string t = text.ToString(), end = TimeSpan.FromSeconds(samples.Length / (double)Rate).ToString(@"hh\:mm\:ss\.fff");
        switch (Field("response_format") ?? "json")
        {
            case "json": await Send(res, 200, Obj(("text", t))); break;
            case "verbose_json": await Send(res, 200, Obj(("task", translate ? "translate" : "transcribe"), ("language", Field("language") ?? "english"), ("duration", samples.Length / (double)Rate), ("text", t))); break;
            case "text": await Write(res, t); break;
            case "srt": await Write(res, $"1\n00:00:00,000 --> {end.Replace('.', ',')}\n{t}\n\n"); break;
            case "vtt": await Write(res, $"WEBVTT\n\n00:00:00.000 --> {end}\n{t}\n\n"); break;
            default: await Fail(res, p, 400, "invalid_request_error", "response_format must be json, text, srt, verbose_json or vtt"); break;
        }
    }

    /// <summary>Baidu's token grant: a token derived from the client pair, or its invalid_client errors.</summary>
    async Task BaiduToken(HttpListenerResponse res, string form)
    {
        var f = form.Split('&').Select(kv => kv.Split('=')).ToDictionary(kv => kv[0], kv => WebUtility.UrlDecode(kv.ElementAtOrDefault(1) ?? ""));
        string id = f.GetValueOrDefault("client_id"), secret = f.GetValueOrDefault("client_secret");
        if (f.GetValueOrDefault("grant_type") != "client_credentials" || string.IsNullOrEmpty(id) || id == BadKey)
            await Send(res, 400, Obj(("error_description", "unknown client id"), ("error", "invalid_client")));
        else if (string.IsNullOrEmpty(secret) || secret == BadKey)
            await Send(res, 401, Obj(("error_description", "Client authentication failed"), ("error", "invalid_client")));
        else
            await Send(res, 200, Obj(("access_token", $"24.{Hash(id + ":" + secret):x8}"), ("expires_in", 2592000)));
    }

    /// <summary>The custom server's login: a bearer token derived from the user and password, valid for an hour.</summary>
    async Task CustomLogin(HttpListenerResponse res, byte[] raw)
    {
        JsonNode login;
        try { login = JsonNode.Parse(raw); } catch (JsonException) { login = null; }
        string user = (string)login?["username"], password = (string)login?["password"];
        if (string.IsNullOrEmpty(user))
            await Send(res, 401, Obj(("message", "User not found")));
        else if (string.IsNullOrEmpty(password) || password == BadKey)
            await Send(res, 401, Obj(("message", "Invalid password")));
        else
            await Send(res, 200, Obj(("token", $"ct.{Hash(user + ":" + password):x8}"), ("expires", DateTime.UtcNow.AddHours(1).ToString("o"))));
    }

    /// <summary>The error body each provider sends; Baidu answers HTTP 200 with error_code.</summary>
    static Task Fail(HttpListenerResponse res, P p, int status, string code, string message)
    {
        JsonNode num = int.TryParse(code, out var n) ? n : code;
        return Send(res, status, p switch
        {
            P.DashScope => Obj(("code", code), ("message", message), ("request_id", Guid.NewGuid().ToString())),
            P.Baidu => Obj(("error_code", num), ("error_msg", message)),
            P.SenseNova => Obj(("error", Obj(("code", num), ("message", message), ("details", new JsonArray())))),
            P.Google => Arr(Obj(("error", Obj(("code", status), ("message", message), ("status", code))))),
            _ => Obj(("error", Obj(("message", message), ("type", "invalid_request_error"), ("param", null), ("code", code)))),
        });
    }

    static string JwtIssuer(string token)
    {
        try
        {
            var parts = token.Split('.');
            var s = parts[1].Replace('-', '+').Replace('_', '/');
            var claims = JsonNode.Parse(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')));
            // Only exp and nbf are checked and iss is used as the key; the signature is not
            // verified, unlike SenseNova, which checks the token against the secret key.
            return parts.Length == 3 && (long)claims["exp"] > Now && (long)claims["nbf"] <= Now ? (string)claims["iss"] : null;
        }
        catch { return null; }
    }

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static uint Hash(string s) { uint h = 2166136261; foreach (char c in s) h = (h ^ c) * 16777619; return h; }
    static byte[] BE(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    static int IndexOf(byte[] hay, byte[] needle, int from) { int k = hay.AsSpan(from).IndexOf(needle); return k < 0 ? -1 : k + from; }
    static JsonObject Obj(params (string Key, JsonNode Value)[] props) => new(props.Select(kv => KeyValuePair.Create(kv.Key, kv.Value)));
    static JsonArray Arr(params JsonNode[] items) => new(items);

    static Task Send(HttpListenerResponse res, int status, JsonNode json)
    {
        res.StatusCode = status;
        res.ContentType = "application/json";
        return Write(res, json.ToJsonString());
    }

    static Task Write(HttpListenerResponse res, string text) => Write(res, Encoding.UTF8.GetBytes(text));

    static async Task Write(HttpListenerResponse res, byte[] bytes)
    {
        await res.OutputStream.WriteAsync(bytes);
        await res.OutputStream.FlushAsync();
    }
}
