/*
 * Drives the main window of the Six Ren desk tool, and every path starts from the intake fields.
 * Each intake edit rebuilds a request, composes a chart document and pushes it through
 * `ApplyDocument` and the `LastDocument` setter, which refresh the presenter, library, cockpit
 * views, school comparison and fortune calendars. Customer, appointment, revenue and history
 * screens call FortuneKit use cases synchronously and swallow store failures so the UI stays up.
 * Report preview, PDF, text/RTF, .ics and batch exports all read the last document plus edition
 * and trial state. Trial mode trims the menu, the school list and the customer count, and marks
 * the generated text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Domain;
using FortuneKit.Presentation;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using RikujinPro.Application.Compatibility;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;
using RikujinPro.Presentation.Models;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Rulesets;

namespace RikujinPro.Presentation.ViewModels;

/// <summary>ShellViewModel。六壬神課プロが参照（FortuneKit共有UIパック版）。</summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Trial cap on customer registrations. `CreateCustomer` compares it against the in-memory
    /// `Customers` count, so entries added when the store save failed also count.
    /// </summary>
    public const int TrialCustomerLimit = 5;

    /// <summary>
    /// Fallback practitioner branding handed to the base class through `DefaultProfile`; logo text
    /// and logo image start blank.
    /// </summary>
    internal static readonly PractitionerProfile DefaultBranding = new(
        Brand: "六壬神課プロ鑑定",
        LogoText: "",
        LogoImagePath: "",
        BrandColor: "#1F2A30",
        StampText: "壬",
        Disclaimer: "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    /// <summary>
    /// Builds the chart document for every request: the main reading, each fortune-calendar row,
    /// each school-comparison row and the partner-A chart in pair readings.
    /// </summary>
    private readonly RikujinReadingComposer _readingComposer;
    /// <summary>
    /// Used only for premium output: the full complete report and the addendum appended to standard
    /// premium PDFs.
    /// </summary>
    private readonly RikujinCompleteReportBuilder _completeReportBuilder;
    private readonly IRikujinCompatibilityComposer _compatibilityComposer;
    private readonly ExportPdfReportUseCase _exportPdf;
    /// <summary>
    /// Renders a report request to page images, which are shown in `PreviewPages`; it runs on the
    /// thread pool from `RefreshPreviewAsync`.
    /// </summary>
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    private readonly PolishReadingTextUseCase _polishText;
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;
    /// <summary>
    /// Bundles the premium text/RTF exporter, .ics exporter and batch runner used in the premium
    /// sections near the end of the class.
    /// </summary>
    private readonly RikujinPremiumOfficeServices _office;

    /// <summary>
    /// Backing field for `LastDocument`. Code that reads it directly skips the setter's refresh
    /// chain, so writes must go through the property.
    /// </summary>
    private RikujinReadingDocument? _lastDocument;

    /// <summary>
    /// Profile built by `SaveUserRuleSet` and returned by `CurrentSelectedProfile` for any rule-set
    /// ID that is not one of the two presets. It lasts only for the session.
    /// </summary>
    private RikujinProfile _userProfile;

    /// <summary>
    /// Takes the services App.ConfigureServices registers (the base's own go to the base) and
    /// builds the child screens, which are not registered. Order matters: the user profile and
    /// the child view models exist before the first chart is composed, because selecting the first
    /// school in `ApplyTrialRestrictions` recomputes the chart and refreshes the library, cockpit
    /// and comparison views; the menu exists before `ApplyTrialRestrictions` copies it. The start
    /// screen is opened last, by the base.
    /// </summary>
    public ShellViewModel(
        RikujinReadingComposer readingComposer,
        RikujinCompleteReportBuilder completeReportBuilder,
        IRikujinCompatibilityComposer compatibilityComposer,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer,
        IConfirmationDialog confirmationDialog,
        PolishReadingTextUseCase polishText,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ListReadingSessionsUseCase listReadingSessions,
        InitializePracticeStoreUseCase initializePractice,
        CreateAppointmentUseCase createAppointment,
        ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue,
        GetMonthlyRevenueUseCase getMonthlyRevenue,
        RikujinPremiumOfficeServices office,
        ICockpitNoteStore cockpitNoteStore,
        RikujinCockpitSnapshotBuilder cockpitSnapshotBuilder,
        IPractitionerProfileStore profileStore,
        IReportLayoutStore reportLayoutStore,
        RunFirstDiagnosticsUseCase runFirstDiagnostics,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        GetStartupRouteUseCase getStartupRoute,
        AskAiAssistantUseCase askAiAssistant,
        IAppStateStore appState,
        ISaveLocationPicker saveLocationPicker,
        CreateBackupUseCase createBackup,
        RestoreBackupUseCase restoreBackup)
        : base(runFirstDiagnostics, getLicenseStatus, activateLicense, getStartupRoute, askAiAssistant,
            profileStore, appState, saveLocationPicker, createBackup, restoreBackup)
    {
        _readingComposer = readingComposer;
        _completeReportBuilder = completeReportBuilder;
        _compatibilityComposer = compatibilityComposer;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        _office = office;
        // The standard profile stands in until SaveUserRuleSet builds the user-defined one.
        _userProfile = RikujinProfilePresets.Standard;

        LiveCockpit = new LiveCockpitViewModel(cockpitNoteStore, cockpitSnapshotBuilder, confirmationDialog);
        LibraryViewer = new LibraryViewerViewModel();
        MailReadingPack = new MailReadingPackViewModel(id => ComposeNarrativeFor(id) ?? "", office.MailTemplates, office.MailPdf, profileStore);
        PresentationMode = new PresentationModeViewModel();
        PresentationMode.BackRequested += NavigateToLiveCockpit;
        ReportStudio = new ReportStudioViewModel(reportLayoutStore);

        // The full menu; screens this edition may not open (AppScreenPolicy) are left out.
        EditionNavItems = new[]
        {
            new NavItem(AppScreen.Dashboard, "ダッシュボード"),
            new NavItem(AppScreen.Customers, "顧客管理"),
            new NavItem(AppScreen.Intake, "鑑定実行"),
            new NavItem(AppScreen.Chart, "課式盤"),
            new NavItem(AppScreen.Details, "詳細"),
            new NavItem(AppScreen.Fortune, "運勢"),
            new NavItem(AppScreen.Comparison, "流派比較"),
            new NavItem(AppScreen.Compatibility, "相性鑑定"),
            new NavItem(AppScreen.Group, "グループ相性"),
            new NavItem(AppScreen.Editor, "鑑定文"),
            new NavItem(AppScreen.Pdf, "PDF鑑定書"),
            new NavItem(AppScreen.ReportStudio, "鑑定書スタジオ"),
            new NavItem(AppScreen.LibraryViewer, "解説文庫"),
            new NavItem(AppScreen.LiveCockpit, "ライブ鑑定"),
            new NavItem(AppScreen.MailReadingPack, "メール鑑定パック"),
            new NavItem(AppScreen.PresentationMode, "プレゼンモード"),
            new NavItem(AppScreen.Practice, "実務"),
            new NavItem(AppScreen.Takujitsu, "立式ナビ"),
            new NavItem(AppScreen.Tools, "実務ツール"),
            new NavItem(AppScreen.RuleSetSettings, "流派設定"),
            new NavItem(AppScreen.Master, "用語辞典"),
            new NavItem(AppScreen.Ai, "AIアシスタント"),
            new NavItem(AppScreen.Settings, "設定"),
        }.Where(n => AppScreenPolicy.IsAllowed(n.Screen)).ToList();

        // Fills the menu and the school list and selects the first school, which builds the
        // master rows and composes the first chart.
        ApplyTrialRestrictions();
        LoadCustomers();
        LoadPractice();
        InitializeShell();
    }

    /// <summary>
    /// Chooses one of four names from edition kind and trial state. The window title and sidebar
    /// use the separate properties below, which ignore trial state.
    /// </summary>
    public override string ProductName
        => (AppEdition.Kind == FortuneEditionKind.Premium
                ? (IsTrial ? "六壬神課プロプレミアム鑑定ソフト 体験版" : "六壬神課プロプレミアム鑑定ソフト")
                : (IsTrial ? "六壬神課鑑定ソフト 体験版" : "六壬神課プロ鑑定ソフト"));

    /// <summary>ウィンドウタイトル用（体験版表記は含めない）。</summary>
    public string TitleBarText
        => AppEdition.IsPremium ? "六壬神課プロプレミアム鑑定ソフト" : "六壬神課プロ鑑定ソフト";

    /// <summary>サイドバー/ブランドブロック表示用名称。</summary>
    public string SidebarBrandName
        => AppEdition.IsPremium ? "六壬神課プロプレミアム鑑定" : "六壬神課プロ鑑定";

    /// <summary>エディションタグライン（Professional Edition / Professional Premium Edition）。</summary>
    public string EditionTagline
        => AppEdition.IsPremium ? "Professional Premium Edition" : "Professional Edition";

    /// <summary>プロプレミアム版かどうか（View側のDataContext Boolバインド用）。</summary>
    public bool IsPremiumEdition => AppEdition.IsPremium;

    /// <summary>
    /// Child view model for report layout. The shell exposes it only for binding.
    /// </summary>
    public ReportStudioViewModel ReportStudio { get; }

    public LibraryViewerViewModel LibraryViewer { get; }

    /// <summary>
    /// Receives the current document, profile, customer ID and reading text from
    /// `RefreshLiveCockpit`. It may still be null when early property-change handlers run, hence
    /// the guard there.
    /// </summary>
    public LiveCockpitViewModel LiveCockpit { get; }

    /// <summary>
    /// Folder name the base class uses under Documents. The premium exports below build the same
    /// "RikujinPro" path by hand.
    /// </summary>
    protected override string DocumentsFolderName => "RikujinPro";

    protected override PractitionerProfile DefaultProfile => DefaultBranding;

    public override string AssistantIntroText
        => "アプリの使い方や、六壬神課の用語、表示中の課式についてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";

    public override string AssistantInputPlaceholder
        => "質問を入力（例：昴星課って何？／PDFの保存先を変えたい）";

    /// <summary>
    /// Lets the app run unactivated in trial mode instead of being locked on the activation screen.
    /// </summary>
    protected override bool AllowTrialUsage => true;

    /// <summary>
    /// AI assistant answers only once the license is activated; trial users see the assistant
    /// screen but the base class keeps it disabled.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;

    /// <summary>体験版かどうか（プレビュー焼き印・注意文表示用）。</summary>
    public bool IsTrialEdition => IsTrial;

    /// <summary>体験版バナー表示用の案内文。</summary>
    public string TrialNotice
        => "体験版：課式盤と鑑定文の閲覧のみご利用いただけます。PDF出力-相性鑑定-顧客管理-流派比較-実務は製品版の機能です。";

    /// <summary>
    /// Base-class hooks map activation, dashboard and diagnostics to screens here. Trial users land
    /// on Intake because Dashboard is not in the trial menu.
    /// </summary>
    protected override void NavigateToActivation() => SelectedScreen = AppScreen.Activation;

    protected override void NavigateToDashboard() => SelectedScreen = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;

    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRun;

    /// <summary>
    /// Any license change rebuilds the menu and school list, so activating mid-session widens them
    /// without a restart.
    /// </summary>
    protected override void OnActivationStateChanged()
        => ApplyTrialRestrictions();

    public ObservableCollection<RikujinPro.Presentation.Navigation.NavItem> NavItems { get; } = new();

    public System.Collections.ObjectModel.ObservableCollection<Models.CustomerListItem> Customers { get; } = new();

    /// <summary>
    /// Generated-property hook. A new school changes the master rows and the chart, and the name is
    /// notified by hand because `SelectedRuleSetName` is computed.
    /// </summary>
    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RebuildMasterRows();
        RecomputeChart();
    }

    // ---- 流派（ルールセット）----

    public ObservableCollection<Models.RuleSetViewItem> RuleSets { get; } = new();

    public ObservableCollection<Models.RuleSetComparisonRow> RuleSetComparisonRows { get; } = new();

    /// <summary>
    /// Built once at construction; the sixty-pair table does not depend on the selected school.
    /// </summary>
    public IReadOnlyList<SexagenaryXunRow> SexagenaryTable { get; private set; } = SexagenaryXunBuilder.Build();

    /// <summary>プロプレミアム版/通常版それぞれの通常メニュー。</summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; }

    /// <summary>
    /// A fresh four-item array on each read. `ApplyTrialRestrictions` copies it into `NavItems`, so
    /// the bound collection instance never changes.
    /// </summary>
    private static IReadOnlyList<NavItem> TrialNavItems => new[]
    {
        new NavItem(AppScreen.Intake, "鑑定実行"),
        new NavItem(AppScreen.Chart, "課式盤"),
        new NavItem(AppScreen.Editor, "鑑定文"),
        new NavItem(AppScreen.Settings, "設定"),
    };

    /// <summary>
    /// Rebuilds the menu and school list for the current trial state. It must run whenever
    /// activation changes because `SyncNavSelection` and `SelectedRuleSetName` both read these
    /// collections.
    /// </summary>
    private void ApplyTrialRestrictions()
    {
        var trial = IsTrial;
        NavItems.Clear();
        foreach (var item in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(item);
        }

        // 流派一覧-体験版は標準方式（プリセット）のみ（比較方式・ユーザー定義は製品版限定）
        var visibleProfiles = trial
            ? new List<RikujinProfile> { RikujinProfilePresets.Standard }
            : RikujinProfilePresets.GetAll().ToList();
        RuleSets.Clear();
        foreach (var profile in visibleProfiles)
        {
            RuleSets.Add(new Models.RuleSetViewItem(
                profile.Id,
                profile.DisplayName,
                RuleSetDescription(profile),
                IsEditable: profile.Id == "USER_DEFINED"));
        }
        // If the selected school is no longer listed, for example a user-defined one when
        // switching to trial, falls back to the first entry. That assignment fires
        // `OnSelectedRuleSetIdChanged`, which also recomputes the chart.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        // Runs even when the selection did not change, so the master rows match the current
        // profile after every restriction pass.
        RebuildMasterRows();
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(TrialNotice));
    }

    /// <summary>
    /// Description text keyed by preset ID; any other ID, including "USER_DEFINED", gets the
    /// editable-axes text.
    /// </summary>
    private static string RuleSetDescription(RikujinProfile profile)
        => profile.Id switch
        {
            "JP_STANDARD_CHUKI" => "中気基準-旧法貴人-深浅法渉害（spec §3の既定値。契約 §3の JP_STANDARD_CHUKI）。",
            "JP_SETSU" => "月将を節基準（古法・月建の六合）に切り替えたプリセット。",
            _ => "月将基準-貴人新旧-渉害法の3軸を編集できます（流派設定画面）。",
        };

    /// <summary>現在選択中の流派プロファイル（プリセット/ユーザー定義を解決）。</summary>
    private RikujinProfile CurrentSelectedProfile()
        => SelectedRuleSetId switch
        {
            "JP_STANDARD_CHUKI" => RikujinProfilePresets.Standard,
            "JP_SETSU" => RikujinProfilePresets.Setsu,
            _ => _userProfile,
        };

    /// <summary>
    /// Falls back to the standard label when the selected ID is not in `RuleSets`, such as an ID
    /// left over from a wider edition.
    /// </summary>
    public string SelectedRuleSetName
        => RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName ?? "標準";

    public IReadOnlyList<GlossaryEntry> GlossaryRows => MasterCatalog.Glossary;

    /// <summary>
    /// Setting `MasterRows` through the generated property raises change notification, so the
    /// dictionary view updates without more calls.
    /// </summary>
    private void RebuildMasterRows()
        => MasterRows = MasterCatalog.BuildMasterRows(CurrentSelectedProfile());

    /// <summary>
    /// Two labels per axis. `SaveUserRuleSet` turns the picked label back into the enum with
    /// `RuleSetAxisLabels.Parse`, so these lists and the parser must use the same label set.
    /// </summary>
    public IReadOnlyList<string> UserYuejiangOptions { get; } = new[]
    {
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Yuejiang, YuejiangBoundary.Chuki),
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Yuejiang, YuejiangBoundary.Setsu),
    };

    public IReadOnlyList<string> UserKijinOptions { get; } = new[]
    {
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Kijin, KijinMethod.Kyuho),
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Kijin, KijinMethod.Shinpo),
    };

    public IReadOnlyList<string> UserShogaiOptions { get; } = new[]
    {
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shogai, ShogaiMethod.Shinsen),
        RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shogai, ShogaiMethod.Kojo),
    };

    /// <summary>
    /// Holds a preset ID or "USER_DEFINED"; `CurrentSelectedProfile` and `RuleSetDescription` both
    /// branch on these exact strings.
    /// </summary>
    [ObservableProperty]
    private string _selectedRuleSetId;

    [ObservableProperty]
    private IReadOnlyList<Models.MasterRow> _masterRows;

    [ObservableProperty]
    private string _userYuejiang;

    [ObservableProperty]
    private string _userKijin;

    [ObservableProperty]
    private string _userShogai;

    [ObservableProperty]
    private string _userRuleSetStatus;

    /// <summary>月将基準・貴人・渉害法の3軸で作るユーザー定義プロファイルを保存。</summary>
    [RelayCommand]
    private void SaveUserRuleSet()
    {
        // Replaces the whole user profile from the three axis pickers. Nothing is written to
        // storage, so it is gone after restart.
        _userProfile = RikujinProfilePresets.UserDefined(
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Yuejiang, UserYuejiang),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Kijin, UserKijin),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Shogai, UserShogai));
        UserRuleSetStatus = "ユーザー定義流派を保存しました（このセッション中のみ有効。永続化はWave3で対応予定）。";
        // Recomputes only when the user-defined school is the active one; otherwise the new
        // profile shows up only in the comparison table on the next document refresh.
        if (SelectedRuleSetId == "USER_DEFINED")
        {
            RebuildMasterRows();
            RecomputeChart();
        }
    }

    // ---- ナビゲーション ----

    [ObservableProperty]
    private AppScreen _selectedScreen = AppScreen.FirstRun;

    /// <summary>
    /// Title for the header. Any screen without a case falls back to the product name.
    /// </summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRun => "初回起動-自動診断",
        AppScreen.Activation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.Customers => "顧客管理",
        AppScreen.Intake => "鑑定入力-鑑定実行",
        AppScreen.Chart => "課式盤",
        AppScreen.Details => "詳細（課体-占的別-神殺-年命行年）",
        AppScreen.Fortune => "運勢（年運-月運-日運）",
        AppScreen.Comparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.Group => "グループ相性",
        AppScreen.Editor => "鑑定文エディタ",
        AppScreen.Pdf => "PDF鑑定書作成",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.LibraryViewer => "解説文庫",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.PresentationMode => "プレゼンモード（対面鑑定の大画面表示）",
        AppScreen.Practice => "実務（予約-売上管理）",
        AppScreen.Takujitsu => "立式ナビ（看板機能）",
        AppScreen.Tools => "実務ツール（六十干支-旬空早見表）",
        AppScreen.RuleSetSettings => "流派設定",
        AppScreen.Master => "用語辞典",
        AppScreen.Ai => "AIアシスタント（使い方-用語の案内）",
        AppScreen.Settings => "設定-バックアップ-ライセンス",
        _ => ProductName,
    };

    /// <summary>ユーザー操作に対応するナビ選択の再計算中はSelectedScreen書き戻しループを抑止。</summary>
    private bool _isSyncingNav;

    /// <summary>
    /// Two-way with `SelectedScreen`: the list writes screens through `OnSelectedNavItemChanged`,
    /// and screen changes write back through `SyncNavSelection`.
    /// </summary>
    [ObservableProperty]
    private RikujinPro.Presentation.Navigation.NavItem _selectedNavItem;

    /// <summary>
    /// Guard chain for every screen change. Setting `SelectedScreen` inside this hook re-enters it
    /// with the new value, so a locked app always ends on Activation and a disallowed screen is
    /// replaced by the start screen, which is checked again.
    /// </summary>
    partial void OnSelectedScreenChanged(AppScreen value)
    {
        if (IsLocked && value != AppScreen.Activation)
        {
            SelectedScreen = AppScreen.Activation;
            return;
        }
        if (!AppScreenPolicy.IsAllowed(value))
        {
            SelectedScreen = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
            return;
        }
        // Reached only for an accepted screen, so redirected values never update the title or menu
        // selection twice.
        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
    }

    /// <summary>
    /// Ignores changes made by `SyncNavSelection` itself (flag set) and null selections from
    /// clearing `NavItems`; only user picks move the screen.
    /// </summary>
    partial void OnSelectedNavItemChanged(RikujinPro.Presentation.Navigation.NavItem value)
    {
        if (_isSyncingNav || value == null)
        {
            return;
        }
        SelectedScreen = value.Screen;
    }

    /// <summary>現在の画面に応じてナビ項目の選択状態を再計算（下部ボタン等からの逆方向にも追従）。</summary>
    private void SyncNavSelection()
    {
        // 開始・確認（初回/認証）画面中はナビ選択を動かさない（開始を選択状態のままにする）。
        var startFallback = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
        // First run and activation have no menu entry, so the start screen stays highlighted.
        var target = SelectedScreen is AppScreen.FirstRun or AppScreen.Activation
            ? startFallback
            : SelectedScreen;
        // The flag stops the `SelectedNavItem` assignment from echoing back into `SelectedScreen`.
        // The finally block clears it even if a binding handler throws.
        _isSyncingNav = true;
        try
        {
            // Three-step fallback: the exact screen, then the start screen, then the first item. A
            // screen reached by a button but absent from the trial menu still leaves a highlighted
            // entry.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                ?? NavItems.FirstOrDefault();
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    [RelayCommand]
    private void Navigate(AppScreen screen) => SelectedScreen = screen;

    private void NavigateToLiveCockpit()
        => SelectedScreen = RikujinPro.Presentation.Navigation.AppScreen.LiveCockpit;

    // ---- 鑑定入力 ----

    [ObservableProperty]
    private string _intakeDisplayName = "山田 太郎";

    /// <summary>
    /// Date and time are kept as separate text and parsed together by `TryParseMoment`. Initial
    /// values are the moment the view model was created.
    /// </summary>
    [ObservableProperty]
    private string _intakeMomentDateText = DateTime.Now.ToString("yyyy/MM/dd");

    [ObservableProperty]
    private string _intakeMomentTimeText = DateTime.Now.ToString("HH:mm");

    [ObservableProperty]
    private string _selectedPurposeLabel = PurposeCatalog.Default.Label;

    /// <summary>占時の手動指定（自動/子/丑…）。既定は自動算出。</summary>
    [ObservableProperty]
    private string _selectedSenJiOverrideLabel = AutoSenJiLabel;

    /// <summary>
    /// Sentinel entry at the top of `SenJiOverrideOptions`; any other selection is parsed as a
    /// branch label.
    /// </summary>
    private const string AutoSenJiLabel = "自動（鑑定基準日時から算出）";

    public IReadOnlyList<string> PurposeOptions { get; } = PurposeCatalog.Labels;

    /// <summary>
    /// Options are the auto label followed by `BranchLabels.Labels`, so index 0 always means
    /// "compute from the moment".
    /// </summary>
    public IReadOnlyList<string> SenJiOverrideOptions { get; } =
        new[] { AutoSenJiLabel }
            .Concat(BranchLabels.Labels)
            .ToList();

    [ObservableProperty]
    private string _intakeBirthDateText = "1990/01/15";

    [ObservableProperty]
    private string _intakeGenderText = "男";

    public IReadOnlyList<string> IntakeGenderOptions { get; } = new[] { "男", "女", "不明" };

    /// <summary>
    /// Every intake field recomputes the chart on each change. Through the `LastDocument` setter
    /// this also refreshes the calendars and comparison table.
    /// </summary>
    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();

    partial void OnIntakeMomentDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeMomentTimeTextChanged(string value) => RecomputeChart();

    partial void OnSelectedPurposeLabelChanged(string value) => RecomputeChart();

    partial void OnSelectedSenJiOverrideLabelChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeGenderTextChanged(string value) => RecomputeChart();

    /// <summary>
    /// Turns the intake text fields into a reading request. It returns null with a message only for
    /// a blank name or an unparsable date; other bad input is quietly replaced.
    /// </summary>
    private RikujinReadingRequest? BuildReadingRequestFromIntake(out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(IntakeDisplayName))
        {
            error = "氏名を入力してください。";
            return null;
        }
        if (!TryParseMoment(IntakeMomentDateText, IntakeMomentTimeText, out var moment))
        {
            error = "鑑定基準日時は yyyy/MM/dd と HH:mm 形式で入力してください。";
            return null;
        }
        Branch? senJiOverride = null;
        // A label that `ParseBranch` rejects leaves the override null, so the reading uses the
        // automatic hour branch.
        if (SelectedSenJiOverrideLabel != AutoSenJiLabel)
        {
            try
            {
                senJiOverride = ChartLabels.ParseBranch(SelectedSenJiOverrideLabel);
            }
            catch (FormatException)
            {
                // 退避：自動のまま
            }
        }
        // An unparsable birth date becomes null instead of failing the request, so a reading can
        // run without one.
        DateOnly? birthDate = DateOnly.TryParse(IntakeBirthDateText, out var parsedBirthDate)
            ? parsedBirthDate
            : null;
        // Any gender text other than the two exact labels maps to Unknown.
        var gender = IntakeGenderText == "男" ? Gender.Male : IntakeGenderText == "女" ? Gender.Female : Gender.Unknown;
        var profile = CurrentSelectedProfile();
        var sentekiId = PurposeCatalog.IdOf(SelectedPurposeLabel);
        // The trimmed name is sent but the selected customer's ID is attached unchanged, even if
        // the name field was edited after the customer was picked.
        return new RikujinReadingRequest(IntakeDisplayName.Trim(), SelectedCustomer?.CustomerId, moment, profile, sentekiId, senJiOverride, birthDate, gender);
    }

    /// <summary>
    /// A missing or bad time does not fail: text such as "25:99" yields 12:00 on the parsed date.
    /// Only the date decides success.
    /// </summary>
    private static bool TryParseMoment(string dateText, string timeText, out DateTime moment)
    {
        moment = default;
        if (!DateOnly.TryParse(dateText, out var date))
        {
            return false;
        }
        var time = TimeOnly.TryParse(timeText, out var parsedTime) ? parsedTime : new TimeOnly(12, 0);
        moment = date.ToDateTime(time);
        return true;
    }

    /// <summary>
    /// Explicit run command. It composes on the thread pool, applies the result, records a history
    /// session for the selected customer, then opens the chart screen.
    /// </summary>
    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        var request = BuildReadingRequestFromIntake(out var error);
        if (request == null)
        {
            StatusMessage = error;
            return;
        }
        try
        {
            // After the await, execution continues on the captured UI context, so `ApplyDocument`
            // can update bound properties and collections.
            var document = await Task.Run(() => _readingComposer.Compose(request));
            ApplyDocument(document);
            if (SelectedCustomer != null)
            {
                try
                {
                    // The history entry stores only customer, school ID and purpose label; the
                    // remaining fields are passed as empty strings.
                    await _createReadingSession.ExecuteAsync(new CreateReadingSessionRequest(
                        SelectedCustomer.CustomerId,
                        request.Profile.Id,
                        PurposeCatalog.Label(request.SentekiId),
                        "",
                        "",
                        "",
                        "",
                        ""));
                }
                catch
                {
                    // 履歴の保存に失敗しても鑑定結果の表示は続ける
                }
            }
            // Reached even when the history save failed, because that inner catch swallows the
            // error.
            StatusMessage = "鑑定を実行しました。";
            SelectedScreen = AppScreen.Chart;
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    // ---- 課式算出・鑑定文 ----

    [ObservableProperty]
    private ChartPresenter? _presenter;

    /// <summary>
    /// Generated narrative for display; trial builds carry the footer notice.
    /// </summary>
    [ObservableProperty]
    private string _previewText;

    /// <summary>鑑定文エディタで編集した最終テキスト（PDF・書き出しに使用）。</summary>
    [ObservableProperty]
    private string _readingEditorText;

    /// <summary>
    /// Subject key of the last applied document. `ApplyDocument` uses it to decide whether to
    /// regenerate the editor text, and `ExportOfficeText` uses it to decide whether the editor text
    /// belongs to the current document.
    /// </summary>
    private string? _readingSubjectKey;

    /// <summary>体験版で鑑定文の末尾に付ける案内文。</summary>
    private const string TrialTextFooterNotice = "\n\n----\n※体験版では、課式盤と鑑定文の閲覧までをお試しいただけます。PDF鑑定書-相性鑑定-顧客管理-流派比較-実務は製品版の機能です。";

    /// <summary>
    /// Keeps the cockpit, mail pack and presentation views in step with every edit, not only with
    /// new documents.
    /// </summary>
    partial void OnReadingEditorTextChanged(string value) => RefreshLiveCockpit();

    /// <summary>
    /// Silent counterpart of `ExecuteReadingAsync`: it composes on the calling thread, neither
    /// changes screen nor records history, and drops every failure so half-typed input does not
    /// show errors.
    /// </summary>
    public void RecomputeChart()
    {
        var request = BuildReadingRequestFromIntake(out var error);
        if (request == null)
        {
            return;
        }
        try
        {
            var document = _readingComposer.Compose(request);
            ApplyDocument(document);
        }
        catch
        {
            // 入力が完成していない間は静かに更新を中断する
        }
    }

    /// <summary>
    /// Order matters: the editor text is set before `LastDocument`, so the refresh chain from the
    /// setter passes the new text to the cockpit views.
    /// </summary>
    private void ApplyDocument(RikujinReadingDocument document)
    {
        var narrative = BuildReadingNarrative(document);
        PreviewText = ApplyTrialTextCap(narrative);
        // 鑑定文エディタは対象者が変わった時だけ再自動生成（体験版では案内文を付加）。
        var subjectKey = document.Subject.SubjectKey;
        // Regenerates when the editor is empty or a different subject arrives. Edits survive
        // recomputes for the same subject, such as a time change, while a new customer replaces
        // the text.
        if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
        {
            ReadingEditorText = ApplyTrialTextCap(narrative);
        }
        // Updated after the comparison above, so the next call compares against this document's
        // subject.
        _readingSubjectKey = subjectKey;
        LastDocument = document;
    }

    /// <summary>
    /// Change-checked setter: `RefreshPresenter` runs only when the reference actually differs, and
    /// every new document triggers the full refresh chain.
    /// </summary>
    public RikujinReadingDocument? LastDocument
    {
        get => _lastDocument;
        private set
        {
            if (SetProperty(ref _lastDocument, value))
            {
                RefreshPresenter();
            }
        }
    }

    /// <summary>
    /// Fans one document out to every dependent view. A null document clears the presenter but
    /// still refreshes the cockpit, comparison and calendars.
    /// </summary>
    private void RefreshPresenter()
    {
        // Presenter is the gate for chart-based previews in `BuildPreviewRequest`; null means no
        // chart report can be built.
        Presenter = _lastDocument == null ? null : new ChartPresenter(_lastDocument);
        LibraryViewer.SetDocument(_lastDocument);
        RefreshLiveCockpit();
        RebuildRuleSetComparison();
        // Fortune calendars compose about 16 yearly, 12 monthly and up to 31 daily documents, so
        // each new document costs around sixty compositions.
        RefreshFortuneCycles();
    }

    /// <summary>
    /// Appends the trial footer only in trial mode and only to non-empty text, so an empty
    /// narrative stays empty.
    /// </summary>
    private string ApplyTrialTextCap(string text)
    {
        if (!IsTrial || string.IsNullOrEmpty(text))
        {
            return text;
        }
        return text + TrialTextFooterNotice;
    }

    /// <summary>
    /// Builds the plain-text reading in fixed section order: overview, four lessons, three
    /// transmissions, the guide steps, optional special patterns, one block per purpose, optional
    /// spirits, optional year-destiny, premium deep readings, then the general summary.
    /// </summary>
    private static string BuildReadingNarrative(RikujinReadingDocument doc)
    {
        var sb = new StringBuilder();
        var overview = doc.Overview;
        sb.AppendLine("【課式の概要】");
        sb.AppendLine($"{doc.Subject.DisplayName} 様の課式（{doc.Chart.Moment:yyyy年M月d日 HH時mm分}-{overview.SolarTermName}）です。");
        sb.AppendLine($"四柱: {overview.YearPillarKanji}年-{overview.MonthPillarKanji}月-{overview.DayPillarKanji}日-{overview.HourPillarKanji}時。月将は{overview.GetsushoName}（{overview.GetsushoBranchKanji}）、占時は{overview.SenJiKanji}です。");
        // The incomplete-lessons note is appended only when `IsFubi` is set; otherwise the line
        // ends after the void branches.
        sb.AppendLine($"貴人は{overview.KijinBranchKanji}（{overview.DayNightLabel}-{overview.JunpuGyakuFuLabel}）。旬空は{string.Join("-", overview.KuBoKanji)}です。" + (overview.IsFubi ? "四課は不備（3課）です。" : ""));
        sb.AppendLine($"{overview.SomonMethodName}により三伝が導かれ、課体は{overview.Katai.Name}（{overview.Katai.Method}）です。{overview.SomonReason}");
        sb.AppendLine($"採用した流派プロファイル: {overview.ProfileDisplayName}");
        sb.AppendLine();
        sb.AppendLine("【四課】");
        foreach (var shika in doc.Shika)
        {
            // A "-" label means no conquest and is shown as "なし".
            var koku = shika.KokuLabel == "-" ? "なし" : shika.KokuLabel;
            sb.AppendLine($"- 第{shika.Index}課: 上-{shika.UpperKanji}（{shika.TenshouName}）-下-{shika.LowerKanji}-剋-{koku}");
        }
        sb.AppendLine();
        sb.AppendLine("【三伝】");
        foreach (var den in doc.Sanden)
        {
            sb.AppendLine($"- {den.PositionLabel}: {den.BranchKanji}（{den.TenshouName}-{den.RokushinLabel}）{(den.IsKuBo ? "旬空" : "")}");
            sb.AppendLine($"  {den.BranchReadingText}");
            sb.AppendLine($"  {den.RokushinReadingText}");
        }
        sb.AppendLine();
        sb.AppendLine("【立式ナビ（看板機能）】");
        // Steps are sorted by `Order` rather than kept in list order, so the composer's ordering
        // does not matter.
        foreach (var step in doc.RisshikiNav.Steps.OrderBy(s => s.Order))
        {
            sb.AppendLine($"- {step.Title}: {step.Detail}");
        }
        sb.AppendLine(doc.RisshikiNav.PositionGuideText);
        sb.AppendLine();
        // The header is written only when either list has entries, so charts with no pattern
        // produce no empty section.
        if (doc.KataiSection.Katai.Count > 0 || doc.KataiSection.Kakukyoku.Count > 0)
        {
            sb.AppendLine("【課体・特殊格】");
            foreach (var katai in doc.KataiSection.Katai)
            {
                sb.AppendLine($"- {katai.Name}（{katai.Method}）: {katai.Meaning}");
            }
            foreach (var kakukyoku in doc.KataiSection.Kakukyoku)
            {
                sb.AppendLine($"- {kakukyoku.Name}: {kakukyoku.Meaning}");
            }
            sb.AppendLine();
        }
        foreach (var senteki in doc.Senteki)
        {
            sb.AppendLine($"【占的別鑑定（{senteki.SentekiLabel}）】");
            sb.AppendLine($"吉凶: {senteki.Level}");
            sb.AppendLine(senteki.LeadText);
            sb.AppendLine(senteki.ConclusionText);
            sb.AppendLine();
        }
        if (doc.Shinsatsu.Hits.Count > 0)
        {
            sb.AppendLine("【神殺】");
            foreach (var shin in doc.Shinsatsu.Hits)
            {
                sb.AppendLine($"- {shin.Name}（{ChartLabels.ToKanji(shin.Branch)}）: {shin.Meaning}");
            }
            sb.AppendLine();
        }
        if (doc.Nenmei is { } nenmei)
        {
            sb.AppendLine("【年命-行年】");
            sb.AppendLine($"年命は{nenmei.NenmeiBranchKanji}、行年は{nenmei.KounenBranchKanji}（{nenmei.DirectionLabel}-虚歳{nenmei.Age}）です。");
            sb.AppendLine();
        }
        // Appends premium deep readings at this position; what it writes for an empty list is
        // decided by the selector.
        RikujinDeepReadingSelector.AppendTo(sb, doc.PremiumDeepReadings);
        sb.AppendLine("【総合所見】");
        // Falls back to a one-line summary from the overview when no section is labelled "総合".
        var general = GeneralOf(doc);
        if (general != null)
        {
            sb.AppendLine(general.LeadText);
            sb.AppendLine(general.ConclusionText);
        }
        else
        {
            sb.AppendLine($"課式全体は{doc.Overview.SomonMethodName}により三伝が導かれ、課体は{doc.Overview.Katai.Name}です。");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Calendar year and month default to the current ones. Changing the year refreshes months and
    /// days; changing the month refreshes days only.
    /// </summary>
    [ObservableProperty]
    private int _fortuneYear = DateTime.Now.Year;

    [ObservableProperty]
    private int _fortuneMonth = DateTime.Now.Month;

    partial void OnFortuneYearChanged(int value) => RefreshMonthlyFortunes();

    partial void OnFortuneMonthChanged(int value) => RefreshDailyFortunes();

    /// <summary>運勢カレンダー用・現在のプロフィールで年別の総合運程を算出して並べる。</summary>
    public ObservableCollection<FortuneCycleRow> YearlyFortunes { get; } = new();

    public ObservableCollection<FortuneCycleRow> MonthlyFortunes { get; } = new();

    public ObservableCollection<FortuneCycleRow> DailyFortunes { get; } = new();

    /// <summary>
    /// Sixteen years: if the current year is Y, options run from Y-6 to Y+9, and the yearly table
    /// composes a chart for each.
    /// </summary>
    public IReadOnlyList<int> FortuneYearOptions { get; } =
        Enumerable.Range(DateTime.Now.Year - 6, 16).ToList();

    public IReadOnlyList<int> FortuneMonthOptions { get; } = Enumerable.Range(1, 12).ToList();

    /// <summary>
    /// The monthly refresh also rebuilds the days, so this covers all three tables.
    /// </summary>
    private void RefreshFortuneCycles()
    {
        RefreshYearlyFortunes();
        RefreshMonthlyFortunes();
    }

    /// <summary>
    /// Calendar charts use the intake name, or a fixed label when it is blank, because the request
    /// needs a name.
    /// </summary>
    private string FortuneSubjectName
        => string.IsNullOrWhiteSpace(IntakeDisplayName) ? "運勢確認" : IntakeDisplayName;

    /// <summary>
    /// Exact label match; the first matching purpose section wins.
    /// </summary>
    private static RikujinSentekiSection? GeneralOf(RikujinReadingDocument doc)
        => doc.Senteki.FirstOrDefault(s => s.SentekiLabel == "総合");

    private void RefreshYearlyFortunes()
    {
        YearlyFortunes.Clear();
        var subjectName = FortuneSubjectName;
        var profile = CurrentSelectedProfile();
        foreach (var year in FortuneYearOptions)
        {
            try
            {
                // Each year is sampled at noon on its first day with the "general" purpose and no
                // birth data or override, so rows reflect the moment and school only.
                var moment = new DateTime(year, 1, 1, 12, 0, 0);
                var doc = _readingComposer.Compose(new RikujinReadingRequest(subjectName, null, moment, profile, PurposeCatalog.General, null, null, Gender.Unknown));
                var general = GeneralOf(doc);
                YearlyFortunes.Add(new FortuneCycleRow(
                    $"{year}年",
                    doc.Overview.YearPillarKanji,
                    general?.Level ?? "-",
                    general?.Score ?? 0,
                    IsCurrent: year == DateTime.Now.Year));
            }
            catch
            {
                // 算出不能の年は飛ばして次へ
            }
        }
    }

    private void RefreshMonthlyFortunes()
    {
        MonthlyFortunes.Clear();
        var subjectName = FortuneSubjectName;
        var profile = CurrentSelectedProfile();
        // Computed once before the loop so every row is marked against the same current year and
        // month.
        var isCurrentYear = FortuneYear == DateTime.Now.Year;
        var currentMonth = DateTime.Now.Month;
        for (var month = 1; month <= 12; month++)
        {
            try
            {
                // Sampled at noon on the first of each month of `FortuneYear`.
                var moment = new DateTime(FortuneYear, month, 1, 12, 0, 0);
                var doc = _readingComposer.Compose(new RikujinReadingRequest(subjectName, null, moment, profile, PurposeCatalog.General, null, null, Gender.Unknown));
                var general = GeneralOf(doc);
                MonthlyFortunes.Add(new FortuneCycleRow(
                    $"{month}月",
                    doc.Overview.MonthPillarKanji,
                    general?.Level ?? "-",
                    general?.Score ?? 0,
                    IsCurrent: isCurrentYear && month == currentMonth));
            }
            catch
            {
                // 算出不能の月は飛ばして次へ
            }
        }
        RefreshDailyFortunes();
    }

    private void RefreshDailyFortunes()
    {
        DailyFortunes.Clear();
        var subjectName = FortuneSubjectName;
        var profile = CurrentSelectedProfile();
        // `FortuneMonth` must be 1–12 for `DaysInMonth`; the bound options supply only that range.
        // A leap-year February gives 29 rows.
        var days = System.DateTime.DaysInMonth(FortuneYear, FortuneMonth);
        var isCurrentMonth = FortuneYear == DateTime.Now.Year && FortuneMonth == DateTime.Now.Month;
        for (var day = 1; day <= days; day++)
        {
            try
            {
                // Sampled at noon of each day; failed days are skipped like years and months.
                var moment = new DateTime(FortuneYear, FortuneMonth, day, 12, 0, 0);
                var doc = _readingComposer.Compose(new RikujinReadingRequest(subjectName, null, moment, profile, PurposeCatalog.General, null, null, Gender.Unknown));
                var general = GeneralOf(doc);
                DailyFortunes.Add(new FortuneCycleRow(
                    $"{day}日",
                    doc.Overview.DayPillarKanji,
                    general?.Level ?? "-",
                    general?.Score ?? 0,
                    IsCurrent: isCurrentMonth && day == DateTime.Now.Day));
            }
            catch
            {
                // 算出不能の日は飛ばして次へ
            }
        }
    }

    /// <summary>標準（中気基準）と節基準を並べる。ユーザー定義流派があればその列も含める。</summary>
    private void RebuildRuleSetComparison()
    {
        // Cleared first, so an early return leaves the table empty instead of stale.
        RuleSetComparisonRows.Clear();
        var moment = _lastDocument?.Chart.Moment;
        // Needs either a document or a parsable intake date. Without a document it computes at the
        // current time, not the intake moment.
        if (moment == null && !TryParseMoment(IntakeMomentDateText, IntakeMomentTimeText, out _))
        {
            return;
        }
        var momentValue = moment ?? DateTime.Now;
        var subjectName = FortuneSubjectName;
        var profiles = new List<RikujinProfile>
        {
            RikujinProfilePresets.Standard,
            RikujinProfilePresets.Setsu,
        };
        // The user column appears only once `_userProfile` carries the "USER_DEFINED" ID.
        if (_userProfile.Id == "USER_DEFINED")
        {
            profiles.Add(_userProfile);
        }
        foreach (var profile in profiles)
        {
            try
            {
                var doc = _readingComposer.Compose(new RikujinReadingRequest(subjectName, null, momentValue, profile, PurposeCatalog.General, null, null, Gender.Unknown));
                // Each column shows month general, noble and method/lesson type, so differences
                // between schools line up row by row.
                RuleSetComparisonRows.Add(new Models.RuleSetComparisonRow(
                    DisplayName: profile.DisplayName,
                    GetsushoSummary: $"月将 {doc.Overview.GetsushoName}（{doc.Overview.GetsushoBranchKanji}）",
                    KijinSummary: $"貴人 {doc.Overview.KijinBranchKanji}（{doc.Overview.DayNightLabel}）",
                    SomonKataiSummary: $"{doc.Overview.SomonMethodName}-課体{doc.Overview.Katai.Name}",
                    DifferenceMemo: DiffMemo(profile)));
            }
            catch
            {
                // 算出できないプロファイルは飛ばす
            }
        }
    }

    /// <summary>
    /// Lists only the axes that differ from the standard values. A profile that differs only on the
    /// month-general axis gets just that label; one matching on all three axes reads "標準条件と同一".
    /// </summary>
    private static string DiffMemo(RikujinProfile p)
    {
        if (p.Id == "JP_STANDARD_CHUKI")
        {
            return "標準条件（中気基準-旧法貴人-深浅法渉害）";
        }
        var parts = new List<string>();
        if (p.Yuejiang != YuejiangBoundary.Chuki)
        {
            parts.Add(RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Yuejiang, p.Yuejiang));
        }
        if (p.Kijin != KijinMethod.Kyuho)
        {
            parts.Add(RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Kijin, p.Kijin));
        }
        if (p.Shogai != ShogaiMethod.Shinsen)
        {
            parts.Add(RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shogai, p.Shogai));
        }
        return parts.Count == 0 ? "標準条件と同一" : string.Join("-", parts);
    }

    // ---- 顧客管理 ----

    public ObservableCollection<Models.SelectableMember> GroupMembers { get; } = new();

    public ObservableCollection<Models.CustomerAlert> BirthdayAlerts { get; } = new();

    public ObservableCollection<Models.ReadingHistoryRow> ReadingHistory { get; } = new();

    public IReadOnlyList<string> GenderOptions { get; } = new[] { "男", "女", "不明" };

    [ObservableProperty]
    private string _newCustomerDisplayName = "";

    [ObservableProperty]
    private string _newCustomerKana = "";

    [ObservableProperty]
    private string _newCustomerBirthDateText = "";

    [ObservableProperty]
    private string _newCustomerBirthTimeText = "";

    [ObservableProperty]
    private string _newCustomerGenderText = "不明";

    [ObservableProperty]
    private string _newCustomerMemo = "";

    [ObservableProperty]
    private string _readingHistoryStatus = "";

    [ObservableProperty]
    private string _alertSummary = "";

    [ObservableProperty]
    private Models.CustomerListItem? _selectedCustomer;

    /// <summary>
    /// Drives the delete command's CanExecute; `OnSelectedCustomerChanged` raises both
    /// notifications by hand because this is computed.
    /// </summary>
    public bool CanDeleteSelectedCustomer => SelectedCustomer != null;

    /// <summary>
    /// Copying name, birth date and gender into the intake fields fires three property hooks, so
    /// one selection recomputes the chart up to three times before the history reloads.
    /// </summary>
    partial void OnSelectedCustomerChanged(Models.CustomerListItem? value)
    {
        RefreshLiveCockpit();
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        // Clearing the selection leaves the intake fields as they were; only the history and
        // cockpit update.
        if (value != null)
        {
            IntakeDisplayName = value.DisplayName;
            IntakeBirthDateText = value.BirthDate.ToString("yyyy/MM/dd");
            IntakeGenderText = value.GenderLabel;
        }
        RefreshReadingHistory();
    }

    /// <summary>
    /// Blocks on async use cases, so it runs synchronously on the caller's thread. It makes sure
    /// the store exists and then loads up to 100 customers with an empty query.
    /// </summary>
    private void LoadCustomers()
    {
        try
        {
            _initializeCustomerStore.ExecuteAsync().GetAwaiter().GetResult();
            Customers.Clear();
            GroupMembers.Clear();
            foreach (var dto in _searchCustomers.ExecuteAsync(new CustomerSearchQuery("", 100)).GetAwaiter().GetResult())
            {
                // A blank last theme is shown as "未実行" so the column is never empty.
                var item = new Models.CustomerListItem(dto.CustomerId, dto.DisplayName, dto.Kana, dto.BirthDate, dto.BirthTime, GenderLabel(dto.Gender), string.IsNullOrWhiteSpace(dto.LastReadingTheme) ? "未実行" : dto.LastReadingTheme);
                Customers.Add(item);
                GroupMembers.Add(new Models.SelectableMember(item));
            }
        }
        catch
        {
            // DB未初回でも画面を落とさない
        }
    }

    /// <summary>
    /// Validates name, birth date and the trial cap before touching the store, so rejected input
    /// changes neither the list nor the database.
    /// </summary>
    [RelayCommand]
    private void CreateCustomer()
    {
        if (string.IsNullOrWhiteSpace(NewCustomerDisplayName))
        {
            StatusMessage = "氏名を入力してください。";
            return;
        }
        if (!DateOnly.TryParse(NewCustomerBirthDateText, out var birthDate))
        {
            StatusMessage = "生年月日は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        // `>=` means the sixth registration is refused when the cap is 5.
        if (IsTrial && Customers.Count >= TrialCustomerLimit)
        {
            StatusMessage = $"体験版では顧客登録は{TrialCustomerLimit}件までです。ライセンス認証で無制限になります（設定-ライセンス）。";
            return;
        }
        var birthTime = TimeOnly.TryParse(NewCustomerBirthTimeText, out var bt) ? (TimeOnly?)bt : null;
        var gender = NewCustomerGenderText == "男" ? Gender.Male : NewCustomerGenderText == "女" ? Gender.Female : Gender.Unknown;
        // The time-based ID is provisional; on a successful save it is replaced by the store's ID
        // through the `with` copy.
        var item = new Models.CustomerListItem(
            $"C-{DateTime.Now:HHmmssfff}",
            NewCustomerDisplayName.Trim(),
            NewCustomerKana.Trim(),
            birthDate,
            birthTime,
            GenderLabel(gender),
            "未実行");
        var saveFailed = false;
        try
        {
            var detail = _createCustomer.ExecuteAsync(new CreateCustomerRequest(NewCustomerDisplayName.Trim(), NewCustomerKana.Trim(), birthDate, birthTime, gender, "", NewCustomerMemo.Trim())).GetAwaiter().GetResult();
            item = item with { CustomerId = detail.CustomerId };
        }
        catch (Exception ex)
        {
            saveFailed = true;
            StatusMessage = "DB保存に失敗したため一覧のみへ追加しました: " + ex.Message;
        }
        // Added to the top of both lists even if saving failed, so such an entry keeps its
        // provisional ID and exists only until the next reload.
        Customers.Insert(0, item);
        GroupMembers.Insert(0, new Models.SelectableMember(item));
        // Selecting the new customer fills the intake fields and recomputes the chart through
        // `OnSelectedCustomerChanged`.
        SelectedCustomer = item;
        NewCustomerDisplayName = "";
        NewCustomerKana = "";
        NewCustomerMemo = "";
        // Keeps the failure message visible instead of overwriting it with a success message.
        if (!saveFailed)
        {
            StatusMessage = $"顧客「{item.DisplayName}」を登録しました。";
        }
    }

    /// <summary>選択中の顧客を削除する（鑑定履歴セッションはDBの ON DELETE CASCADE で同時削除）。</summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        var target = SelectedCustomer;
        if (target == null)
        {
            return;
        }
        // Nothing is deleted unless the dialog returns true.
        if (!_confirmationDialog.Confirm(
                "顧客の削除",
                $"顧客「{target.DisplayName}」を削除します。この顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
        {
            return;
        }
        try
        {
            // Lists are changed only after the store delete succeeds, so a failure leaves the UI
            // matching the database.
            _deleteCustomer.ExecuteAsync(target.CustomerId).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客の削除に失敗しました: " + ex.Message;
            return;
        }
        Customers.Remove(target);
        // Looked up by ID because `GroupMembers` holds wrapper objects, not the list items
        // themselves.
        var groupMember = GroupMembers.FirstOrDefault(m => m.Customer.CustomerId == target.CustomerId);
        if (groupMember != null)
        {
            GroupMembers.Remove(groupMember);
        }
        // Moves selection to the first remaining customer, or null when the list is empty, which
        // disables the delete command again.
        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = $"顧客「{target.DisplayName}」を削除しました。";
    }

    /// <summary>ライブ鑑定コックピット・メール鑑定パック・プレゼンモードへ現在の鑑定と鑑定文を渡す。</summary>
    private void RefreshLiveCockpit()
    {
        // Called from property hooks that can fire before the child view models are assigned, so
        // each target is null-checked.
        if (LiveCockpit == null)
        {
            return;
        }
        // Text falls back to `PreviewText` only when `ReadingEditorText` is null; an empty editor
        // string is passed as is.
        LiveCockpit.SetDocument(
            _lastDocument,
            CurrentSelectedProfile(),
            SelectedCustomer?.CustomerId ?? "",
            ReadingEditorText ?? PreviewText);
        MailReadingPack?.SetDocument(_lastDocument, SelectedCustomer?.CustomerId ?? "");
        PresentationMode?.SetDocument(_lastDocument, SelectedCustomer?.CustomerId ?? "", ReadingEditorText ?? PreviewText);
    }

    private void RefreshReadingHistory()
    {
        ReadingHistory.Clear();
        if (SelectedCustomer == null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }
        try
        {
            // Loads at most 50 sessions for the selected customer.
            var sessions = _listReadingSessions.ExecuteAsync(SelectedCustomer.CustomerId, 50).GetAwaiter().GetResult();
            foreach (var session in sessions)
            {
                // Times are converted to local time. The school name is looked up in `RuleSets`
                // and falls back to the raw ID, which is what trial mode shows for non-standard
                // schools.
                ReadingHistory.Add(new Models.ReadingHistoryRow(
                    session.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    session.Theme,
                    RuleSets.FirstOrDefault(r => r.RuleSetId == session.RuleSetId)?.DisplayName ?? session.RuleSetId));
            }
            ReadingHistoryStatus = sessions.Count == 0
                ? $"{SelectedCustomer.DisplayName} 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {sessions.Count} 件";
        }
        catch
        {
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    /// <summary>
    /// Lists customers whose next birthday is within 30 days, counting today as day 0.
    /// </summary>
    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        BirthdayAlerts.Clear();
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var customer in Customers)
        {
            // The day is clamped to the month length, so the 29th in a 28-day February becomes the
            // 28th instead of throwing.
            var nextBirthday = new DateOnly(today.Year, customer.BirthDate.Month, Math.Min(customer.BirthDate.Day, DateTime.DaysInMonth(today.Year, customer.BirthDate.Month)));
            if (nextBirthday < today)
            {
                // A birthday already past this year moves to next year, clamped again for that
                // year's month length.
                nextBirthday = new DateOnly(today.Year + 1, customer.BirthDate.Month, Math.Min(customer.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, customer.BirthDate.Month)));
            }
            var daysUntil = nextBirthday.DayNumber - today.DayNumber;
            if (daysUntil >= 0 && daysUntil <= 30)
            {
                // Age reached on that birthday: next birthday year minus birth year.
                var age = nextBirthday.Year - customer.BirthDate.Year;
                BirthdayAlerts.Add(new Models.CustomerAlert(customer.DisplayName, $"{nextBirthday:M/d}（あと{daysUntil}日）", $"{age}歳の誕生日"));
            }
        }
        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }

    private static string GenderLabel(Gender gender)
        => gender switch
        {
            Gender.Male => "男",
            Gender.Female => "女",
            _ => "不明",
        };

    /// <summary>
    /// Reverse of `GenderLabel`, used to rebuild `Gender` from the labels stored on list items.
    /// </summary>
    private static Gender ParseGenderLabel(string label)
        => label switch
        {
            "男" => Gender.Male,
            "女" => Gender.Female,
            _ => Gender.Unknown,
        };

    // ---- 相性 ----

    public ObservableCollection<Models.GroupPairRow> GroupPairs { get; } = new();

    [ObservableProperty]
    private Models.CustomerListItem? _selectedCompatibilityCustomerB;

    [ObservableProperty]
    private RikujinCompatibilityDocument? _lastCompatibility;

    [ObservableProperty]
    private string _groupSummary = "";

    /// <summary>
    /// Uses the explicit partner if set, otherwise the first customer whose ID differs from the
    /// selected one.
    /// </summary>
    private Models.CustomerListItem? ResolveCompatibilityPartner()
        => SelectedCompatibilityCustomerB ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId);

    /// <summary>
    /// Pair reading at the current time with the selected school. It also composes partner A's
    /// chart so the pair report has a board to draw.
    /// </summary>
    [RelayCommand]
    private void ExecuteCompatibility()
    {
        var a = SelectedCustomer;
        var b = ResolveCompatibilityPartner();
        if (a == null || b == null)
        {
            StatusMessage = "相性鑑定には2名の顧客（顧客管理で登録済み）が必要です。";
            return;
        }
        // Guards against the explicit partner being the same customer as A.
        if (a.CustomerId == b.CustomerId)
        {
            StatusMessage = "相性鑑定には異なる2名を選んでください。";
            return;
        }
        try
        {
            var profile = CurrentSelectedProfile();
            var request = new RikujinCompatibilityRequest(
                new RikujinCompatibilityPerson(a.DisplayName, a.CustomerId, a.BirthDate, ParseGenderLabel(a.GenderLabel)),
                new RikujinCompatibilityPerson(b.DisplayName, b.CustomerId, b.BirthDate, ParseGenderLabel(b.GenderLabel)),
                DateTime.Now,
                profile);
            LastCompatibility = _compatibilityComposer.Compose(request);
            // Stored outside any observable property; only `BuildPreviewRequest` reads it, for the
            // compatibility report board.
            _compatibilityPresenter = new ChartPresenter(_readingComposer.Compose(new RikujinReadingRequest(a.DisplayName, a.CustomerId, request.MomentJst, profile, PurposeCatalog.General, null, a.BirthDate, ParseGenderLabel(a.GenderLabel))));
            StatusMessage = $"{a.DisplayName} 様と{b.DisplayName} 様の相性を計算しました。";
            SelectedScreen = AppScreen.Compatibility;
        }
        catch (Exception ex)
        {
            StatusMessage = $"相性鑑定でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>
    /// Runs a pair reading for every unordered pair of ticked members at one shared moment, so all
    /// pairs are comparable.
    /// </summary>
    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        var selectedMembers = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        if (selectedMembers.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }
        try
        {
            var profile = CurrentSelectedProfile();
            var moment = DateTime.Now;
            GroupPairs.Clear();
            var scores = new List<int>();
            for (var i = 0; i < selectedMembers.Count; i++)
            {
                // Starting `j` at `i + 1` skips self-pairs and duplicates: 4 members give 6 pairs.
                for (var j = i + 1; j < selectedMembers.Count; j++)
                {
                    var request = new RikujinCompatibilityRequest(
                        new RikujinCompatibilityPerson(selectedMembers[i].DisplayName, selectedMembers[i].CustomerId, selectedMembers[i].BirthDate, ParseGenderLabel(selectedMembers[i].GenderLabel)),
                        new RikujinCompatibilityPerson(selectedMembers[j].DisplayName, selectedMembers[j].CustomerId, selectedMembers[j].BirthDate, ParseGenderLabel(selectedMembers[j].GenderLabel)),
                        moment,
                        profile);
                    var doc = _compatibilityComposer.Compose(request);
                    var score = ScoreOfCompatibility(doc);
                    scores.Add(score);
                    GroupPairs.Add(new Models.GroupPairRow(selectedMembers[i].DisplayName, selectedMembers[j].DisplayName, score, GradeOf(score)));
                }
            }
            // Rounded mean of the pair scores. Pairs scoring 82, 28 and 55 average 55.
            var avg = scores.Count == 0 ? 0 : (int)Math.Round(scores.Average());
            GroupSummary = $"{selectedMembers.Count}名-{GroupPairs.Count}組の相性を計算しました（平均スコア{avg}）。";
            StatusMessage = $"{selectedMembers.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            GroupSummary = $"計算でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>
    /// Three fixed scores from the two year-destiny flags. The combination flag is checked first,
    /// so if both are true the result is 82.
    /// </summary>
    private static int ScoreOfCompatibility(RikujinCompatibilityDocument doc)
    {
        if (doc.IsNenmeiLiuHe)
        {
            return 82;
        }
        if (doc.IsNenmeiChong)
        {
            return 28;
        }
        return 55;
    }

    /// <summary>
    /// Maps scores to grades by thresholds: 82 gives "非常に良い", 55 gives "普通", 28 gives "要配慮".
    /// </summary>
    private static string GradeOf(int score)
        => score >= 80 ? "非常に良い"
          : score >= 65 ? "良い"
          : score >= 50 ? "普通"
          : score >= 35 ? "やや注意"
          : "要配慮";

    /// <summary>相性鑑定書の本文テキスト。</summary>
    private static string BuildCompatibilityReadingText(RikujinCompatibilityDocument doc)
    {
        var sb = new StringBuilder();
        sb.AppendLine("【相性の総合所見】");
        sb.AppendLine($"{doc.Subject.PersonA.DisplayName} 様と{doc.Subject.PersonB.DisplayName} 様の相性です。");
        sb.AppendLine($"年命は{ChartLabels.ToKanji(doc.PersonANenmei.NenmeiBranch)}-{ChartLabels.ToKanji(doc.PersonBNenmei.NenmeiBranch)}です。");
        sb.AppendLine();
        sb.AppendLine("【相性の傾向】");
        foreach (var note in doc.RelationshipNotes)
        {
            sb.AppendLine($"- {note}");
        }
        if (doc.PremiumDeepReadings.Count > 0)
        {
            sb.AppendLine();
            RikujinDeepReadingSelector.AppendTo(sb, doc.PremiumDeepReadings);
        }
        return sb.ToString();
    }

    private static IReadOnlyList<ReadingLineDto> BuildCompatibilityReportLines(RikujinCompatibilityDocument doc)
    {
        var lines = new List<ReadingLineDto>
        {
            new("相性", "対象者A", $"{doc.Subject.PersonA.DisplayName}（年命{ChartLabels.ToKanji(doc.PersonANenmei.NenmeiBranch)}）", ""),
            new("相性", "対象者B", $"{doc.Subject.PersonB.DisplayName}（年命{ChartLabels.ToKanji(doc.PersonBNenmei.NenmeiBranch)}）", ""),
            new("相性", "年命の六合", doc.IsNenmeiLiuHe ? "成立" : "不成立", ""),
            new("相性", "年命の対冲", doc.IsNenmeiChong ? "成立" : "不成立", ""),
        };
        foreach (var note in doc.RelationshipNotes)
        {
            lines.Add(new("相性", "傾向", note, ""));
        }
        // Same precedence as the score: combination beats clash, otherwise "特になし".
        var nenmeiRelationship = doc.IsNenmeiLiuHe ? "六合" : (doc.IsNenmeiChong ? "対冲" : "特になし");
        lines.Add(new("相性年命", "Aの年命-行年", $"{ChartLabels.ToKanji(doc.PersonANenmei.NenmeiBranch)}-{ChartLabels.ToKanji(doc.PersonANenmei.KounenBranch)}", $"虚歳{doc.PersonANenmei.Age}"));
        lines.Add(new("相性年命", "Bの年命-行年", $"{ChartLabels.ToKanji(doc.PersonBNenmei.NenmeiBranch)}-{ChartLabels.ToKanji(doc.PersonBNenmei.KounenBranch)}", $"虚歳{doc.PersonBNenmei.Age}"));
        lines.Add(new("相性年命", "年命同士の関係", nenmeiRelationship, ""));
        return lines;
    }

    // ---- PDFプレビュー ----

    public ObservableCollection<byte[]> PreviewPages { get; } = new();

    [ObservableProperty]
    private bool _isPreviewBusy;

    [ObservableProperty]
    private string _previewStatus = "";

    /// <summary>
    /// Last preview kind requested. It is sticky, so a theme change re-renders the same kind, and
    /// it starts as the plain preview.
    /// </summary>
    private string _previewKind = "preview";

    private const string CompleteReportPremiumOnlyMessage = "完全鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";

    /// <summary>
    /// Lower-cases the kind string before matching, so English kinds match in any case; unknown or
    /// null kinds give the plain preview.
    /// </summary>
    private static ReportExportKind MapPreviewKind(string? kind)
        => (kind ?? "").ToLowerInvariant() switch
        {
            "summary" => ReportExportKind.FortuneOnly,
            "compatibility" => ReportExportKind.Compatibility,
            "risshiki" or "立式解説" => ReportExportKind.RisshikiGuide,
            "premium" or "complete" or "full" or "完全" => ReportExportKind.RisshikiGuide,
            _ => ReportExportKind.Preview,
        };

    /// <summary>
    /// Trims and lower-cases, then recognises the complete-report aliases. Callers check this
    /// before `MapPreviewKind` matters, because these aliases otherwise map to the guide kind.
    /// </summary>
    private static bool IsCompleteKind(string? kind)
    {
        var normalized = (kind ?? "").Trim().ToLowerInvariant();
        return normalized is "complete" or "完全" or "premium" or "full";
    }

    /// <summary>
    /// Flattens the chart into section/label/value/detail rows in the same section order as the
    /// narrative; empty sections add no rows.
    /// </summary>
    private static IReadOnlyList<ReadingLineDto> BuildReportLines(RikujinReadingDocument doc)
    {
        var overview = doc.Overview;
        var lines = new List<ReadingLineDto>
        {
            new(Group: "課式概要", Label: "四柱", Value: $"{overview.YearPillarKanji}年-{overview.MonthPillarKanji}月-{overview.DayPillarKanji}日-{overview.HourPillarKanji}時", Note: ""),
            new(Group: "課式概要", Label: "月将-占時", Value: $"{overview.GetsushoName}（{overview.GetsushoBranchKanji}）-{overview.SenJiKanji}", Note: ""),
            new(Group: "課式概要", Label: "貴人", Value: $"{overview.KijinBranchKanji}（{overview.DayNightLabel}-{overview.JunpuGyakuFuLabel}）", Note: ""),
            new(Group: "課式概要", Label: "宗門-課体", Value: $"{overview.SomonMethodName}-{overview.Katai.Name}", Note: overview.SomonReason),
            new(Group: "課式概要", Label: "旬空", Value: string.Join("-", overview.KuBoKanji), Note: ""),
        };
        foreach (var shika in doc.Shika)
        {
            lines.Add(new("四課", $"第{shika.Index}課", $"上-{shika.UpperKanji}-下-{shika.LowerKanji}-{shika.TenshouName}", shika.KokuLabel));
        }
        foreach (var den in doc.Sanden)
        {
            lines.Add(new("三伝", den.PositionLabel, $"{den.BranchKanji}-{den.TenshouName}-{den.RokushinLabel}", den.BranchReadingText));
        }
        foreach (var katai in doc.KataiSection.Katai)
        {
            lines.Add(new("課体詳細", katai.Name, katai.Method, katai.Meaning));
        }
        foreach (var kakukyoku in doc.KataiSection.Kakukyoku)
        {
            lines.Add(new("課体詳細", kakukyoku.Name, "特殊格", kakukyoku.Meaning));
        }
        foreach (var senteki in doc.Senteki)
        {
            lines.Add(new("占的別", senteki.SentekiLabel, senteki.Level, senteki.LeadText + " " + senteki.ConclusionText));
        }
        foreach (var shin in doc.Shinsatsu.Hits)
        {
            lines.Add(new("神殺", shin.Name, ChartLabels.ToKanji(shin.Branch), shin.Meaning));
        }
        if (doc.Nenmei is { } nenmei)
        {
            lines.Add(new("年命行年", "年命-行年", $"{nenmei.NenmeiBranchKanji}-{nenmei.KounenBranchKanji}", $"{nenmei.DirectionLabel}-虚歳{nenmei.Age}"));
        }
        return lines;
    }

    private static IReadOnlyList<ReadingLineDto> BuildRisshikiReportLines(RikujinReadingDocument doc)
    {
        var lines = new List<ReadingLineDto>();
        foreach (var step in doc.RisshikiNav.Steps.OrderBy(s => s.Order))
        {
            lines.Add(new("立式ナビ", step.Title, step.Detail, ""));
        }
        lines.Add(new("立式ナビ", "読み方の指針", doc.RisshikiNav.PositionGuideText, ""));
        return lines;
    }

    /// <summary>
    /// Guide-only report text: sorted steps, then the position guide text, which is written under
    /// both its own block and the summary header.
    /// </summary>
    private static string BuildRisshikiReportText(RikujinReadingDocument doc)
    {
        var sb = new StringBuilder();
        sb.AppendLine("【立式ナビ（四課三伝 自動立式＋読み解きナビ）】");
        foreach (var step in doc.RisshikiNav.Steps.OrderBy(s => s.Order))
        {
            sb.AppendLine($"■{step.Title}");
            sb.AppendLine(step.Detail);
        }
        sb.AppendLine();
        sb.AppendLine(doc.RisshikiNav.PositionGuideText);
        sb.AppendLine();
        sb.AppendLine("【総合所見】");
        sb.AppendLine(doc.RisshikiNav.PositionGuideText);
        return sb.ToString();
    }

    /// <summary>
    /// Returns null when there is nothing to print, and callers show that as a "run first" message.
    /// A pair report needs only `LastCompatibility`; every other kind needs a presenter and preview
    /// text.
    /// </summary>
    private ReportExportRequest? BuildPreviewRequest(string? kind)
    {
        var reportKind = MapPreviewKind(kind);
        if (reportKind == ReportExportKind.Compatibility)
        {
            var doc = LastCompatibility;
            if (doc == null)
            {
                return null;
            }
            return new ReportExportRequest(
                $"{doc.Subject.PersonA.DisplayName}様-{doc.Subject.PersonB.DisplayName}様",
                "相性鑑定",
                SelectedRuleSetName,
                BuildCompatibilityReadingText(doc),
                BuildCompatibilityReportLines(doc),
                System.IO.Path.GetTempPath(),
                reportKind,
                CurrentProfile(),
                ChartPanbanSvgs: new[] { _compatibilityPresenter == null ? "" : RikujinChartSvgBuilder.ChartBanSvg(_compatibilityPresenter), RikujinChartSvgBuilder.CompatibilitySvg(doc.Subject.PersonA.DisplayName, doc.Subject.PersonB.DisplayName, doc) },
                IsTrial: IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }

        // Checked after the pair branch, so a pair report can preview without any single reading
        // having run.
        if (Presenter == null || string.IsNullOrWhiteSpace(PreviewText))
        {
            return null;
        }

        // The complete report is handled before the guide branch; only the "risshiki" and "立式解説"
        // kinds reach the guide branch below.
        if (IsCompleteKind(kind))
        {
            if (!AppEdition.IsPremium)
            {
                return null;
            }
            // Builds both text and rows from the presenter's document, not from the editor, so
            // edits are not part of the complete report.
            var completeReport = _completeReportBuilder.Build(Presenter.Document);
            return new ReportExportRequest(
                Presenter.Document.Subject.DisplayName,
                PurposeCatalog.Label(Presenter.Document.Subject.SentekiId),
                SelectedRuleSetName,
                completeReport.ReadingText,
                completeReport.Lines,
                System.IO.Path.GetTempPath(),
                reportKind,
                CurrentProfile(),
                ChartPanbanSvgs: RikujinChartSvgBuilder.BuildPremium(Presenter),
                IsTrial: IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }

        if (reportKind == ReportExportKind.RisshikiGuide)
        {
            return new ReportExportRequest(
                Presenter.Document.Subject.DisplayName,
                "立式解説",
                SelectedRuleSetName,
                BuildRisshikiReportText(Presenter.Document),
                BuildRisshikiReportLines(Presenter.Document),
                System.IO.Path.GetTempPath(),
                reportKind,
                CurrentProfile(),
                ChartPanbanSvgs: new[] { RikujinChartSvgBuilder.ChartBanSvg(Presenter), RikujinChartSvgBuilder.RisshikiNavSvg(Presenter) },
                IsTrial: IsTrial,
                DesignThemeId: SelectedDesignThemeId);
        }

        // 鑑定文エディタで編集した鑑定文を優先して印刷に使う。
        var reportText = ReadingEditorText ?? PreviewText ?? "";
        var panbanSvgs = RikujinChartSvgBuilder.Build(Presenter);
        // プロプレミアム版（体験版を除く）は標準PDFの後半に判断根拠を追記し、盤面もプレミアム版にする。
        if (AppEdition.IsPremium && !IsTrial)
        {
            reportText += "\n" + _completeReportBuilder.BuildStandardV2Addendum(Presenter.Document);
            panbanSvgs = RikujinChartSvgBuilder.BuildPremium(Presenter);
        }
        return new ReportExportRequest(
            Presenter.Document.Subject.DisplayName,
            PurposeCatalog.Label(Presenter.Document.Subject.SentekiId),
            SelectedRuleSetName,
            reportText,
            BuildReportLines(Presenter.Document),
            System.IO.Path.GetTempPath(),
            reportKind,
            CurrentProfile(),
            ChartPanbanSvgs: panbanSvgs,
            IsTrial: IsTrial,
            DesignThemeId: SelectedDesignThemeId);
    }

    /// <summary>
    /// Renders the report pages for preview. The busy flag blocks overlapping renders, and a
    /// non-blank kind argument replaces the remembered kind.
    /// </summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        if (IsPreviewBusy)
        {
            return;
        }
        if (!string.IsNullOrWhiteSpace(kind))
        {
            _previewKind = kind;
        }
        // Checked before building the request, so non-premium users get the premium message
        // instead of the generic "run first" one.
        if (IsCompleteKind(_previewKind) && !AppEdition.IsPremium)
        {
            PreviewStatus = CompleteReportPremiumOnlyMessage;
            return;
        }

        var request = BuildPreviewRequest(_previewKind);
        if (request == null)
        {
            PreviewStatus = "プレビューは鑑定実行-相性計算のいずれか後に表示できます。";
            return;
        }
        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // The async lambda is unwrapped by `Task.Run`, so the await waits for rendering to
            // finish, not just for it to start.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            PreviewPages.Clear();
            foreach (var page in pages)
            {
                PreviewPages.Add(page);
            }
            // Looks the theme name up in the merged premium list, so premium themes show their own
            // names; an unknown ID shows "既定".
            var themeLabel = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ - デザイン: {themeLabel}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = "プレビュー生成でエラー: " + ex.Message;
        }
        finally
        {
            // Cleared in finally so a failed render does not leave later previews blocked.
            IsPreviewBusy = false;
        }
    }

    /// <summary>
    /// Re-renders only when a preview exists or is in progress. During a render the call returns at
    /// the busy guard, so that render keeps the theme it started with.
    /// </summary>
    protected override void OnDesignThemeChanged()
    {
        if (PreviewPages.Count > 0 || IsPreviewBusy)
        {
            // Started without awaiting; errors surface through `PreviewStatus` inside the called
            // method.
            _ = RefreshPreviewAsync(_previewKind);
        }
    }

    /// <summary>PDF鑑定書を作成して保存する（毎回確認する設定なら保存先フォルダを選ばせる）。</summary>
    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        var reportKind = MapPreviewKind(kind);
        if (IsCompleteKind(kind) && !AppEdition.IsPremium)
        {
            PdfStatusMessage = CompleteReportPremiumOnlyMessage;
            return;
        }
        var request = BuildPreviewRequest(kind);
        if (request == null)
        {
            // The message depends on the requested kind so the user learns which screen to run
            // first.
            PdfStatusMessage = reportKind == ReportExportKind.Compatibility
                ? "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。"
                : reportKind == ReportExportKind.RisshikiGuide
                    ? "立式解説の鑑定書は、鑑定実行後に作成できます。"
                    : "PDFは鑑定実行後に作成できます。";
            return;
        }
        var folder = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            var picked = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (picked == null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folder = picked;
        }
        // The folder is remembered before the export runs, so a failed export still keeps the
        // chosen folder for next time.
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);
        try
        {
            // Replaces the temp directory set by `BuildPreviewRequest` with the chosen folder.
            request = request with { OutputDirectory = folder };
            var result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>鑑定文の自動仕上げ。</summary>
    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        var source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }
        var result = await _polishText.ExecuteAsync(source);
        ReadingEditorText = result.Text;
        // The use case's mode string becomes the status line, so the user sees which finishing
        // mode ran.
        StatusMessage = result.Mode;
    }

    // ---- 実務・予約・売上 ----

    public ObservableCollection<FortuneKit.Application.Practice.AppointmentDto> Appointments { get; } = new();

    public ObservableCollection<FortuneKit.Application.Practice.MonthlyRevenueDto> MonthlyRevenue { get; } = new();

    public IReadOnlyList<string> ReadingThemeOptions => PurposeCatalog.Labels;

    [ObservableProperty]
    private string? _newAppointmentName;

    [ObservableProperty]
    private string? _newAppointmentDate;

    [ObservableProperty]
    private string? _newAppointmentFee;

    [ObservableProperty]
    private string? _newAppointmentTheme;

    [ObservableProperty]
    private string? _revenueSummaryText;

    /// <summary>
    /// Only the date is validated. A missing or bad fee becomes 0, and a missing name falls back to
    /// the selected customer's name, then to a fixed label.
    /// </summary>
    [RelayCommand]
    private void AddAppointment()
    {
        if (!DateTime.TryParse(NewAppointmentDate, out var moment))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }
        int.TryParse(NewAppointmentFee, out var fee);
        var displayName = !string.IsNullOrWhiteSpace(NewAppointmentName) ? NewAppointmentName.Trim() : (SelectedCustomer?.DisplayName ?? "新規予約");
        try
        {
            // `DateTimeOffset` takes its offset from the parsed `DateTime`; any failure in the
            // call is reported through the catch below.
            var dto = _createAppointment.ExecuteAsync(new CreateAppointmentRequest(displayName, new DateTimeOffset(moment), fee, NewAppointmentTheme?.Trim() ?? "", "予約", "")).GetAwaiter().GetResult();
            // The new appointment goes to the top and revenue is recomputed, so the totals include
            // it immediately.
            Appointments.Insert(0, dto);
            RefreshRevenue();
            NewAppointmentName = "";
            StatusMessage = $"予約「{displayName}（{moment:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "予約の登録に失敗しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Blocking load at startup: ensures the practice store exists, loads up to 50 appointments,
    /// then the revenue figures. Any failure leaves the lists as they were.
    /// </summary>
    private void LoadPractice()
    {
        try
        {
            _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
            Appointments.Clear();
            foreach (var dto in _listAppointments.ExecuteAsync(50).GetAwaiter().GetResult())
            {
                Appointments.Add(dto);
            }
            RefreshRevenue();
        }
        catch
        {
            // DB未初回でも画面を落とさない
        }
    }

    /// <summary>
    /// Loads the summary and up to 12 monthly rows; if either fails, the summary line switches to
    /// the unavailable message.
    /// </summary>
    private void RefreshRevenue()
    {
        try
        {
            var summary = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
            RevenueSummaryText = $"今月 {summary.MonthCount} 件 / 今月売上 {summary.MonthRevenue:N0} 円 - 通算 {summary.TotalCount} 件 / {summary.TotalRevenue:N0} 円 - 今後の予約 {summary.UpcomingCount} 件";
            MonthlyRevenue.Clear();
            foreach (var month in _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult())
            {
                MonthlyRevenue.Add(month);
            }
        }
        catch
        {
            RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
        }
    }

    /// <summary>
    /// System prompt for the assistant: fixed rules, a glossary excerpt picked by the question, and
    /// the current chart's AI summary when a document exists.
    /// </summary>
    protected override string BuildAssistantSystemPrompt(string question)
    {
        var sb = new StringBuilder();
        sb.AppendLine("あなたは六壬神課プロ鑑定ソフトの使い方案内-用語解説アシスタントです。");
        sb.AppendLine("回答はこのソフトの機能、六壬神課の用語、以下に示す現在表示中の課式の情報のみを根拠にしてください。");
        sb.AppendLine("価格-医療-法律-投資等の専門判断は行わず、必要な場合はその旨を案内してください。");
        sb.AppendLine();
        sb.AppendLine("【用語辞典（抜粋）】");
        // 質問に含まれる用語があればそれだけを、なければ先頭の8件を渡す（プロンプトサイズ抑制）。
        foreach (var entry in SelectRelevantGlossary(question))
        {
            sb.AppendLine($"- {entry.Term}: {entry.Meaning}");
        }
        if (_lastDocument != null)
        {
            sb.AppendLine();
            sb.AppendLine(_lastDocument.AiSummary);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Plain substring match of each term against the question. A question naming two glossary
    /// terms sends only those two; with no match the first eight entries are sent.
    /// </summary>
    private static IReadOnlyList<Models.GlossaryEntry> SelectRelevantGlossary(string question)
    {
        var hits = Models.MasterCatalog.Glossary
            .Where(g => question.Contains(g.Term))
            .ToList();
        return hits.Count > 0 ? hits : Models.MasterCatalog.Glossary.Take(8).ToList();
    }

    /// <summary>
    /// Topic line for social posts from method, lesson type, month general and general fortune
    /// only. It carries no personal names, and without a document it returns null.
    /// </summary>
    protected override string? BuildSocialPostTopicSummary()
    {
        if (_lastDocument == null)
        {
            return null;
        }
        var doc = _lastDocument;
        var overview = doc.Overview;
        var sb = new StringBuilder();
        sb.Append($"占術: 六壬神課/課体: {overview.Katai.Name}");
        sb.Append($"/月将: {overview.GetsushoName}（{overview.GetsushoBranchKanji}）/{overview.SomonMethodName}");
        var general = GeneralOf(doc);
        if (general != null)
        {
            sb.Append($"/総合運: {general.Level}");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Names that must not appear in a generated post: the document subject and the selected
    /// customer, deduplicated. Null means no restriction.
    /// </summary>
    protected override IReadOnlyList<string>? SocialPostForbiddenTerms
    {
        get
        {
            var list = new List<string>();
            var docName = _lastDocument?.Subject.DisplayName;
            if (!string.IsNullOrWhiteSpace(docName))
            {
                list.Add(docName);
            }
            var customerName = SelectedCustomer?.DisplayName;
            if (!string.IsNullOrWhiteSpace(customerName) && !list.Contains(customerName))
            {
                list.Add(customerName);
            }
            return list.Count > 0 ? list : null;
        }
    }

    /// <summary>
    /// Fixed hashtag seeds for generated social posts.
    /// </summary>
    protected override IReadOnlyList<string> SocialPostHashtagSeeds { get; } = new[] { "#六壬神課", "#六壬" };

    /// <summary>相性鑑定の対象者Aの課式盤（相性鑑定書の盤面描画用）。未計算ならnull。</summary>
    private ChartPresenter? _compatibilityPresenter;

    // ---- プロプレミアム版機能 ----

    /// <summary>メール鑑定パック画面。</summary>
    public MailReadingPackViewModel MailReadingPack { get; }

    /// <summary>プレゼンモード画面。</summary>
    public PresentationModeViewModel PresentationMode { get; }

    /// <summary>PDF鑑定書デザインの選択肢。プロプレミアム版は標準の選択肢に追加テーマを加えて返す。</summary>
    public IReadOnlyList<FortuneKit.Application.Operations.ReportDesignThemeInfo> PdfDesignThemeOptions
    {
        // Builds a new merged list on each read: base themes first, then the premium catalog
        // converted to the shared theme type.
        get
        {
            if (!AppEdition.IsPremium)
            {
                return DesignThemeOptions;
            }
            var merged = new System.Collections.Generic.List<FortuneKit.Application.Operations.ReportDesignThemeInfo>();
            merged.AddRange(DesignThemeOptions);
            merged.AddRange(
                RikujinPremiumDesignThemeCatalog.All.Select(
                    t => new FortuneKit.Application.Operations.ReportDesignThemeInfo(t.Id, t.DisplayName)));
            return merged;
        }
    }

    /// <summary>追加デザイン選択肢に付ける注記（プロプレミアム版のみ表示）。</summary>
    public string PremiumThemeNote
        => AppEdition.IsPremium
            ? "※「玄青」「朱砂金」はプロプレミアム限定の追加テーマです。選択はアプリを開いている間のみ有効で、次回起動時は既定のデザインに戻ります。"
            : "";

    /// <summary>
    /// Premium-only helper that composes the narrative for the current intake with only the purpose
    /// replaced; it returns null when not premium or when the intake is invalid.
    /// </summary>
    private string? ComposeNarrativeFor(string sentekiId)
    {
        if (!AppEdition.IsPremium)
        {
            return null;
        }
        var request = BuildReadingRequestFromIntake(out _);
        if (request == null)
        {
            return null;
        }
        return BuildReadingNarrative(_readingComposer.Compose(request with { SentekiId = sentekiId }));
    }

    public IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto> BuildSummaryLinesForExport(RikujinReadingDocument doc)
        => BuildReportLines(doc);

    [RelayCommand]
    private void ExportOfficeText(string? format)
    {
        if (!AppEdition.IsPremium)
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しはプロプレミアム版限定の機能です。";
            return;
        }
        // Requires both a document and preview text, so nothing is written for an empty chart.
        if (_lastDocument == null || string.IsNullOrWhiteSpace(PreviewText))
        {
            OfficeTextExportStatus = "テキスト/RTF書き出しは鑑定実行後に行えます。";
            return;
        }
        try
        {
            var isRtf = string.Equals(format, "rtf", System.StringComparison.OrdinalIgnoreCase);
            var downloadDir = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "RikujinPro",
                "Exports");
            // Uses the editor text only when it was generated for this document's subject;
            // otherwise it falls back to the preview text, then to empty.
            var narrative = _readingSubjectKey == _lastDocument.Subject.SubjectKey ? ReadingEditorText : null;
            narrative ??= PreviewText ?? "";
            var result = _office.TextExporter.Export(new TextReportExportRequest(
                _lastDocument.Subject.DisplayName,
                RikujinPro.Presentation.Models.PurposeCatalog.Label(_lastDocument.Subject.SentekiId),
                SelectedRuleSetName,
                narrative,
                BuildSummaryLinesForExport(_lastDocument),
                downloadDir,
                isRtf ? TextReportFormat.Rtf : TextReportFormat.Txt,
                CurrentProfile()));
            // Shows the path only when the exporter returned one, so failure messages are not
            // followed by a blank line.
            OfficeTextExportStatus = string.IsNullOrEmpty(result.OutputPath) ? result.Message : result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (System.Exception ex)
        {
            OfficeTextExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }

    [ObservableProperty]
    private string? _officeTextExportStatus;

    // ---- .ics（予約スケジュール外部カレンダー）書き出し ----

    [ObservableProperty]
    private string? _icsFromDateText;

    [ObservableProperty]
    private string? _icsDaysText;

    [ObservableProperty]
    private string? _icsExportStatus;

    /// <summary>
    /// Writes appointments to a calendar file for a window starting at the typed date. A missing,
    /// unparsable or non-positive day count becomes 30.
    /// </summary>
    [RelayCommand]
    private void ExportAppointmentsIcs()
    {
        if (!AppEdition.IsPremium)
        {
            IcsExportStatus = "予約のカレンダー書き出し（.ics）はプロプレミアム版限定の機能です。";
            return;
        }
        if (!System.DateOnly.TryParse(IcsFromDateText, out var fromDate))
        {
            IcsExportStatus = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        if (!int.TryParse(IcsDaysText, out var rangeDays) || rangeDays < 1)
        {
            rangeDays = 30;
        }
        try
        {
            var downloadDir = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "RikujinPro",
                "Exports");
            // Exports a snapshot copy of `Appointments`, which holds only what was loaded (up to
            // 50) plus appointments added this session.
            var result = _office.IcsExporter.Export(new IcsExportRequest(
                Appointments.ToList(),
                fromDate,
                rangeDays,
                downloadDir));
            IcsExportStatus = string.IsNullOrEmpty(result.OutputPath) ? result.Message : result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (System.Exception ex)
        {
            IcsExportStatus = "書き出しに失敗しました: " + ex.Message;
        }
    }

    // ---- 一括量産（全顧客分のプロプレミアム鑑定書を出力する）----

    [ObservableProperty]
    private string? _premiumBatchKindsText;

    [ObservableProperty]
    private string? _premiumBatchYearText;

    [ObservableProperty]
    private string? _premiumBatchStatus;

    [ObservableProperty]
    private bool _isPremiumBatchRunning;

    /// <summary>
    /// Produces premium reports for every stored customer in one run. The running flag blocks a
    /// second start, and the finally block always clears it.
    /// </summary>
    [RelayCommand]
    private async Task RunPremiumBatchAsync()
    {
        if (!AppEdition.IsPremium)
        {
            PremiumBatchStatus = "一括量産はプロプレミアム版限定の機能です。";
            return;
        }
        if (IsPremiumBatchRunning)
        {
            return;
        }
        IsPremiumBatchRunning = true;
        PremiumBatchStatus = "生成中…";
        try
        {
            var kinds = RikujinPro.Application.Operations.PremiumBatchKinds.Parse(PremiumBatchKindsText);
            // A missing or unparsable year falls back to the current year.
            if (!int.TryParse(PremiumBatchYearText, out var year))
            {
                year = System.DateTime.Now.Year;
            }
            // Each run writes to its own time-stamped subfolder, so repeated runs never overwrite
            // each other.
            var dir = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "RikujinPro",
                "PremiumBatch",
                System.DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            // Profile, practitioner and theme are read here on the UI thread and passed as values,
            // so the background run does not touch view-model state.
            var profile = CurrentSelectedProfile();
            var practitioner = CurrentProfile();
            var themeId = SelectedDesignThemeId;
            var allCustomers = _searchCustomers.ExecuteAsync(new CustomerSearchQuery("", 500)).GetAwaiter().GetResult();
            // Passing null for the selected IDs targets all customers returned (up to 500); the
            // planner reports skipped names separately.
            var selection = RikujinPro.Application.Operations.PremiumBatchPlanner.SelectTargets(
                allCustomers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.Gender)),
                selectedCustomerIds: null);
            // The batch covers the 30 days before this moment, with the same `now` used for both
            // window ends.
            var now = System.DateTime.Now;
            var summary = await System.Threading.Tasks.Task.Run(() => _office.BatchRunner.Run(
                selection.Targets,
                kinds,
                year,
                now.AddDays(-30),
                now,
                profile,
                practitioner,
                themeId,
                dir));
            // Reports the skip count even when no target remains; otherwise it shows the
            // generated, error and skip counts and the output folder.
            PremiumBatchStatus = selection.Targets.Count == 0
                ? $"対象0件でした（スキップ{selection.SkippedNames.Count}件）。"
                : $"生成{summary.Generated.Count}件・エラー{summary.Errors.Count}件・スキップ{selection.SkippedNames.Count}件（対象{selection.Targets.Count}名）\n出力先: {dir}";
            StatusMessage = PremiumBatchStatus;
        }
        catch (System.Exception ex)
        {
            PremiumBatchStatus = "一括量産に失敗しました: " + ex.Message;
        }
        finally
        {
            IsPremiumBatchRunning = false;
        }
    }
}
