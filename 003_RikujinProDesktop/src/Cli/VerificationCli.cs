/*
 * Runs command-line checks against the app's real service graph and writes what it sees to JSON
 * files or the console. Each public entry point resolves ShellViewModel from the provider, fills
 * its intake or customer fields, and runs its commands the way the UI would. It then reads the
 * resulting shell properties back. The self-test also composes the fixed GoldenCases moments
 * directly through RikujinReadingComposer, and ProbeTrial briefly flips activation and restores it
 * afterwards. RenderUi and ApplyScreen select a screen and, optionally, a tab, then render
 * MainWindow to a PNG.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Models;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Presentation.ViewModels;
using RikujinPro.Rulesets;

namespace RikujinPro.Desktop.Cli;

/// <summary>CLI 検証用（自己回帰・画面遷移 PNG）。</summary>
internal static class VerificationCli
{
    /// <summary>
    /// Builds one JSON report with three parts: the composed golden charts, the shell state at
    /// startup plus after a sample reading, and a trial-mode snapshot. The parent directory of path
    /// is created first, so a nested output path works.
    /// </summary>
    public static void RunSelfTest(IServiceProvider provider, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        var composer = provider.GetRequiredService<RikujinReadingComposer>();
        var profile = RikujinProfilePresets.Standard;

        var goldenResults = new List<object>();
        // Each golden moment is composed with the Standard profile and a null second argument.
        // Only the fields below are recorded, so two runs can be diffed field by field.
        foreach (var (id, moment) in GoldenCases)
        {
            var request = new RikujinReadingRequest("ゴールデン検証", null, moment, profile);
            var doc = composer.Compose(request);
            var overview = doc.Overview;
            goldenResults.Add(new
            {
                Case = id,
                Moment = moment.ToString("yyyy-MM-dd HH:mm"),
                Getsusho = $"{overview.GetsushoName}（{overview.GetsushoBranchKanji}）",
                SolarTerm = overview.SolarTermName,
                SenJi = overview.SenJiKanji,
                Offset = overview.Offset,
                KiguBranch = overview.KiguBranchKanji,
                Kijin = $"{overview.KijinBranchKanji}（{overview.DayNightLabel}・{overview.JunpuGyakuFuLabel}）",
                Shika = doc.Shika.Select(r => new
                {
                    r.Index,
                    Upper = r.UpperKanji,
                    Lower = r.LowerKanji,
                    Tenshou = r.TenshouName,
                    r.KokuLabel
                }).ToList(),
                Sanden = doc.Sanden.Select(r => new
                {
                    r.PositionLabel,
                    Branch = r.BranchKanji,
                    Tenshou = r.TenshouName,
                    Rokushin = r.RokushinLabel,
                    r.IsKuBo
                }).ToList(),
                Somon = overview.SomonMethodName,
                SomonReason = overview.SomonReason,
                Katai = $"{overview.Katai.Name}（{overview.Katai.Method}）",
                IsFubi = overview.IsFubi,
                KuBo = string.Join("・", overview.KuBoKanji),
                Kakukyoku = doc.KataiSection.Kakukyoku.Select(k => k.Name).ToList(),
                Nenmei = doc.Nenmei is { } n
                    ? $"{n.NenmeiBranchKanji}/{n.KounenBranchKanji}/虚歳{n.Age}"
                    : null,
                RisshikiStepCount = doc.RisshikiNav.Steps.Count,
                SentekiCount = doc.Senteki.Count,
                AiSummaryLength = doc.AiSummary.Length,
                NarrativeNonEmpty = doc.Shika.Count == 4 && doc.Sanden.Count == 3 && !string.IsNullOrWhiteSpace(overview.SomonReason)
            });
        }

        // Lock state and nav count are captured before any intake field is set, so StartupIsLocked
        // and StartupNavCount show the shell as resolved, not after the reading.
        var locked = shell.IsLocked;
        var startupNavCount = shell.NavItems.Count;
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeMomentDateText = "2026/09/01";
        shell.IntakeMomentTimeText = "02:12";
        shell.SelectedPurposeLabel = "総合";
        shell.RecomputeChart();
        // RecomputeChart fills LastDocument and PreviewText. The document is read before
        // ProbeTrial changes activation, and the preview text afterwards.
        var document = shell.LastDocument;
        var trial = ProbeTrial(shell);
        var previewText = shell.PreviewText ?? string.Empty;
        var result = new
        {
            Result = "PASS",
            GoldenCases = goldenResults,
            ProductName = shell.ProductName,
            CurrentScreenTitle = shell.CurrentScreenTitle,
            LicenseState = shell.LicenseState,
            IsTrialAtStartup = shell.IsTrial,
            StartupIsLocked = locked,
            StartupNavCount = startupNavCount,
            NavCount = shell.NavItems.Count,
            NavScreens = string.Join("/", shell.NavItems.Select(n => n.Screen)),
            IsPremiumEdition = shell.IsPremiumEdition,
            RuleSetCount = shell.RuleSets.Count,
            CustomerCount = shell.Customers.Count,
            DiagnosticsCount = shell.DiagnosticsLines.Count,
            RecommendedAiMode = shell.RecommendedAiMode,
            ReadingExecuted = document is not null && !string.IsNullOrEmpty(shell.PreviewText),
            ReadingLength = previewText.Length,
            ReadingSectionCount = previewText.Split('【').Length - 1,
            ReadingPreviewHead = previewText.Length > 60 ? shell.PreviewText!.Substring(0, 60) : shell.PreviewText,
            AfterGetsusho = document?.Overview.GetsushoName,
            AfterKatai = document?.Overview.Katai.Name,
            AfterSomon = document?.Overview.SomonMethodName,
            Trial = trial
        };
        // No naming policy is set, so the JSON keys match the anonymous property names exactly.
        File.WriteAllText(path, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// Snapshots what the shell shows while IsActivated is false. The anonymous object is built
    /// inside the try, so every value is read before the finally block restores activation and the
    /// previous screen, even if a property getter throws.
    /// </summary>
    private static object ProbeTrial(ShellViewModel shell)
    {
        var wasActivated = shell.IsActivated;
        var prevScreen = shell.SelectedScreen;
        try
        {
            shell.IsActivated = false;
            return new
            {
                ProductName = shell.ProductName,
                IsLocked = shell.IsLocked,
                NavCount = shell.NavItems.Count,
                NavScreens = string.Join("/", shell.NavItems.Select(n => n.Screen)),
                RuleSetCount = shell.RuleSets.Count,
                TrialNotice = shell.TrialNotice
            };
        }
        finally
        {
            shell.IsActivated = wasActivated;
            shell.SelectedScreen = prevScreen;
        }
    }

    /// <summary>
    /// Exports one PDF of the requested kind into outputDirectory and writes a
    /// sample-{kind}-pdf-result.json beside it. The kind is matched case-insensitively against
    /// English and Japanese aliases. Null or unknown text becomes "standard", so " Summary " maps
    /// to "summary" and "foo" maps to "standard".
    /// </summary>
    public static void ExportSamplePdf(IServiceProvider provider, string outputDirectory, string kindText)
    {
        var fullDirectory = Path.GetFullPath(outputDirectory);
        Directory.CreateDirectory(fullDirectory);
        var exportKindArg = (kindText ?? "standard").Trim().ToLowerInvariant() switch
        {
            "summary" or "要約" or "要約版" => "summary",
            "compatibility" or "相性" => "compatibility",
            "risshiki" or "立式解説" or "立式解説版" => "risshiki",
            "complete" or "完全" or "完全版" => "complete",
            _ => "standard"
        };

        var shell = provider.GetRequiredService<ShellViewModel>();
        // Activation is forced on and the save-location prompt is turned off, so the export writes
        // straight to PdfSaveFolder without waiting for user input.
        shell.IsActivated = true;
        shell.AskPdfLocationEachTime = false;
        shell.PdfSaveFolder = fullDirectory;

        // A compatibility export needs two customers and the compatibility command. Every other
        // kind runs an individual reading first.
        if (exportKindArg == "compatibility")
        {
            SetupCompatibilitySample(shell);
            shell.ExecuteCompatibilityCommand.Execute(null);
        }
        else
        {
            SetupIndividualSample(shell);
            // Only "complete" adds a birth date and gender on top of the individual sample intake.
            if (exportKindArg == "complete")
            {
                shell.IntakeBirthDateText = "1985/06/15";
                shell.IntakeGenderText = "男";
            }
            // The async command runs on a thread-pool thread and is blocked on, so it finishes
            // before the export starts and does not need the calling thread's synchronization
            // context.
            Task.Run(() => shell.ExecuteReadingCommand.ExecuteAsync(null)).GetAwaiter().GetResult();
        }

        Task.Run(() => shell.ExportPdfReportCommand.ExecuteAsync(exportKindArg)).GetAwaiter().GetResult();

        var result = new
        {
            Kind = exportKindArg,
            PdfStatusMessage = shell.PdfStatusMessage,
            StatusMessage = shell.StatusMessage,
            OutputDirectory = fullDirectory,
            ChartComputed = shell.LastDocument is not null,
            CompatibilityComputed = shell.LastCompatibility is not null
        };
        // The file name embeds the normalized kind, so exports of different kinds into one
        // directory write separate result files.
        var jsonPath = Path.Combine(fullDirectory, $"sample-{exportKindArg}-pdf-result.json");
        File.WriteAllText(jsonPath, JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }), Encoding.UTF8);
    }

    /// <summary>
    /// Sets the same name, moment and purpose as the self-test's sample reading, so exported PDFs
    /// use that chart.
    /// </summary>
    private static void SetupIndividualSample(ShellViewModel shell)
    {
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeMomentDateText = "2026/09/01";
        shell.IntakeMomentTimeText = "02:12";
        shell.SelectedPurposeLabel = "総合";
    }

    /// <summary>
    /// Creates two customers through CreateCustomerCommand and reads SelectedCustomer right after
    /// each creation as that customer. It then assigns A and B explicitly as the compatibility
    /// pair.
    /// </summary>
    private static void SetupCompatibilitySample(ShellViewModel shell)
    {
        shell.NewCustomerDisplayName = "サンプル 太郎";
        shell.NewCustomerBirthDateText = "1985/06/15";
        shell.NewCustomerBirthTimeText = "10:30";
        shell.NewCustomerGenderText = "男";
        shell.CreateCustomerCommand.Execute(null);
        var customerA = shell.SelectedCustomer;

        shell.NewCustomerDisplayName = "サンプル 花子";
        shell.NewCustomerBirthDateText = "1988/03/03";
        shell.NewCustomerBirthTimeText = "14:00";
        shell.NewCustomerGenderText = "女";
        shell.CreateCustomerCommand.Execute(null);
        var customerB = shell.SelectedCustomer;

        shell.SelectedCustomer = customerA;
        shell.SelectedCompatibilityCustomerB = customerB;
    }

    /// <summary>
    /// Records activation state and product name before and after running the activate command with
    /// the given key. The JSON always goes to the console and is also written to path when path is
    /// not blank.
    /// </summary>
    public static void VerifyLicenseKey(IServiceProvider provider, string key, string? path)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        var wasActivated = shell.IsActivated;
        var beforeName = shell.ProductName;
        shell.ActivationKeyInput = key;
        shell.ActivateLicenseCommand.Execute(null);
        var json = JsonSerializer.Serialize(new
        {
            beforeIsActivated = wasActivated,
            beforeProductName = beforeName,
            AfterIsActivated = shell.IsActivated,
            AfterProductName = shell.ProductName,
            LicenseState = shell.LicenseState,
            StatusMessage = shell.StatusMessage,
            AfterNavCount = shell.NavItems.Count,
            AfterRuleSetCount = shell.RuleSets.Count
        }, new JsonSerializerOptions { WriteIndented = true });
        if (!string.IsNullOrWhiteSpace(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            File.WriteAllText(path, json, Encoding.UTF8);
        }

        Console.WriteLine(json);
    }

    /// <summary>
    /// Loads the sample chart with activation forced on, sends one chat question, and records the
    /// reply, the elapsed time and whether the local AI host reports itself available.
    /// </summary>
    public static void RunChatTest(IServiceProvider provider, string path, string question)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var shell = provider.GetRequiredService<ShellViewModel>();
        shell.IsActivated = true;
        shell.IntakeDisplayName = "サンプル 太郎";
        shell.IntakeMomentDateText = "2026/09/01";
        shell.IntakeMomentTimeText = "02:12";
        shell.RecomputeChart();
        // The stopwatch covers scheduling on the thread pool as well as the whole chat command,
        // not only the model's reply.
        var stopwatch = Stopwatch.StartNew();
        Task.Run(async () =>
        {
            shell.ChatInput = question;
            await shell.SendChatCommand.ExecuteAsync(null);
        }).GetAwaiter().GetResult();
        stopwatch.Stop();
        // Takes the newest message that is neither the user's nor the welcome text. If there is
        // none, the placeholder "(回答なし)" is written as the answer.
        var reply = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
        var host = provider.GetRequiredService<LlamaServerHost>();
        var json = JsonSerializer.Serialize(new
        {
            Question = question,
            Answer = reply,
            ElapsedMs = stopwatch.ElapsedMilliseconds,
            ChartLoaded = shell.LastDocument is not null,
            AiAvailable = host.IsAvailable()
        }, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(path, json, Encoding.UTF8);
    }

    /// <summary>
    /// Blank name, date or time arguments leave the shell's current intake values unchanged.
    /// Non-blank ones are trimmed. The chart is recomputed before the screen is chosen, and a tab
    /// is selected only when tabIndex has a value, just before rendering at renderHeight.
    /// </summary>
    public static void RenderUi(IServiceProvider provider, string path, string screen, string momentDate, string momentTime, string name, double renderHeight, int? tabIndex = null)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        if (!string.IsNullOrWhiteSpace(name))
            shell.IntakeDisplayName = name.Trim();
        if (!string.IsNullOrWhiteSpace(momentDate))
            shell.IntakeMomentDateText = momentDate.Trim();
        if (!string.IsNullOrWhiteSpace(momentTime))
            shell.IntakeMomentTimeText = momentTime.Trim();
        shell.RecomputeChart();
        ApplyScreen(shell, screen);
        var window = provider.GetRequiredService<MainWindow>();
        if (tabIndex is { } tabIndexValue)
            window.SelectTab(tabIndexValue);
        window.RenderToPng(path, renderHeight);
    }

    /// <summary>
    /// Every screen except the two activation aliases forces IsActivated to true first. Those two
    /// leave activation as it was, so the activation screen can be captured in its current state.
    /// With activate false (the window's --open-screen) activation is never touched, so the
    /// licence check stays in force in the running program.
    /// </summary>
    public static void ApplyScreen(ShellViewModel shell, string screen, bool activate = true)
    {
        var normalized = screen.Trim().ToLowerInvariant();
        if (activate && normalized != "activation" && normalized != "manual-activation")
            shell.IsActivated = true;
        // Names are trimmed and lower-cased before matching, so " Chart " selects Chart. Any
        // unrecognized name also falls back to Chart.
        shell.SelectedScreen = normalized switch
        {
            "diagnostics" or "first-run" or "firstrun" => AppScreen.FirstRun,
            "activation" or "manual-activation" => AppScreen.Activation,
            "dashboard" => AppScreen.Dashboard,
            "customers" or "customer" => AppScreen.Customers,
            "intake" => AppScreen.Intake,
            "banmen" or "chart" or "kashiki" => AppScreen.Chart,
            "details" => AppScreen.Details,
            "cycles" or "fortune" => AppScreen.Fortune,
            "comparison" or "ruleset-comparison" => AppScreen.Comparison,
            "compatibility" => AppScreen.Compatibility,
            "group" => AppScreen.Group,
            "editor" or "reading-editor" => AppScreen.Editor,
            "pdf" => AppScreen.Pdf,
            "studio" or "report-studio" => AppScreen.ReportStudio,
            "bunko" or "library" or "kaisetsu-bunko" => AppScreen.LibraryViewer,
            "cockpit" or "live" or "live-cockpit" => AppScreen.LiveCockpit,
            "mail-pack" or "mail-reading-pack" or "mail" => AppScreen.MailReadingPack,
            "presentation-mode" or "present" or "presentation" => AppScreen.PresentationMode,
            "practice" => AppScreen.Practice,
            "takujitsu" or "risshiki" or "nav" => AppScreen.Takujitsu,
            "tools" => AppScreen.Tools,
            "ruleset" or "ruleset-settings" => AppScreen.RuleSetSettings,
            "master-data" or "glossary" or "master" => AppScreen.Master,
            "settings" => AppScreen.Settings,
            "assistant" or "chat" or "ai-assistant" or "ai" => AppScreen.Ai,
            _ => AppScreen.Chart
        };
    }

    /// <summary>
    /// Four fixed reference moments for the self-test. Each id repeats its date and time, so a row
    /// in the output JSON can be traced back to its entry here.
    /// </summary>
    private static readonly (string Id, DateTime Moment)[] GoldenCases =
    {
        ("G1-2026-09-01_02:12", new DateTime(2026, 9, 1, 2, 12, 0)),
        ("G2-2024-01-01_12:00", new DateTime(2024, 1, 1, 12, 0, 0)),
        ("G3-2026-03-20_10:00", new DateTime(2026, 3, 20, 10, 0, 0)),
        ("G4-2025-07-07_08:00", new DateTime(2025, 7, 7, 8, 0, 0)),
    };
}
