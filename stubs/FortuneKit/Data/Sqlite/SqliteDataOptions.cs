/*
 * Stand-in for the maker's kit (stubs/FortuneKit): where the program's SQLite database file lives.
 * The customer and practice stores and the backup service all use this one file.
 */
namespace FortuneKit.Data.Sqlite;

/// <summary>SQLite データベースの設定。</summary>
public sealed class SqliteDataOptions
{
    /// <summary>データベースファイルのパス。</summary>
    public string DatabasePath { get; init; } = "";
}
