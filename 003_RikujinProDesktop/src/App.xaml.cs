/*
 * Starts the desktop application and first acts as a command-line dispatcher for license,
 * self-test and export jobs. OnStartup sets culture and look, builds the dependency-injection
 * container from ConfigureServices, and then checks the arguments in a fixed order. The first mode
 * whose flag is present runs against that container, sets the exit code through Shutdown and
 * returns, so the main window is never created in that run. Only when no mode flag is present does
 * it make sure the local AI model is available and show MainWindow. TryGetArgValue is the shared
 * parser for every flag. OnExit disposes the container.
 */
using System.IO;
using System.Windows;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Services;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Compatibility;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using FortuneKit.LocalAi;
using RikujinPro.Core.Services;
using RikujinPro.Pdf;
using RikujinPro.Presentation;
using RikujinPro.Presentation.ViewModels;
using RikujinPro.Text;
using RikujinPro.Text.Library;
using Wpf.Ui.Appearance;

namespace RikujinPro.Desktop;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// PEM public key handed to LicenseManager in ConfigureServices, which is its only use in this
    /// class.
    /// </summary>
    private const string LicensePublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEiC/Lje2RzUSdIaTCiBgPIUt6koJx\nXJquxjMBrnTI5IcK+p0P16dNMDhgy5DFC93n6ibVJ3gc67zHeFzsJ60doA==\n-----END PUBLIC KEY-----\n";

    /// <summary>
    /// Stays null until OnStartup builds the container, so OnExit guards it with a null-conditional
    /// call.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Runs before base.OnStartup and before any service exists, so all later date work in this
        // process uses the calendar this sets.
        FortuneKit.Application.Startup.AppCulture.EnsureGregorianCalendar();
        base.OnStartup(e);
        // The premium flag is set before the container is built or any CLI mode runs, so exports
        // and screens all see the same edition setting.
        PremiumReadingLibrary.Enabled = RikujinPro.Presentation.Navigation.AppEdition.IsPremium;
        FortuneSkin.Apply(this);
        // The accent color (RGB 14, 110, 92) with the light theme is applied only when FortuneSkin
        // reports itself active after Apply.
        if (FortuneSkin.IsActive) ApplicationAccentColorManager.Apply(
            System.Windows.Media.Color.FromRgb(14, 110, 92),
            Wpf.Ui.Appearance.ApplicationTheme.Light);

        // The container is built before any argument is inspected, because the license,
        // verification and export modes below resolve their services from it.
        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();

        // The checks below run in a fixed order, and the first match wins. For example, passing
        // both --license-keygen and --self-test runs only key generation.
        var licenseKeygenPath = TryGetArgValue(e.Args, "--license-keygen");
        if (licenseKeygenPath is not null)
        {
            RikujinPro.Desktop.Cli.LicenseCli.GenerateKeys(licenseKeygenPath);
            Shutdown(0);
            return;
        }

        // This presence check matches only a whole argument with exact case. Unlike
        // TryGetArgValue, it does not accept the --flag=value form.
        if (e.Args.Contains("--license-issue"))
        {
            RikujinPro.Desktop.Cli.LicenseCli.IssueToken(
                TryGetArgValue(e.Args, "--key"),
                TryGetArgValue(e.Args, "--request"),
                TryGetArgValue(e.Args, "--reason") ?? "purchase",
                TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }

        if (e.Args.Contains("--license-batch"))
        {
            // --count falls back to 100 when it is missing or is not an integer. For example,
            // "--count abc" generates 100.
            var count = int.TryParse(TryGetArgValue(e.Args, "--count"), out var n) ? n : 100;
            RikujinPro.Desktop.Cli.LicenseCli.GenerateBatch(
                TryGetArgValue(e.Args, "--key"), count,
                TryGetArgValue(e.Args, "--out"),
                TryGetArgValue(e.Args, "--prefix") ?? "RKJ");
            Shutdown(0);
            return;
        }

        var licenseRequestPath = TryGetArgValue(e.Args, "--license-request");
        if (licenseRequestPath is not null)
        {
            // The argument after --license-request is the output file, not an input. The request
            // code is built from the machine name and user name joined by "|", for example
            // "PC01|sato".
            var request = _serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>().Execute(
                "PRO-LICENSE",
                System.Environment.MachineName + "|" + System.Environment.UserName);
            File.WriteAllText(licenseRequestPath, request.RequestCode);
            Shutdown(0);
            return;
        }

        var licenseActivatePath = TryGetArgValue(e.Args, "--license-activate");
        if (licenseActivatePath is not null)
        {
            // The argument after --license-activate is the activation input, trimmed of
            // surrounding whitespace. The result decides the process exit code: 0 when activated,
            // 1 when not.
            var result = _serviceProvider.GetRequiredService<ActivateLicenseUseCase>().Execute(licenseActivatePath.Trim());
            var line = result.IsActivated ? "ACTIVATED: " + result.Detail : "FAILED: " + result.Detail;
            System.Console.WriteLine(line);
            var confirmLicenseOut = TryGetArgValue(e.Args, "--out");
            // --out is optional. When it is given, it receives the same line that was printed,
            // followed by a newline.
            if (confirmLicenseOut is not null) File.WriteAllText(confirmLicenseOut, line + System.Environment.NewLine);
            Shutdown(result.IsActivated ? 0 : 1);
            return;
        }

        var verify = TryGetArgValue(e.Args, "--license-verify");
        if (verify is not null)
        {
            // The verify, self-test, chat-test, sample-PDF and render modes always exit with 0,
            // whatever the called method does.
            RikujinPro.Desktop.Cli.VerificationCli.VerifyLicenseKey(_serviceProvider, verify, TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }

        var selfTestPdfPath = TryGetArgValue(e.Args, "--self-test");
        if (selfTestPdfPath is not null)
        {
            RikujinPro.Desktop.Cli.VerificationCli.RunSelfTest(_serviceProvider, selfTestPdfPath);
            Shutdown(0);
            return;
        }

        var chatTestOut = TryGetArgValue(e.Args, "--chat-test");
        if (chatTestOut is not null)
        {
            // When --q is absent, a fixed Japanese sample question is sent to the chat test.
            RikujinPro.Desktop.Cli.VerificationCli.RunChatTest(_serviceProvider, chatTestOut, TryGetArgValue(e.Args, "--q") ?? "昴星課って何？");
            Shutdown(0);
            return;
        }

        var sampleExportPath = TryGetArgValue(e.Args, "--export-sample-pdf");
        if (sampleExportPath is not null)
        {
            RikujinPro.Desktop.Cli.VerificationCli.ExportSamplePdf(_serviceProvider, sampleExportPath, TryGetArgValue(e.Args, "--pdf-kind"));
            Shutdown(0);
            return;
        }

        var renderUiPath = TryGetArgValue(e.Args, "--render-ui");
        if (renderUiPath is not null)
        {
            // Defaults are applied here: a height of 920 when --render-height is missing or not
            // numeric, the "chart" screen, and a null tab unless --tab parses as an integer.
            // --moment-date and --moment-time take precedence over --birth and --time.
            var renderHeight = double.TryParse(TryGetArgValue(e.Args, "--render-height"), out var h) ? h : 920;
            RikujinPro.Desktop.Cli.VerificationCli.RenderUi(
                _serviceProvider, renderUiPath,
                TryGetArgValue(e.Args, "--screen") ?? "chart",
                TryGetArgValue(e.Args, "--moment-date") ?? TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--moment-time") ?? TryGetArgValue(e.Args, "--time"),
                TryGetArgValue(e.Args, "--name"),
                renderHeight,
                int.TryParse(TryGetArgValue(e.Args, "--tab"), out var tab) ? tab : null);
            Shutdown(0);
            return;
        }

        var calendarPdfPath = TryGetArgValue(e.Args, "--export-calendar-pdf");
        if (calendarPdfPath is not null)
        {
            // Each pro-tools export gets a lookup delegate instead of the raw array, so it can
            // read its own options. Its boolean result becomes exit code 0 on success or 1 on
            // failure.
            Shutdown(RikujinPro.Desktop.Cli.ProToolsCli.ExportCalendar(
                _serviceProvider, calendarPdfPath, name => TryGetArgValue(e.Args, name)) ? 0 : 1);
            return;
        }

        var takujitsuPath = TryGetArgValue(e.Args, "--export-takujitsu-pdf");
        if (takujitsuPath is not null)
        {
            Shutdown(RikujinPro.Desktop.Cli.ProToolsCli.ExportTakujitsuDigest(
                _serviceProvider, takujitsuPath, name => TryGetArgValue(e.Args, name)) ? 0 : 1);
            return;
        }

        var techoPath = TryGetArgValue(e.Args, "--export-techo-pdf");
        if (techoPath is not null)
        {
            Shutdown(RikujinPro.Desktop.Cli.ProToolsCli.ExportTecho(
                _serviceProvider, techoPath, name => TryGetArgValue(e.Args, name)) ? 0 : 1);
            return;
        }

        var diffPath = TryGetArgValue(e.Args, "--export-diff-pdf");
        if (diffPath is not null)
        {
            Shutdown(RikujinPro.Desktop.Cli.ProToolsCli.ExportDiff(
                _serviceProvider, diffPath, name => TryGetArgValue(e.Args, name)) ? 0 : 1);
            return;
        }

        // The "is var" pattern always matches. It only binds the inline table to officeOps, and it
        // keeps the flag-and-handler pairs in one list.
        if (new[]
            {
                ("--export-ruleset-pdf", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportRuleSet(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-family-pdf", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportFamily(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-mail-draft", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportMailDraft(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-lecturer-kit", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportLecturerKit(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-followup", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportFollowUp(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-prepsheet", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportPrepSheet(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-sns", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportSns(_serviceProvider, dir, name => TryGetArgValue(e.Args, name), e.Args.Contains("--week")))),
                ("--export-monthly-pdf", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportMonthly(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-text", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportText(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-ics", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportIcs(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
                ("--export-batch", (System.Func<string, bool>)(dir => RikujinPro.Desktop.Cli.OfficeCli.ExportBatch(_serviceProvider, dir, name => TryGetArgValue(e.Args, name)))),
            } is var officeOps)
        {
            // The table is scanned in array order, and the first flag present runs alone. For
            // --export-sns, a bare --week argument is also passed as a boolean.
            foreach (var (flag, op) in officeOps)
            {
                var dir = TryGetArgValue(e.Args, flag);
                if (dir is null) continue;
                Shutdown(op(dir) ? 0 : 1);
                return;
            }
        }

        // Reached only when no CLI mode matched, so the model check and any download dialog happen
        // for interactive runs only.
        ModelDownloadDialog.EnsureModel(RikujinAppPlatform.LocalAi);

        var openScreen = TryGetArgValue(e.Args, "--open-screen");
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        // ShellViewModel is a singleton, so the screen chosen here is applied to the same instance
        // that any later resolution, such as a MainWindow dependency, receives.
        if (openScreen is not null) RikujinPro.Desktop.Cli.VerificationCli.ApplyScreen(shell, openScreen, activate: false);

        var window = _serviceProvider.GetRequiredService<MainWindow>();
        window.Show();
        // The background update check starts after Show, with the shown window as its owner.
        FortuneKit.Wpf.UpdatePrompt.StartBackgroundCheck(window, "rikujin-pro", true);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the container also disposes the disposable singletons it created. The
        // null-conditional call covers an exit before the container was built.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Almost everything is a singleton that shares one instance per process. Use cases are
    /// transient, so each resolution gets a new object built over the shared singletons. File
    /// locations come from RikujinAppPlatform at registration time through factory lambdas.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(
            _ => new SystemEnvironmentProbe("RikujinPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();

        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(),
            LicensePublicKeyPem,
            RikujinAppPlatform.LicenseTokenPath,
            null));

        // The calendar is a single instance built from the solar-term and monthly CSV paths. The
        // chart calculator and analyzer resolve that same instance.
        services.AddSingleton<IRikujinCalendar>(_ => new RikujinCalendar(RikujinAppPlatform.SolarTerm24CsvPath, RikujinAppPlatform.GetsushoCsvPath));
        services.AddSingleton<IRikujinChartCalculator>(sp =>
            new RikujinChartCalculator(sp.GetRequiredService<IRikujinCalendar>(), RikujinAppPlatform.KijinCsvPath));
        services.AddSingleton<IRikujinAnalyzer>(sp => new RikujinAnalyzer(sp.GetRequiredService<IRikujinCalendar>()));
        services.AddSingleton<IRisshikiNarrator, RisshikiNarrator>();
        services.AddSingleton<RikujinTextRepository>();
        services.AddSingleton<RikujinReadingComposer>();
        services.AddSingleton<IRikujinCompatibilityComposer, RikujinCompatibilityComposer>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(RikujinAppPlatform.ReportLayoutPath));
        services.AddSingleton<RikujinCompleteReportBuilder>();
        services.AddSingleton<RikujinProToolsBuilder>();
        services.AddSingleton<RikujinCockpitSnapshotBuilder>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(RikujinAppPlatform.CockpitNotesPath));
        services.AddSingleton<IRikujinCalendarPdfExporter, RikujinCalendarPdfExporter>();
        services.AddSingleton<IRikujinTakujitsuDigestPdfExporter, RikujinTakujitsuDigestPdfExporter>();
        services.AddSingleton<IRikujinTechoPdfExporter, RikujinTechoPdfExporter>();
        services.AddSingleton<IRikujinDiffReportPdfExporter, RikujinDiffReportPdfExporter>();
        services.AddSingleton<RikujinRuleSetComparisonBuilder>();
        services.AddSingleton<RikujinFamilyMatrixBuilder>();
        services.AddSingleton<RikujinSnsContentBuilder>();
        services.AddSingleton<RikujinMonthlyDeepBuilder>();
        services.AddSingleton<RikujinPremiumBatchRunner>();
        services.AddSingleton<RikujinPremiumOfficeServices>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(RikujinAppPlatform.MailTemplatesPath));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<IRuleSetComparisonPdfExporter, RuleSetComparisonPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter, FamilyMatrixPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpCenterPdfExporter, FollowUpCenterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        services.AddSingleton<IMonthlyDeepReportPdfExporter, MonthlyDeepReportPdfExporter>();
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<ISnsCardImageExporter, Rendering.RikujinSnsCardImageExporter>();
        services.AddSingleton<IReadingReportExporter>(sp =>
            new RikujinPdfReportExporter(sp.GetRequiredService<IReportLayoutStore>()));
        // No new object is registered here. The previewer resolves the same exporter singleton and
        // casts it, so RikujinPdfReportExporter must also implement IReadingReportPreviewer or
        // resolution throws InvalidCastException.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddSingleton<IConfirmationDialog, WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // A single LlamaServerHost is shared by the text polisher and the chat service below.
        services.AddSingleton(_ => new LlamaServerHost(RikujinAppPlatform.LocalAi));
        // The long Japanese string is the editing instruction sent with each polish request. It
        // asks for a more natural polite style while keeping meaning, terms and section headings
        // unchanged. OfflineTextPolisher receives a fixed disclaimer sentence.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(),
            "あなたは六壬神課の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。占い専門用語は意味を解釈し直さず、そのままの表記で残すこと。新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。",
            new OfflineTextPolisher("本鑑定は六壬神課上の傾向整理としてお読みください。")));
        // The second argument is the fixed Japanese reply telling the user that AI answers are
        // unavailable on this PC, and pointing to the guide and glossary.
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(
            sp.GetRequiredService<LlamaServerHost>(),
            "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、占いの用語は「流派-マスタ」→「用語辞典」をご覧ください。"));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(RikujinAppPlatform.PractitionerProfilePath, RikujinAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(RikujinAppPlatform.AppStatePath));
        services.AddSingleton<ISaveLocationPicker, WpfSaveLocationPicker>();
        // Registers the already-built options object as a singleton. The backup service below
        // reads its DatabasePath when it is first resolved.
        services.AddSingleton(RikujinAppPlatform.CreateDataOptions());
        services.AddSingleton<IApplicationBackupService>(provider => new EncryptedBackupService(
            provider.GetRequiredService<SqliteDataOptions>().DatabasePath,
            RikujinAppPlatform.BackupFormat,
            null));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// Accepts two forms, "--key value" and "--key=value", matching the key case-insensitively and
    /// returning the first occurrence. Only the second form strips surrounding double quotes, so
    /// '--out="a b.pdf"' yields a b.pdf. The next argument is taken as-is, so "--key --out" returns
    /// "--out".
    /// </summary>
    private static string? TryGetArgValue(string[] args, string key)
    {
        for (var i = 0; i < args.Length; i++)
        {
            // A key given as the last argument with nothing after it does not match here, and
            // scanning continues. Requiring "=" in the next check keeps "--keyfile" from matching
            // "--key".
            if (args[i].Equals(key, System.StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                return args[i + 1];
            if (args[i].StartsWith(key + "=", System.StringComparison.OrdinalIgnoreCase))
                return args[i].Substring(key.Length + 1).Trim('"');
        }

        // Null means the flag was absent, and every caller uses null to mean that a mode or option
        // was not requested.
        return null;
    }
}
