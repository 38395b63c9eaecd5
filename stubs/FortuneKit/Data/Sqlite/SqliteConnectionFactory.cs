/*
 * Stand-in for the maker's kit (stubs/FortuneKit): opens connections to the program's SQLite
 * database (Microsoft.Data.Sqlite). It creates the database folder when it is missing and turns
 * foreign keys on for every connection, so ON DELETE CASCADE takes effect.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>SQLite 接続を開く。</summary>
public interface ISqliteConnectionFactory
{
    /// <summary>外部キーを有効にした接続を開いて返す。呼び出し側が破棄する。</summary>
    Task<SqliteConnection> OpenConnectionAsync();
}

/// <summary><see cref="SqliteDataOptions.DatabasePath"/> のファイルへの接続を開く。</summary>
public sealed class SqliteConnectionFactory : ISqliteConnectionFactory
{
    private readonly string _connectionString;
    private readonly string _databasePath;

    /// <summary>データベースの設定を受け取る。</summary>
    public SqliteConnectionFactory(SqliteDataOptions options)
    {
        _databasePath = Path.GetFullPath(options.DatabasePath);
        _connectionString = new SqliteConnectionStringBuilder { DataSource = _databasePath }.ToString();
    }

    /// <inheritdoc />
    public async Task<SqliteConnection> OpenConnectionAsync()
    {
        var folder = Path.GetDirectoryName(_databasePath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var connection = new SqliteConnection(_connectionString);
        try
        {
            await connection.OpenAsync().ConfigureAwait(false);
            using var pragma = connection.CreateCommand();
            pragma.CommandText = "PRAGMA foreign_keys = ON;";
            await pragma.ExecuteNonQueryAsync().ConfigureAwait(false);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
}
