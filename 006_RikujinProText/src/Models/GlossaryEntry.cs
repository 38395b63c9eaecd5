namespace RikujinPro.Text.Models;

/// <summary>用語集エントリ。</summary>
public sealed record GlossaryEntry(string Term, string Meaning);
