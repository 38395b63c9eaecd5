/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the base view model of the kit's desktop
 * shells. It holds what the fortune programs share: the licence state and activation (an
 * unactivated program is a trial or locked, as the derived shell allows), the status line, the
 * first-run diagnostics, the AI assistant chat, the report design theme, the PDF save folder, the
 * practitioner's branding and the database backup. Screens, wording and edition rules are left to
 * the derived shell through the abstract members. The constructor reads the licence status, runs
 * the diagnostics and reads the remembered PDF folder, and calls no overridable member; the derived
 * shell calls InitializeShell at the end of its own constructor, which adds the assistant's welcome
 * text and opens the start screen.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Pdf;
using FortuneKit.Presentation.Models;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Presentation.ViewModels;

/// <summary>占いアプリのシェル（メイン画面）の共通基底。</summary>
public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly AskAiAssistantUseCase _askAiAssistant;
    private readonly IPractitionerProfileStore _profileStore;
    private readonly CreateBackupUseCase _createBackup;
    private readonly RestoreBackupUseCase _restoreBackup;
    private bool _isActivated;
    private string _pdfSaveFolder;

    /// <summary>登録済みのサービスから作る。オーバーライド可能なメンバーはここでは呼ばない。</summary>
    protected FortuneShellViewModelBase(
        RunFirstDiagnosticsUseCase runFirstDiagnostics,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        GetStartupRouteUseCase getStartupRoute,
        AskAiAssistantUseCase askAiAssistant,
        IPractitionerProfileStore profileStore,
        IAppStateStore appState,
        ISaveLocationPicker saveLocationPicker,
        CreateBackupUseCase createBackup,
        RestoreBackupUseCase restoreBackup)
    {
        _activateLicense = activateLicense;
        _getStartupRoute = getStartupRoute;
        _askAiAssistant = askAiAssistant;
        _profileStore = profileStore;
        _createBackup = createBackup;
        _restoreBackup = restoreBackup;
        AppState = appState;
        SaveLocationPicker = saveLocationPicker;

        // Fields, not properties: the property setters would reach the derived shell's hooks
        // before its constructor has run.
        _isActivated = getLicenseStatus.Execute().IsActivated;
        var diagnostics = runFirstDiagnostics.Execute();
        DiagnosticsLines = diagnostics.Lines;
        RecommendedAiMode = diagnostics.RecommendedAiMode;
        _pdfSaveFolder = appState.LastPdfFolder ?? "";
        DesignThemeOptions = [new ReportDesignThemeInfo(ReportDesignThemes.Default.Id, ReportDesignThemes.Default.DisplayName)];
        _selectedDesignThemeId = DesignThemeOptions[0].Id;
    }

    // ---- 派生シェルが決めること ----

    /// <summary>製品名（版・体験版の別を含む）。</summary>
    public abstract string ProductName { get; }

    /// <summary>ドキュメントフォルダの下に作る保存用フォルダ名。</summary>
    protected abstract string DocumentsFolderName { get; }

    /// <summary>ブランド情報を読めないときの既定値。</summary>
    protected abstract PractitionerProfile DefaultProfile { get; }

    /// <summary>AIアシスタントの最初の案内文。</summary>
    public abstract string AssistantIntroText { get; }

    /// <summary>AIアシスタントの入力欄の案内。</summary>
    public abstract string AssistantInputPlaceholder { get; }

    /// <summary>未認証でも体験版として使えるか（false なら認証までロック）。</summary>
    protected abstract bool AllowTrialUsage { get; }

    /// <summary>AIアシスタントが回答してよいか。</summary>
    protected abstract bool IsAiEnabledForUser { get; }

    /// <summary>ライセンス認証画面へ移る。</summary>
    protected abstract void NavigateToActivation();

    /// <summary>通常の開始画面へ移る。</summary>
    protected abstract void NavigateToDashboard();

    /// <summary>初回起動（環境診断）画面へ移る。</summary>
    protected abstract void NavigateToDiagnostics();

    /// <summary>AIアシスタントへ渡すシステムプロンプトを作る。</summary>
    protected abstract string BuildAssistantSystemPrompt(string question);

    /// <summary>
    /// SNS投稿の話題の要約。キットのSNS投稿ヘルパーが読むフックで、この代替には投稿ヘルパーがないため
    /// ここでは読まない。
    /// </summary>
    protected abstract string? BuildSocialPostTopicSummary();

    /// <summary>SNS投稿に出してはならない語（キットの投稿ヘルパー用のフック。ここでは読まない）。</summary>
    protected abstract IReadOnlyList<string>? SocialPostForbiddenTerms { get; }

    /// <summary>SNS投稿のハッシュタグの種（キットの投稿ヘルパー用のフック。ここでは読まない）。</summary>
    protected abstract IReadOnlyList<string> SocialPostHashtagSeeds { get; }

    /// <summary>認証状態が変わった直後に呼ばれる。</summary>
    protected virtual void OnActivationStateChanged()
    {
    }

    /// <summary>鑑定書のデザインテーマが変わった直後に呼ばれる。</summary>
    protected virtual void OnDesignThemeChanged()
    {
    }

    /// <summary>
    /// 派生シェルのコンストラクターの最後に呼ぶ。AIアシスタントの案内文を出し、認証状態から決まる開始画面へ移る。
    /// </summary>
    protected void InitializeShell()
    {
        ChatMessages.Add(new ChatMessage(AssistantIntroText, IsUser: false, IsWelcome: true));
        switch (_getStartupRoute.Execute(AllowTrialUsage))
        {
            case StartupRoute.Dashboard:
                NavigateToDashboard();
                break;
            case StartupRoute.Activation:
                NavigateToActivation();
                break;
            default:
                NavigateToDiagnostics();
                break;
        }
    }

    // ---- ライセンス ----

    /// <summary>
    /// ライセンス認証済みか。変わると体験版・ロック・製品名・認証状態の表示を更新し、
    /// <see cref="OnActivationStateChanged"/> をその場で呼ぶ。
    /// </summary>
    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            if (!SetProperty(ref _isActivated, value))
            {
                return;
            }
            OnPropertyChanged(nameof(IsTrial));
            OnPropertyChanged(nameof(IsLocked));
            OnPropertyChanged(nameof(ProductName));
            OnPropertyChanged(nameof(LicenseState));
            OnActivationStateChanged();
        }
    }

    /// <summary>体験版として動いているか（未認証かつ体験利用可）。</summary>
    public bool IsTrial => !IsActivated && AllowTrialUsage;

    /// <summary>認証まで使えない状態か（未認証かつ体験利用不可）。</summary>
    public bool IsLocked => !IsActivated && !AllowTrialUsage;

    /// <summary>ライセンスの状態表示。</summary>
    public string LicenseState
        => IsActivated ? "ライセンス認証済み" : IsTrial ? "体験版（ライセンス未認証）" : "ライセンス未認証";

    /// <summary>入力された認証キー。</summary>
    [ObservableProperty]
    private string _activationKeyInput = "";

    /// <summary>入力された認証キーで認証する。成功すると開始画面へ移る。</summary>
    [RelayCommand]
    private void ActivateLicense()
    {
        var result = _activateLicense.Execute(ActivationKeyInput);
        if (!result.IsActivated)
        {
            StatusMessage = "ライセンス認証できませんでした: " + result.Detail;
            return;
        }
        ActivationKeyInput = "";
        IsActivated = true;
        StatusMessage = "ライセンス認証が完了しました。" + result.Detail;
        NavigateToDashboard();
    }

    // ---- 状態表示・診断 ----

    /// <summary>画面下部などに出す状態メッセージ。</summary>
    [ObservableProperty]
    private string? _statusMessage;

    /// <summary>起動時の環境診断の結果行。</summary>
    public IReadOnlyList<string> DiagnosticsLines { get; }

    /// <summary>環境診断が勧めるAIの使い方。</summary>
    public string RecommendedAiMode { get; }

    // ---- AIアシスタント ----

    /// <summary>AIアシスタントとの会話（最初は案内文）。</summary>
    public ObservableCollection<ChatMessage> ChatMessages { get; } = new();

    /// <summary>質問の入力欄。</summary>
    [ObservableProperty]
    private string _chatInput = "";

    /// <summary>
    /// 入力欄の質問を送って回答を会話に加える。AIが使えない利用者には製品版の案内を返す。
    /// </summary>
    [RelayCommand]
    private async Task SendChatAsync()
    {
        var question = (ChatInput ?? "").Trim();
        if (question.Length == 0)
        {
            return;
        }
        ChatMessages.Add(new ChatMessage(question, IsUser: true));
        ChatInput = "";
        if (!IsAiEnabledForUser)
        {
            ChatMessages.Add(new ChatMessage("AIアシスタントは製品版（ライセンス認証後）でご利用いただけます。", IsUser: false));
            return;
        }
        try
        {
            var answer = await _askAiAssistant.ExecuteAsync(BuildAssistantSystemPrompt(question), question);
            ChatMessages.Add(new ChatMessage(answer, IsUser: false));
        }
        catch (Exception ex)
        {
            ChatMessages.Add(new ChatMessage("回答を取得できませんでした: " + ex.Message, IsUser: false));
        }
    }

    // ---- 鑑定書デザイン・PDF保存先・ブランド情報 ----

    /// <summary>キットの鑑定書デザインテーマ。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; }

    /// <summary>選択中のデザインテーマID（一覧にないIDも受け付ける）。</summary>
    [ObservableProperty]
    private string _selectedDesignThemeId;

    partial void OnSelectedDesignThemeIdChanged(string value) => OnDesignThemeChanged();

    /// <summary>PDF作成の状態メッセージ。</summary>
    [ObservableProperty]
    private string? _pdfStatusMessage;

    /// <summary>PDFを作るたびに保存先を選ぶか。</summary>
    [ObservableProperty]
    private bool _askPdfLocationEachTime = true;

    /// <summary>PDFの保存先（空ならドキュメントの下の既定フォルダ）。</summary>
    public string PdfSaveFolder
    {
        get => _pdfSaveFolder;
        set
        {
            if (SetProperty(ref _pdfSaveFolder, value ?? ""))
            {
                OnPropertyChanged(nameof(PdfSaveFolderDisplay));
            }
        }
    }

    /// <summary>実際に使う保存先（<see cref="PdfSaveFolder"/>、空ならドキュメント\既定フォルダ名）。</summary>
    public string PdfSaveFolderDisplay
        => string.IsNullOrWhiteSpace(PdfSaveFolder)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName)
            : PdfSaveFolder;

    /// <summary>保存先フォルダの選択。</summary>
    protected ISaveLocationPicker SaveLocationPicker { get; }

    /// <summary>実行をまたいで覚えておく状態。</summary>
    protected IAppStateStore AppState { get; }

    /// <summary>PDFの保存先を選び直して覚えておく。</summary>
    [RelayCommand]
    private void ChangePdfSaveFolder()
    {
        var picked = SaveLocationPicker.PickFolder("PDFの保存先を選択", PdfSaveFolderDisplay);
        if (picked is null)
        {
            return;
        }
        PdfSaveFolder = picked;
        AppState.SetLastPdfFolder(picked);
        PdfStatusMessage = "PDFの保存先を変更しました: " + picked;
    }

    /// <summary>保存済みのブランド情報（読めなければ <see cref="DefaultProfile"/>）。</summary>
    public PractitionerProfile CurrentProfile()
    {
        try
        {
            return _profileStore.Load();
        }
        catch
        {
            return DefaultProfile;
        }
    }

    // ---- バックアップ ----

    /// <summary>バックアップの状態メッセージ。</summary>
    [ObservableProperty]
    private string? _backupStatusMessage;

    /// <summary>復元に使うバックアップファイル（作成したものが入る）。</summary>
    [ObservableProperty]
    private string _backupFilePath = "";

    /// <summary>保存先フォルダを選んでデータベースをバックアップする。</summary>
    [RelayCommand]
    private async Task CreateBackupAsync()
    {
        var folder = SaveLocationPicker.PickFolder("バックアップの保存先を選択", PdfSaveFolderDisplay);
        if (folder is null)
        {
            BackupStatusMessage = "バックアップを取り消しました。";
            return;
        }
        try
        {
            BackupFilePath = await _createBackup.ExecuteAsync(folder);
            BackupStatusMessage = "バックアップを作成しました: " + BackupFilePath;
        }
        catch (Exception ex)
        {
            BackupStatusMessage = "バックアップに失敗しました: " + ex.Message;
        }
    }

    /// <summary><see cref="BackupFilePath"/> のバックアップからデータベースを復元する。</summary>
    [RelayCommand]
    private async Task RestoreBackupAsync()
    {
        if (string.IsNullOrWhiteSpace(BackupFilePath))
        {
            BackupStatusMessage = "復元するバックアップファイルを指定してください。";
            return;
        }
        try
        {
            await _restoreBackup.ExecuteAsync(BackupFilePath.Trim());
            BackupStatusMessage = "バックアップから復元しました。アプリを再起動すると復元した内容で表示されます。";
        }
        catch (Exception ex)
        {
            BackupStatusMessage = "復元に失敗しました: " + ex.Message;
        }
    }
}
