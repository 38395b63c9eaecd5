/*
 * Plain stand-in for llama.cpp's llama-server: no model runs here. It answers the two requests
 * LlamaServerHost sends, on 127.0.0.1 only, so the chat and polish jobs can be tried through the
 * AI path:
 *   GET  /health               -> 200 {"status":"ok"}
 *   POST /v1/chat/completions  -> an OpenAI-style chat completion whose message is a short
 *                                 Japanese sentence echoing the last user message.
 * Arguments follow llama-server: --port N (default 8080); -m/--model and --host are accepted and
 * ignored (the stand-in always listens on 127.0.0.1). It runs until stopped (Ctrl+C or kill).
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var port = 8080;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], NumberStyles.None, CultureInfo.InvariantCulture, out var value))
    {
        port = value;
        i++;
    }
    else if (args[i].StartsWith("--port=", StringComparison.Ordinal)
             && int.TryParse(args[i]["--port=".Length..], NumberStyles.None, CultureInfo.InvariantCulture, out value))
    {
        port = value;
    }
}

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port.ToString(CultureInfo.InvariantCulture)}/");
listener.Start();
Console.WriteLine($"llama-server stand-in (no model) listening on http://127.0.0.1:{port}");

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.Cancel();
    listener.Stop();
};

while (!stop.IsCancellationRequested)
{
    HttpListenerContext context;
    try
    {
        context = await listener.GetContextAsync();
    }
    catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
    {
        break;
    }
    _ = Task.Run(() => Answer(context));
}

/// <summary>Answers one request and closes it.</summary>
static async Task Answer(HttpListenerContext context)
{
    var request = context.Request;
    var path = request.Url?.AbsolutePath ?? "/";
    int status;
    string body;
    try
    {
        if (path == "/health")
        {
            (status, body) = request.HttpMethod == "GET" ? (200, """{"status":"ok"}""") : (405, Error(405, "method not allowed"));
        }
        else if (path == "/v1/chat/completions")
        {
            if (request.HttpMethod != "POST")
            {
                (status, body) = (405, Error(405, "method not allowed"));
            }
            else
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                (status, body) = Complete(await reader.ReadToEndAsync());
            }
        }
        else
        {
            (status, body) = (404, Error(404, "File Not Found"));
        }
    }
    catch (Exception ex) when (ex is IOException or HttpListenerException)
    {
        (status, body) = (500, Error(500, ex.Message));
    }

    try
    {
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }
    catch (Exception ex) when (ex is IOException or HttpListenerException or ObjectDisposedException)
    {
        // The client went away; nothing to answer.
    }
}

/// <summary>Builds a chat completion from the request's last user message.</summary>
static (int Status, string Body) Complete(string requestJson)
{
    JsonNode? root;
    try
    {
        root = JsonNode.Parse(requestJson);
    }
    catch (JsonException)
    {
        return (400, Error(400, "invalid JSON"));
    }
    if (root?["messages"] is not JsonArray messages)
    {
        return (400, Error(400, "'messages' is required"));
    }

    var question = "";
    foreach (var message in messages)
    {
        if (message?["role"]?.GetValueKind() == JsonValueKind.String && (string?)message["role"] == "user"
            && message["content"]?.GetValueKind() == JsonValueKind.String)
        {
            question = (string?)message["content"] ?? "";
        }
    }

    var reply = $"（代替サーバーの応答・モデル未使用）「{question.Trim()}」を受け取りました。";
    var response = new JsonObject
    {
        ["id"] = "chatcmpl-standin",
        ["object"] = "chat.completion",
        ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        ["model"] = "stand-in",
        ["choices"] = new JsonArray(new JsonObject
        {
            ["index"] = 0,
            ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = reply },
            ["finish_reason"] = "stop",
        }),
        ["usage"] = new JsonObject { ["prompt_tokens"] = 0, ["completion_tokens"] = 0, ["total_tokens"] = 0 },
    };
    return (200, response.ToJsonString());
}

/// <summary>An error body shaped like llama-server's.</summary>
static string Error(int code, string message)
    => new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }.ToJsonString();
