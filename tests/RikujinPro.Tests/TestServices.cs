/*
 * Builds a service provider registered the way App.ConfigureServices (003 App.xaml.cs) registers
 * the program's services, less the WPF-only ones. The master CSVs come from the output's data/
 * folder as in RikujinAppPlatform; the user files (stores, exports) go to the temp folder the test
 * passes. Each part's registrations sit in their own block, in App's order, so other parts can add
 * theirs.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Compatibility;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Application.Licensing;
using RikujinPro.Core.Services;
using RikujinPro.Pdf;
using RikujinPro.Presentation;
using RikujinPro.Presentation.ViewModels;
using RikujinPro.Text;
using RikujinPro.Text.Library;

namespace RikujinPro.Tests;

/// <summary>App.ConfigureServices と同じ登録のサービスプロバイダ（テスト用）。</summary>
internal static class TestServices
{
    /// <summary>
    /// Registers the services as App does. <paramref name="userDataFolder"/> stands for
    /// RikujinAppPlatform's user-data folder, so the JSON stores live there.
    /// <paramref name="overrides"/> runs last, so a test can replace a registration (for example
    /// a licence manager carrying the test's own public key).
    /// </summary>
    public static ServiceProvider Build(string userDataFolder, Action<IServiceCollection>? overrides = null)
    {
        // App.OnStartup sets this before it builds the container; this build is the premium edition.
        PremiumReadingLibrary.Enabled = true;

        var data = Path.Combine(AppContext.BaseDirectory, "data");
        var services = new ServiceCollection();

        // Core (001) and Text (006).
        services.AddSingleton<IRikujinCalendar>(_ => new RikujinCalendar(Path.Combine(data, "solar_term_24.csv"), Path.Combine(data, "getsusho.csv")));
        services.AddSingleton<IRikujinChartCalculator>(sp =>
            new RikujinChartCalculator(sp.GetRequiredService<IRikujinCalendar>(), Path.Combine(data, "kijin.csv")));
        services.AddSingleton<IRikujinAnalyzer>(sp => new RikujinAnalyzer(sp.GetRequiredService<IRikujinCalendar>()));
        services.AddSingleton<IRisshikiNarrator, RisshikiNarrator>();
        services.AddSingleton<RikujinTextRepository>();

        // Application (005). The batch runner and office bundle also need the Pdf (002) exporters.
        services.AddSingleton<RikujinReadingComposer>();
        services.AddSingleton<IRikujinCompatibilityComposer, RikujinCompatibilityComposer>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(Path.Combine(userDataFolder, "report-layout.json")));
        services.AddSingleton<RikujinCompleteReportBuilder>();
        services.AddSingleton<RikujinProToolsBuilder>();
        services.AddSingleton<RikujinCockpitSnapshotBuilder>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(Path.Combine(userDataFolder, "cockpit-notes.json")));
        services.AddSingleton<RikujinRuleSetComparisonBuilder>();
        services.AddSingleton<RikujinFamilyMatrixBuilder>();
        services.AddSingleton<RikujinSnsContentBuilder>();
        services.AddSingleton<RikujinMonthlyDeepBuilder>();
        services.AddSingleton<RikujinPremiumBatchRunner>();
        services.AddSingleton<RikujinPremiumOfficeServices>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(Path.Combine(userDataFolder, "mail-templates.json")));
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();

        // Pdf (002): the exporters, as App registers them; the previewer is the report exporter cast.
        services.AddSingleton<IRikujinCalendarPdfExporter, RikujinCalendarPdfExporter>();
        services.AddSingleton<IRikujinTakujitsuDigestPdfExporter, RikujinTakujitsuDigestPdfExporter>();
        services.AddSingleton<IRikujinTechoPdfExporter, RikujinTechoPdfExporter>();
        services.AddSingleton<IRikujinDiffReportPdfExporter, RikujinDiffReportPdfExporter>();
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<IRuleSetComparisonPdfExporter, RuleSetComparisonPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter, FamilyMatrixPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpCenterPdfExporter, FollowUpCenterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        services.AddSingleton<IMonthlyDeepReportPdfExporter, MonthlyDeepReportPdfExporter>();
        services.AddSingleton<IReadingReportExporter>(sp =>
            new RikujinPdfReportExporter(sp.GetRequiredService<IReportLayoutStore>()));
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());

        // FortuneKit's services and the shell (Presentation, 004), as App registers them. The
        // WPF-only dialog and folder picker are the doubles below. The licence manager carries the
        // program's public key (RikujinLicensing.PublicKeyPem, the key App carries); the local AI
        // points at a model that is not there and a loopback port nothing listens on.
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("RikujinPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(), RikujinLicensing.PublicKeyPem, Path.Combine(userDataFolder, "license.token"), null));
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddSingleton<IConfirmationDialog, TestConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        services.AddSingleton(_ => new LlamaServerHost(new LocalAiOptions(
            Path.Combine(userDataFolder, "models", "absent.gguf"), Path.Combine(userDataFolder, "llama-server"), FreeLoopbackPort())));
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(), "鑑定文を整えてください。", new OfflineTextPolisher(PolishDisclaimer)));
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(), AiUnavailableReply));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(
            Path.Combine(userDataFolder, "practitioner-profile.json"), RikujinAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(Path.Combine(userDataFolder, "app-state.json")));
        services.AddSingleton<ISaveLocationPicker>(_ => new TestSaveLocationPicker(Path.Combine(userDataFolder, "picked")));
        services.AddSingleton(new SqliteDataOptions { DatabasePath = Path.Combine(userDataFolder, "rikujinpro.db") });
        services.AddSingleton<IApplicationBackupService>(sp => new EncryptedBackupService(
            sp.GetRequiredService<SqliteDataOptions>().DatabasePath, RikujinAppPlatform.BackupFormat, null));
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

        overrides?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>The disclaimer App gives the offline polisher.</summary>
    public const string PolishDisclaimer = "本鑑定は六壬神課上の傾向整理としてお読みください。";

    /// <summary>The fixed reply App gives the chat service for a PC where no AI answers.</summary>
    public const string AiUnavailableReply = "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、占いの用語は「流派-マスタ」→「用語辞典」をご覧ください。";

    /// <summary>A loopback port that was free a moment ago, so nothing answers on it.</summary>
    private static int FreeLoopbackPort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>Stands in for WpfConfirmationDialog: gives <see cref="Answer"/> and records each question's title.</summary>
internal sealed class TestConfirmationDialog : IConfirmationDialog
{
    public bool Answer { get; set; } = true;

    public List<string> Titles { get; } = [];

    public bool Confirm(string title, string message)
    {
        Titles.Add(title);
        return Answer;
    }
}

/// <summary>Stands in for WpfSaveLocationPicker: "picks" <see cref="Folder"/> (null = cancelled).</summary>
internal sealed class TestSaveLocationPicker(string? folder) : ISaveLocationPicker
{
    public string? Folder { get; set; } = folder;

    public string? PickFolder(string title, string initialFolder) => Folder;
}
