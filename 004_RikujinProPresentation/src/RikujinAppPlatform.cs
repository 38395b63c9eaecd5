/*
 * Where the desktop program keeps its files, read by App.ConfigureServices when it registers the
 * services. The master tables ship beside the program in data/; everything the user makes (the
 * licence token, the SQLite database, the JSON settings and the local AI model) lives under the
 * local application-data folder RikujinPro/. Every member only builds paths or small option
 * objects: nothing here touches the disk.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace RikujinPro.Presentation;

/// <summary>アプリのファイルの置き場所と既定値。</summary>
public static class RikujinAppPlatform
{
    /// <summary>利用者データの置き場所（ローカルアプリデータ\RikujinPro）。</summary>
    private static string UserDataRoot
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RikujinPro");

    /// <summary>同梱マスタの置き場所（プログラムの data フォルダ）。</summary>
    private static string MasterDataRoot => Path.Combine(AppContext.BaseDirectory, "data");

    /// <summary>二十四節気マスタ（CSV）。</summary>
    public static string SolarTerm24CsvPath => Path.Combine(MasterDataRoot, "solar_term_24.csv");

    /// <summary>月将マスタ（CSV）。</summary>
    public static string GetsushoCsvPath => Path.Combine(MasterDataRoot, "getsusho.csv");

    /// <summary>貴人マスタ（CSV）。</summary>
    public static string KijinCsvPath => Path.Combine(MasterDataRoot, "kijin.csv");

    /// <summary>認証済みライセンスキーの保存先。</summary>
    public static string LicenseTokenPath => Path.Combine(UserDataRoot, "license.token");

    /// <summary>鑑定書の章立て設定（JSON）。</summary>
    public static string ReportLayoutPath => Path.Combine(UserDataRoot, "report-layout.json");

    /// <summary>ライブ鑑定コックピットのメモ（JSON）。</summary>
    public static string CockpitNotesPath => Path.Combine(UserDataRoot, "cockpit-notes.json");

    /// <summary>メール鑑定パックの定型文（JSON）。</summary>
    public static string MailTemplatesPath => Path.Combine(UserDataRoot, "mail-templates.json");

    /// <summary>鑑定者のブランド情報（JSON）。</summary>
    public static string PractitionerProfilePath => Path.Combine(UserDataRoot, "practitioner-profile.json");

    /// <summary>実行をまたぐ状態（最後のPDF保存先など、JSON）。</summary>
    public static string AppStatePath => Path.Combine(UserDataRoot, "app-state.json");

    /// <summary>ブランド情報が未登録のときの既定値。</summary>
    public static PractitionerProfile DefaultProfile => ViewModels.ShellViewModel.DefaultBranding;

    /// <summary>顧客・予約のデータベース（SQLite）の設定。</summary>
    public static SqliteDataOptions CreateDataOptions()
        => new() { DatabasePath = Path.Combine(UserDataRoot, "rikujinpro.db") };

    /// <summary>データベースのバックアップファイルの形式。</summary>
    public static BackupFormat BackupFormat { get; } = new(".rkbak", "RIKUJINPRO-BACKUP-1", "RikujinPro.Backup");

    /// <summary>
    /// ローカルAI（モデルは利用者データの models、llama-server はプログラムの llama フォルダ、
    /// ポートは llama-server の既定の 8080）。
    /// </summary>
    public static LocalAiOptions LocalAi => new(
        Path.Combine(UserDataRoot, "models", "rikujin-assistant.gguf"),
        Path.Combine(AppContext.BaseDirectory, "llama", OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server"),
        8080);
}
