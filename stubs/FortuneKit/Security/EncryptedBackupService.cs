/*
 * Stand-in for the maker's kit (stubs/FortuneKit): backs the SQLite database up into one
 * AES-256-GCM encrypted file and restores it. The database is first copied with SQLite's online
 * backup (so a database in use is copied consistently), then encrypted. File layout: the format's
 * magic text (UTF-8), a 16-byte salt, a 12-byte nonce, a 16-byte tag, then the ciphertext; the
 * magic is authenticated as associated data. The key is PBKDF2-SHA256 (100,000 rounds) of the
 * passphrase, or of the format's constant key seed when the passphrase is null. Restoring checks
 * the tag before anything is written, then copies into the database with SQLite's backup.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Application.Operations;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Security;

/// <summary>データベースを暗号化ファイルにバックアップ・復元する。</summary>
public sealed class EncryptedBackupService : IApplicationBackupService
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;
    private const int Iterations = 100_000;

    private readonly string _databasePath;
    private readonly BackupFormat _format;
    private readonly string _secret;

    /// <summary>対象のデータベースと形式を受け取る。</summary>
    /// <param name="databasePath">データベースファイルのパス。</param>
    /// <param name="format">バックアップファイルの形式。</param>
    /// <param name="passphrase">鍵を導くパスフレーズ。null なら形式の固定文字列を使う。</param>
    public EncryptedBackupService(string databasePath, BackupFormat format, string? passphrase)
    {
        _databasePath = Path.GetFullPath(databasePath);
        _format = format;
        _secret = passphrase ?? format.KeySeed;
    }

    /// <inheritdoc />
    public async Task<string> CreateBackupAsync(string destinationFolder)
    {
        if (!File.Exists(_databasePath))
        {
            throw new FileNotFoundException("バックアップするデータがまだありません。", _databasePath);
        }

        var plain = await Task.Run(CopyDatabaseToBytes).ConfigureAwait(false);
        var magic = Encoding.UTF8.GetBytes(_format.Magic);
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        var cipher = new byte[plain.Length];
        using (var aes = new AesGcm(DeriveKey(salt), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag, magic);
        }

        Directory.CreateDirectory(destinationFolder);
        var fileName = string.Create(CultureInfo.InvariantCulture,
            $"{Path.GetFileNameWithoutExtension(_databasePath)}_backup_{DateTime.Now:yyyyMMdd_HHmmss}{_format.FileExtension}");
        var path = Path.Combine(Path.GetFullPath(destinationFolder), fileName);
        await using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            await stream.WriteAsync(magic).ConfigureAwait(false);
            await stream.WriteAsync(salt).ConfigureAwait(false);
            await stream.WriteAsync(nonce).ConfigureAwait(false);
            await stream.WriteAsync(tag).ConfigureAwait(false);
            await stream.WriteAsync(cipher).ConfigureAwait(false);
        }
        return path;
    }

    /// <inheritdoc />
    public async Task RestoreBackupAsync(string backupFilePath)
    {
        var data = await File.ReadAllBytesAsync(backupFilePath).ConfigureAwait(false);
        var magic = Encoding.UTF8.GetBytes(_format.Magic);
        var headerSize = magic.Length + SaltSize + NonceSize + TagSize;
        if (data.Length < headerSize || !data.AsSpan(0, magic.Length).SequenceEqual(magic))
        {
            throw new InvalidDataException("このファイルは本ソフトのバックアップではありません。");
        }

        var salt = data.AsSpan(magic.Length, SaltSize);
        var nonce = data.AsSpan(magic.Length + SaltSize, NonceSize);
        var tag = data.AsSpan(magic.Length + SaltSize + NonceSize, TagSize);
        var cipher = data.AsSpan(headerSize);
        var plain = new byte[cipher.Length];
        try
        {
            using var aes = new AesGcm(DeriveKey(salt), TagSize);
            aes.Decrypt(nonce, cipher, tag, plain, magic);
        }
        catch (CryptographicException ex)
        {
            throw new InvalidDataException("バックアップファイルが壊れているか、別の鍵で暗号化されています。", ex);
        }

        await Task.Run(() => CopyBytesToDatabase(plain)).ConfigureAwait(false);
    }

    private byte[] DeriveKey(ReadOnlySpan<byte> salt) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(_secret), salt, Iterations, HashAlgorithmName.SHA256, KeySize);

    /// <summary>Copies the live database into a temporary file with SQLite's backup and reads it.</summary>
    private byte[] CopyDatabaseToBytes()
    {
        var temp = TempDatabasePath();
        try
        {
            using (var source = Open(_databasePath, SqliteOpenMode.ReadOnly))
            using (var copy = Open(temp, SqliteOpenMode.ReadWriteCreate))
            {
                source.BackupDatabase(copy);
            }
            return File.ReadAllBytes(temp);
        }
        finally
        {
            File.Delete(temp);
        }
    }

    /// <summary>Writes the decrypted database to a temporary file and backs it up over the live one.</summary>
    private void CopyBytesToDatabase(byte[] plain)
    {
        var temp = TempDatabasePath();
        try
        {
            File.WriteAllBytes(temp, plain);
            var folder = Path.GetDirectoryName(_databasePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (var source = Open(temp, SqliteOpenMode.ReadOnly))
            using (var target = Open(_databasePath, SqliteOpenMode.ReadWriteCreate))
            {
                source.BackupDatabase(target);
            }
        }
        finally
        {
            File.Delete(temp);
        }
    }

    private static SqliteConnection Open(string path, SqliteOpenMode mode)
    {
        // Unpooled, so the file is closed on dispose and the temporary copy can be deleted.
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = mode,
            Pooling = false,
        }.ToString());
        connection.Open();
        return connection;
    }

    private static string TempDatabasePath() =>
        Path.Combine(Path.GetTempPath(), "fortunekit-backup-" + Guid.NewGuid().ToString("N") + ".db");
}
