/*
 * Tests of the Desktop part (003): each command-line mode of App run through its Cli method, over
 * a provider registered the way App.ConfigureServices registers it (TestServices, less MainWindow,
 * the WPF dialogs and the SNS card renderer), writing into a temp folder, on input the test makes.
 * The licence tests sign with a key of their own made by LicenseCli.GenerateKeys; the program's
 * own key is only ever on the refusing side. The chat test with AI starts the llama-server
 * stand-in (stubs/LlamaServer, copied beside the tests) on a free loopback port.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text.Json;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Desktop.Cli;
using RikujinPro.Presentation.ViewModels;
using UglyToad.PdfPig;
using Xunit;

namespace RikujinPro.Tests;

/// <summary>App's command-line modes, each through its Cli method.</summary>
public sealed class DesktopTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own temp folder, and
    /// Dispose removes it with everything in it: keys, held tokens, stores and exports.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("rikujin-desktop-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// Out is not created here. The export and check methods write into it, and the refused-export
    /// test checks that it exists before listing it, because it may never appear.
    /// </summary>
    private string Out => Path.Combine(_root, "out");

    /// <summary>Option lookup as App's TryGetArgValue answers it: the value, or null when absent.</summary>
    private static Func<string, string> Args(params string[] pairs)
    {
        // Keys match without regard to case, so "--Name" finds "--name". A repeated key keeps its
        // last value.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // The loop stops once no value follows a key. ("--year", "2026", "--month") therefore maps
        // only --year, and the unpaired --month reads as absent.
        for (var i = 0; i + 1 < pairs.Length; i += 2) map[pairs[i]] = pairs[i + 1];
        // The ! only quiets the nullable warning: an absent option still yields null, which the
        // Cli methods take as "not given".
        return name => map.GetValueOrDefault(name)!;
    }

    private static JsonElement ReadJson(string path) => JsonDocument.Parse(File.ReadAllText(path)).RootElement;

    /// <summary>Makes a key pair with the seller's keygen; returns (private PEM path, public PEM).</summary>
    private (string PrivatePath, string PublicPem) Keygen()
    {
        // GenerateKeys writes both PEM files into this folder under the names read back below. The
        // private key is returned as a path because IssueToken and GenerateBatch take a path. The
        // public key is returned as text because LicenseManager takes PEM.
        var dir = Path.Combine(_root, "keys");
        LicenseCli.GenerateKeys(dir);
        return (Path.Combine(dir, "license-private-key.pem"), File.ReadAllText(Path.Combine(dir, "license-public-key.pem")));
    }

    /// <summary>
    /// The manager checks tokens against the test's own public key and holds its token under
    /// "held", away from the temp folder's top level. When machineInfo is given, the tests use it
    /// to present a different machine identity from the one the request was made with.
    /// </summary>
    private LicenseManager ManagerFor(string publicPem, Func<string>? machineInfo = null)
        => new(new LicenseService(), publicPem, Path.Combine(_root, "held", "license.token"), machineInfo);

    // ---- licence ----

    [Fact]
    public void License_request_then_issue_gives_a_key_that_activates_this_pc_only()
    {
        // The provider's stores live under the temp folder, so each test starts from an empty
        // customer store, practice store and licence state.
        using var provider = TestServices.Build(_root);
        var (privatePath, publicPem) = Keygen();
        // As --license-request makes it.
        var request = provider.GetRequiredService<CreateManualActivationRequestUseCase>().Execute(
            "PRO-LICENSE", Environment.MachineName + "|" + Environment.UserName);
        var keyPath = Path.Combine(_root, "key.txt");

        // Signs the request code with the test's private key as a "purchase" key and writes the
        // token text to key.txt.
        LicenseCli.IssueToken(privatePath, request.RequestCode, "purchase", keyPath);

        var token = File.ReadAllText(keyPath);
        // The default identity matches the "machine|user" string the request carried, so
        // activation succeeds. The second manager presents "OTHER-PC|someone", and the same token
        // is refused.
        Assert.True(ManagerFor(publicPem).Activate(token).IsActivated);
        Assert.False(ManagerFor(publicPem, () => "OTHER-PC|someone").Activate(token).IsActivated);
    }

    [Fact]
    public void License_batch_writes_numbered_keys_for_any_pc()
    {
        var (privatePath, publicPem) = Keygen();
        var tsv = Path.Combine(_root, "keys.tsv");

        // Writes a header row and then one row per key, with the serial in the first tab-separated
        // column and the token in the second.
        LicenseCli.GenerateBatch(privatePath, 3, tsv, "RKJ");

        var lines = File.ReadAllLines(tsv);
        Assert.Equal(new[] { "serial", "RKJ-00001", "RKJ-00002", "RKJ-00003" }, lines.Select(l => l.Split('\t')[0]));
        // lines[3] is the third key, because index 0 is the header. It activates under a foreign
        // machine identity, so batch keys carry no machine binding.
        Assert.True(ManagerFor(publicPem, () => "OTHER-PC|someone").Activate(lines[3].Split('\t')[1]).IsActivated);
    }

    /// <summary>
    /// 0 and 100_001 lie just outside the accepted 1 to 100000. GenerateBatch must return without
    /// throwing and without creating the TSV.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(100_001)]
    public void License_batch_refuses_a_count_outside_1_to_100000(int count)
    {
        var (privatePath, _) = Keygen();
        var tsv = Path.Combine(_root, "keys.tsv");

        LicenseCli.GenerateBatch(privatePath, count, tsv, "RKJ");

        Assert.False(File.Exists(tsv));
    }

    [Fact]
    public void Activate_and_verify_refuse_a_key_the_programs_key_did_not_sign()
    {
        using var provider = TestServices.Build(_root);
        // The key is signed by the test's pair, not by the program's, so the provider's licence
        // use cases, which check against the program's key, must refuse it.
        var (privatePath, _) = Keygen();
        var tsv = Path.Combine(_root, "keys.tsv");
        LicenseCli.GenerateBatch(privatePath, 1, tsv, "RKJ");
        var foreignKey = File.ReadAllLines(tsv)[1].Split('\t')[1];

        // --license-activate
        Assert.False(provider.GetRequiredService<ActivateLicenseUseCase>().Execute(foreignKey.Trim()).IsActivated);
        // --license-verify
        var json = Path.Combine(_root, "verify.json");
        // Writes its outcome to JSON. AfterIsActivated is the activation state after the attempt.
        VerificationCli.VerifyLicenseKey(provider, foreignKey, json);

        Assert.False(ReadJson(json).GetProperty("AfterIsActivated").GetBoolean());
        // After both refusals the shell still reports trial, the status use case reports no
        // activation, and no token file appears at the root of the temp folder.
        Assert.True(provider.GetRequiredService<ShellViewModel>().IsTrial);
        Assert.False(provider.GetRequiredService<GetLicenseStatusUseCase>().Execute().IsActivated);
        Assert.False(File.Exists(Path.Combine(_root, "license.token")));
    }

    [Fact]
    public void Open_screen_in_the_window_leaves_the_licence_in_force()
    {
        using var provider = TestServices.Build(_root);
        var shell = provider.GetRequiredService<ShellViewModel>();

        // App's --open-screen path; --render-ui keeps its forced activation.
        VerificationCli.ApplyScreen(shell, "dashboard", activate: false);

        Assert.False(shell.IsActivated);
        Assert.True(shell.IsTrial);
    }

    // ---- checks ----

    [Fact]
    public void Self_test_computes_the_golden_cases_and_a_sample_reading()
    {
        using var provider = TestServices.Build(_root);
        var json = Path.Combine(Out, "self-test.json");

        // Runs the whole check against a provider with empty stores.
        VerificationCli.RunSelfTest(provider, json);

        var result = ReadJson(json);
        var golden = result.GetProperty("GoldenCases").EnumerateArray().ToList();
        // Each golden case must yield a non-empty 課体 name and a non-empty narrative.
        // ReadingExecuted shows the sample reading ran, and a fresh trial is not yet locked.
        Assert.Equal(4, golden.Count);
        // G1 is the reference chart of CoreTests.
        Assert.Equal("重審課（賊剋法）", golden[0].GetProperty("Katai").GetString());
        Assert.All(golden, g =>
        {
            Assert.True(g.GetProperty("NarrativeNonEmpty").GetBoolean());
            Assert.False(string.IsNullOrEmpty(g.GetProperty("Katai").GetString()));
        });
        Assert.True(result.GetProperty("ReadingExecuted").GetBoolean());
        Assert.False(result.GetProperty("Trial").GetProperty("IsLocked").GetBoolean());
    }

    [Fact]
    public void Chat_test_without_ai_gives_the_fixed_reply()
    {
        using var provider = TestServices.Build(_root);
        var json = Path.Combine(Out, "chat.json");

        // TestServices registers no reachable AI here, so the reply equals TestServices' fixed
        // text. A chart is still loaded for the question.
        VerificationCli.RunChatTest(provider, json, "昴星課って何？");

        var result = ReadJson(json);
        Assert.Equal(TestServices.AiUnavailableReply, result.GetProperty("Answer").GetString());
        Assert.False(result.GetProperty("AiAvailable").GetBoolean());
        Assert.True(result.GetProperty("ChartLoaded").GetBoolean());
    }

    [Fact]
    public async Task Chat_test_gives_the_servers_reply_when_the_llama_server_answers()
    {
        // The port is chosen by the OS and then released, so the server process can bind it.
        var port = FreeLoopbackPort();
        // DOTNET_HOST_PATH, when set, names the dotnet host running the tests. Otherwise "dotnet"
        // is looked up on PATH. LlamaServer.dll sits beside the test assembly.
        using var server = Process.Start(new ProcessStartInfo(
            Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
            [Path.Combine(AppContext.BaseDirectory, "LlamaServer.dll"), "--port", port.ToString()])
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        })!;
        // The finally block kills the process tree even when an assertion fails, so no server
        // outlives the test.
        try
        {
            // Up to 30 seconds allows for a cold start of the separate process.
            await WaitForHealth(port, TimeSpan.FromSeconds(30));
            // This replaces the registered LlamaServerHost. Its model and binary paths point into
            // the temp folder, where neither file is written, so only the port ties the host to
            // the process started above.
            using var provider = TestServices.Build(_root, s => s.AddSingleton(_ => new LlamaServerHost(
                new LocalAiOptions(Path.Combine(_root, "absent.gguf"), Path.Combine(_root, "llama-server"), port))));
            var json = Path.Combine(Out, "chat.json");

            VerificationCli.RunChatTest(provider, json, "昴星課って何？");

            var result = ReadJson(json);
            Assert.True(result.GetProperty("AiAvailable").GetBoolean());
            // The answer must carry both the server's fixed marker and the question echoed back,
            // which shows the question reached the server.
            Assert.Contains("代替サーバーの応答", result.GetProperty("Answer").GetString());
            Assert.Contains("昴星課って何？", result.GetProperty("Answer").GetString());
        }
        finally
        {
            server.Kill(entireProcessTree: true);
        }
    }

    [Theory]
    [InlineData("standard")]
    [InlineData("summary")]
    [InlineData("risshiki")]
    [InlineData("compatibility")]
    [InlineData("complete")]
    public void Sample_pdf_is_written_for_each_kind(string kind)
    {
        using var provider = TestServices.Build(_root);

        // Each kind writes its PDF and a result JSON named after the kind into Out.
        VerificationCli.ExportSamplePdf(provider, Out, kind);

        var result = ReadJson(Path.Combine(Out, $"sample-{kind}-pdf-result.json"));
        Assert.Equal(kind, result.GetProperty("Kind").GetString());
        // The sample customer's name must appear in the extracted PDF text.
        Assert.Contains("サンプル太郎", ReadOutputs(Directory.GetFiles(Out, "*.pdf")));
    }

    // ---- report exports ----

    [Theory]
    // Each output holds what its options or the stores gave: the month, the name, the level, the
    // third stored customer (山田 一郎), the booking; the RTF escapes 山田 as \u23665?\u30000?.
    [InlineData("--export-calendar-pdf", "calendar-pdf-result.json", "*.pdf", "2026年9月", "--year", "2026", "--month", "9")]
    [InlineData("--export-takujitsu-pdf", "takujitsu-pdf-result.json", "*.pdf", "山田 太郎", "--from", "2026-09-01", "--days", "7", "--purpose", "求財", "--name", "山田 太郎")]
    [InlineData("--export-techo-pdf", "techo-pdf-result.json", "*.pdf", "山田 太郎", "--year", "2026", "--name", "山田 太郎")]
    [InlineData("--export-diff-pdf", "diff-pdf-result.json", "*.pdf", "山田 太郎", "--from", "2026-03-01", "--moment-date", "2026-09-01", "--name", "山田 太郎", "--birth-date", "1985-06-15", "--gender", "男")]
    [InlineData("--export-ruleset-pdf", "ruleset-comparison-pdf-result.json", "*.pdf", "山田 太郎", "--moment-date", "2026-09-01", "--moment-time", "10:00", "--name", "山田 太郎")]
    [InlineData("--export-family-pdf", "family-matrix-pdf-result.json", "*.pdf", "山田 一郎", "--moment-date", "2026-09-01", "--family-count", "3")]
    [InlineData("--export-mail-draft", "mail-draft-result.json", "*.pdf", "山田 太郎", "--name", "山田 太郎", "--birth-date", "1985/06/15", "--moment-date", "2026-09-01", "--theme", "wealth", "--chars", "800")]
    [InlineData("--export-lecturer-kit", "lecturer-kit-pdf-result.json", "*.pdf", "中級", "--level", "intermediate", "--moment-date", "2026-09-01")]
    [InlineData("--export-followup", "followup-pdf-result.json", "*.pdf", "山田 一郎", "--date", "2026-09-01", "--months", "3")]
    [InlineData("--export-prepsheet", "prepsheet-result.json", "*.pdf", "山田 太郎", "--date", "2026-09-01")]
    [InlineData("--export-monthly-pdf", "monthly-deep-pdf-result.json", "*.pdf", "山田 太郎", "--year", "2026", "--name", "山田 太郎", "--birth-date", "1985-06-15", "--gender", "男")]
    [InlineData("--export-text", "text-export-result.json", "*.rtf", @"\u23665?\u30000?", "--format", "rtf", "--name", "山田 太郎", "--moment-date", "2026-09-01")]
    [InlineData("--export-ics", "ics-export-result.json", "*.ics", "SUMMARY:山田 太郎 求財", "--from", "2026-09-01", "--days", "30")]
    [InlineData("--export-batch", "batch-summary.json", "*.pdf", "山田 一郎", "--year", "2026", "--from", "2026-03-01")]
    public void Export_writes_its_file_and_result_over_the_stores(string flag, string resultJson, string output, string expected, params string[] options)
    {
        using var provider = TestServices.Build(_root);
        // Three customers and one booking must exist before any export, since several exports read
        // the stores rather than options.
        SeedStores(provider);

        Assert.True(RunExport(flag, provider, Out, Args(options)));

        Assert.True(File.Exists(Path.Combine(Out, resultJson)));
        // Both sides are squeezed, so "山田 太郎" matches "山田太郎" whatever spacing PDF extraction
        // gives. The search is recursive, so files in subfolders of Out count too.
        Assert.Contains(Squeeze(expected), ReadOutputs(Directory.GetFiles(Out, output, SearchOption.AllDirectories)));
        if (flag == "--export-batch")
        {
            var summary = ReadJson(Path.Combine(Out, resultJson));
            // TargetCount 3 equals the three seeded customers, and ErrorCount 0 means each of them
            // exported.
            Assert.Equal(3, summary.GetProperty("TargetCount").GetInt32());
            Assert.Equal(0, summary.GetProperty("ErrorCount").GetInt32());
        }
    }

    [Theory]
    [InlineData("--export-diff-pdf", "--name", "山田 太郎")]
    [InlineData("--export-family-pdf")]
    public async Task Export_is_refused_without_its_required_input(string flag, params string[] options)
    {
        using var provider = TestServices.Build(_root);
        // One dated customer: a family needs two.
        await provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync();
        await provider.GetRequiredService<CreateCustomerUseCase>().ExecuteAsync(new CreateCustomerRequest(
            "山田 太郎", "やまだ たろう", new DateOnly(1985, 6, 15), null, Gender.Male, "", ""));

        // The diff case passes only --name, against the five options its successful run gets. A
        // refused export returns false and leaves no file anywhere under Out.
        Assert.False(RunExport(flag, provider, Out, Args(options)));
        Assert.False(Directory.Exists(Out) && Directory.EnumerateFiles(Out, "*", SearchOption.AllDirectories).Any());
    }

    /// <summary>The export modes of App's table, flag to Cli method.</summary>
    private static bool RunExport(string flag, IServiceProvider provider, string dir, Func<string, string> arg) => flag switch
    {
        "--export-calendar-pdf" => ProToolsCli.ExportCalendar(provider, dir, arg),
        "--export-takujitsu-pdf" => ProToolsCli.ExportTakujitsuDigest(provider, dir, arg),
        "--export-techo-pdf" => ProToolsCli.ExportTecho(provider, dir, arg),
        "--export-diff-pdf" => ProToolsCli.ExportDiff(provider, dir, arg),
        "--export-ruleset-pdf" => OfficeCli.ExportRuleSet(provider, dir, arg),
        "--export-family-pdf" => OfficeCli.ExportFamily(provider, dir, arg),
        "--export-mail-draft" => OfficeCli.ExportMailDraft(provider, dir, arg),
        "--export-lecturer-kit" => OfficeCli.ExportLecturerKit(provider, dir, arg),
        "--export-followup" => OfficeCli.ExportFollowUp(provider, dir, arg),
        "--export-prepsheet" => OfficeCli.ExportPrepSheet(provider, dir, arg),
        "--export-monthly-pdf" => OfficeCli.ExportMonthly(provider, dir, arg),
        "--export-text" => OfficeCli.ExportText(provider, dir, arg),
        "--export-ics" => OfficeCli.ExportIcs(provider, dir, arg),
        "--export-batch" => OfficeCli.ExportBatch(provider, dir, arg),
        _ => throw new ArgumentOutOfRangeException(nameof(flag)),
    };

    /// <summary>Three dated customers and one appointment on 2026-09-01 for the first of them.</summary>
    private static void SeedStores(IServiceProvider provider)
    {
        // Each use case is async. The helper blocks on it because the theory that calls it is
        // synchronous. Each store is initialised before anything is created in it.
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        var create = provider.GetRequiredService<CreateCustomerUseCase>();
        foreach (var (name, kana, birth, gender) in new[]
                 {
                     ("山田 太郎", "やまだ たろう", new DateOnly(1985, 6, 15), Gender.Male),
                     ("山田 花子", "やまだ はなこ", new DateOnly(1988, 3, 3), Gender.Female),
                     ("山田 一郎", "やまだ いちろう", new DateOnly(2012, 11, 20), Gender.Male),
                 })
        {
            create.ExecuteAsync(new CreateCustomerRequest(name, kana, birth, null, gender, "", "")).GetAwaiter().GetResult();
        }
        provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        // The booking at local 14:00 on 2026-09-01, with theme 求財, is what the ICS export turns
        // into "SUMMARY:山田 太郎 求財".
        provider.GetRequiredService<CreateAppointmentUseCase>().ExecuteAsync(new CreateAppointmentRequest(
            "山田 太郎", new DateTimeOffset(new DateTime(2026, 9, 1, 14, 0, 0, DateTimeKind.Local)), 8000, "求財", "予約", "")).GetAwaiter().GetResult();
    }

    /// <summary>The text of the written files (PDFs read back), white space taken out; none written fails.</summary>
    private static string ReadOutputs(IReadOnlyCollection<string> paths)
    {
        Assert.NotEmpty(paths);
        return Squeeze(string.Concat(paths.Select(path =>
        {
            // Non-PDF outputs, RTF and ICS, are compared as raw text, so RTF escapes stay escaped.
            if (!path.EndsWith(".pdf")) return File.ReadAllText(path);
            using var pdf = PdfDocument.Open(path);
            // PdfPig gives each page's text. Pages are joined in order with nothing between them,
            // and Squeeze then removes any white space extraction kept.
            return string.Concat(pdf.GetPages().Select(p => p.Text));
        })));
    }

    private static string Squeeze(string text) => System.Text.RegularExpressions.Regex.Replace(text, @"\s+", "");

    private static int FreeLoopbackPort()
    {
        // Port 0 asks the OS for a free ephemeral port, which is read back from the bound endpoint
        // before the listener stops.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Waits, at most <paramref name="limit"/>, until the server's /health answers 200.</summary>
    private static async Task WaitForHealth(int port, TimeSpan limit)
    {
        // No proxy: a CI machine's HTTP_PROXY must not carry a loopback request.
        using var http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(2) };
        // The deadline is taken once. Each request has its own 2-second timeout, so one hung
        // request cannot use up the whole limit.
        var until = DateTime.UtcNow + limit;
        while (true)
        {
            try
            {
                // A refused connection (HttpRequestException), a timed-out request
                // (TaskCanceledException) and a non-success status all lead to another poll.
                if ((await http.GetAsync($"http://127.0.0.1:{port}/health")).IsSuccessStatusCode) return;
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException)
            {
            }
            // Once the deadline passes the assertion fails the test. Otherwise it polls again
            // after 200 ms, about 150 polls at most within 30 seconds when requests fail fast.
            Assert.True(DateTime.UtcNow < until, "the llama-server stand-in did not come up");
            await Task.Delay(200);
        }
    }
}
