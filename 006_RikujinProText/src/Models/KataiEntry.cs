namespace RikujinPro.Text.Models;

/// <summary>課体エントリ。</summary>
/// <param name="Id">課体ID。</param>
/// <param name="Name">課体名。</param>
/// <param name="Method">課体を導く方式。</param>
/// <param name="Meaning">課体の意味。</param>
public sealed record KataiEntry(string Id, string Name, string Method, string Meaning);
