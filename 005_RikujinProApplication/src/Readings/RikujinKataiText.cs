/*
 * The display text of one 課体 as a reading shows it: the raw Core katai id with the name, method
 * and meaning taken from the text master.
 */
namespace RikujinPro.Application.Readings;

/// <summary>課体の表示テキスト。</summary>
/// <param name="Id">Core の課体ID（例: genshu）。</param>
/// <param name="Name">課体名。</param>
/// <param name="Method">課体を導く方式。</param>
/// <param name="Meaning">課体の意味。</param>
public sealed record RikujinKataiText(string Id, string Name, string Method, string Meaning);
