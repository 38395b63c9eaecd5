/*
 * Stand-in for the maker's kit (stubs/FortuneKit): backing up the program's database to one file
 * and restoring it, as the settings screen offers. The service that does the work is registered
 * by the program (an encrypted one, see FortuneKit.Security).
 */
namespace FortuneKit.Application.Operations;

/// <summary>データベースのバックアップと復元。</summary>
public interface IApplicationBackupService
{
    /// <summary>データベースをバックアップファイル1つに書き出し、そのパスを返す。</summary>
    /// <param name="destinationFolder">書き出し先フォルダ（なければ作る）。</param>
    Task<string> CreateBackupAsync(string destinationFolder);

    /// <summary>バックアップファイルからデータベースを復元する（今のデータは置き換わる）。</summary>
    /// <param name="backupFilePath">バックアップファイルのパス。</param>
    Task RestoreBackupAsync(string backupFilePath);
}

/// <summary>バックアップを作るユースケース。</summary>
public sealed class CreateBackupUseCase(IApplicationBackupService backupService)
{
    /// <summary>フォルダへバックアップファイルを書き出し、そのパスを返す。</summary>
    public async Task<string> ExecuteAsync(string destinationFolder) =>
        await backupService.CreateBackupAsync(destinationFolder).ConfigureAwait(false);
}

/// <summary>バックアップから復元するユースケース。</summary>
public sealed class RestoreBackupUseCase(IApplicationBackupService backupService)
{
    /// <summary>バックアップファイルからデータベースを復元する。</summary>
    public async Task ExecuteAsync(string backupFilePath) =>
        await backupService.RestoreBackupAsync(backupFilePath).ConfigureAwait(false);
}
