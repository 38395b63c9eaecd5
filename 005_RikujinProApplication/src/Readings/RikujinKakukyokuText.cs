/*
 * The display text of one 特殊格 (格局) as a reading shows it: name and meaning from the text master.
 */
namespace RikujinPro.Application.Readings;

/// <summary>特殊格の表示テキスト。</summary>
/// <param name="Name">格局名。</param>
/// <param name="Meaning">格局の意味。</param>
public sealed record RikujinKakukyokuText(string Name, string Meaning);
