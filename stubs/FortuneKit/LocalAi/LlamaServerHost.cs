/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the client of a local llama.cpp llama-server.
 * It speaks the server's HTTP API on 127.0.0.1 at the port the options give: GET /health (200 once
 * the model is loaded) and the OpenAI-style POST /v1/chat/completions. When nothing answers and
 * both the model file and the server executable exist, the first IsAvailable call starts the
 * server once ("-m <model> --host 127.0.0.1 --port <port>") and waits for it to come up; Dispose
 * stops the process it started. With no server and no files IsAvailable answers false at once,
 * and it never throws.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace FortuneKit.LocalAi;

/// <summary>ローカルの llama-server への接続（必要なら起動）を受け持つ。</summary>
public sealed class LlamaServerHost : IDisposable
{
    /// <summary>Time one health request may take, connection included.</summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromMilliseconds(1500);

    /// <summary>How long the first call waits for a server it has just started to load its model.</summary>
    private static readonly TimeSpan StartupWait = TimeSpan.FromSeconds(30);

    /// <summary>Time one chat completion may take (a small model on a CPU is slow).</summary>
    private static readonly TimeSpan CompletionTimeout = TimeSpan.FromMinutes(3);

    private readonly LocalAiOptions _options;
    private readonly HttpClient _http;
    private readonly object _gate = new();
    private Process? _process;
    private bool _startAttempted;
    private bool _disposed;

    /// <summary>設定を受け取る。この時点ではサーバーを起動しない。</summary>
    public LlamaServerHost(LocalAiOptions options)
    {
        _options = options;
        // Loopback only; the proxy is bypassed so an HTTP_PROXY setting cannot capture the requests.
        _http = new HttpClient(new SocketsHttpHandler { UseProxy = false, ConnectTimeout = ProbeTimeout })
        {
            BaseAddress = new Uri("http://127.0.0.1:" + options.Port.ToString(CultureInfo.InvariantCulture) + "/"),
            Timeout = Timeout.InfiniteTimeSpan,
        };
    }

    /// <summary>
    /// AIが使えるか。応答がなく、モデルとサーバーの両方があれば一度だけ起動して待つ。
    /// 何もなければすぐに false を返し、例外は投げない。
    /// </summary>
    public bool IsAvailable()
    {
        if (_disposed)
        {
            return false;
        }
        if (ProbeHealth())
        {
            return true;
        }

        Process? started;
        lock (_gate)
        {
            if (_startAttempted || _disposed)
            {
                return false;
            }
            _startAttempted = true;
            started = _process = StartServer();
        }
        if (started is null)
        {
            return false;
        }

        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < StartupWait)
        {
            if (started.HasExited)
            {
                return false;
            }
            Thread.Sleep(250);
            if (ProbeHealth())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// システムプロンプトと利用者のメッセージを送り、AIの返答本文を返す。
    /// 接続・応答の失敗は例外（HttpRequestException、OperationCanceledException、JSON の例外）になる。
    /// </summary>
    public async Task<string> CompleteChatAsync(string systemPrompt, string userMessage)
    {
        var messages = new List<object>();
        if (!string.IsNullOrWhiteSpace(systemPrompt))
        {
            messages.Add(new { role = "system", content = systemPrompt });
        }
        messages.Add(new { role = "user", content = userMessage });

        using var timeout = new CancellationTokenSource(CompletionTimeout);
        using var response = await _http.PostAsJsonAsync(
            "v1/chat/completions",
            new { messages, stream = false, temperature = 0.3 },
            timeout.Token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(timeout.Token).ConfigureAwait(false);
        using var document = await JsonDocument.ParseAsync(stream, cancellationToken: timeout.Token).ConfigureAwait(false);
        return document.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
    }

    /// <summary>起動したサーバーを止め、接続を閉じる。</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_process is not null)
            {
                try
                {
                    if (!_process.HasExited)
                    {
                        _process.Kill(entireProcessTree: true);
                    }
                }
                catch (InvalidOperationException)
                {
                    // The process ended between the check and the kill.
                }
                _process.Dispose();
                _process = null;
            }
        }
        _http.Dispose();
    }

    /// <summary>True when GET /health answers 200 within the probe timeout.</summary>
    private bool ProbeHealth()
    {
        try
        {
            using var timeout = new CancellationTokenSource(ProbeTimeout);
            using var request = new HttpRequestMessage(HttpMethod.Get, "health");
            using var response = _http.Send(request, timeout.Token);
            return response.StatusCode == HttpStatusCode.OK;
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or ObjectDisposedException)
        {
            return false;
        }
    }

    /// <summary>Starts the server when both files exist; null when they do not or the start fails.</summary>
    private Process? StartServer()
    {
        if (!File.Exists(_options.ModelPath) || !File.Exists(_options.ServerExecutablePath))
        {
            return null;
        }

        var start = new ProcessStartInfo(_options.ServerExecutablePath)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            // The server's log is read and dropped, so it neither blocks on a full pipe nor mixes
            // into the program's own console output.
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(_options.ServerExecutablePath)) ?? "",
        };
        start.ArgumentList.Add("-m");
        start.ArgumentList.Add(_options.ModelPath);
        start.ArgumentList.Add("--host");
        start.ArgumentList.Add("127.0.0.1");
        start.ArgumentList.Add("--port");
        start.ArgumentList.Add(_options.Port.ToString(CultureInfo.InvariantCulture));

        try
        {
            var process = Process.Start(start);
            if (process is null)
            {
                return null;
            }
            process.OutputDataReceived += static (_, _) => { };
            process.ErrorDataReceived += static (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or IOException)
        {
            return null;
        }
    }
}
