/*
 * Stand-in for the maker's kit (stubs/FortuneKit): what a backup file of one program looks like —
 * its file extension, the magic text it starts with, and the constant text its key is derived
 * from when no passphrase is given. That constant is the same on every PC, so such a backup only
 * keeps the data from casual reading and lets it move to another PC; it is a stand-in's choice.
 */
namespace FortuneKit.Security;

/// <summary>バックアップファイルの形式。</summary>
/// <param name="FileExtension">拡張子（先頭のドットを含む。例: ".rkbak"）。</param>
/// <param name="Magic">ファイル先頭の識別文字列。</param>
/// <param name="KeySeed">パスフレーズがないときに鍵を導く固定の文字列（PC によらない）。</param>
public sealed record BackupFormat(string FileExtension, string Magic, string KeySeed);
