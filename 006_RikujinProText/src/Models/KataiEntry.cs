namespace RikujinPro.Text.Models;

/// <summary>形態エントリ。</summary>
/// <param name="Id">形態ID。</param>
/// <param name="Name">形態名。</param>
/// <param name="Method">方式。</param>
/// <param name="Meaning">形態の意味。</param>
public sealed record KataiEntry(string Id, string Name, string Method, string Meaning);
