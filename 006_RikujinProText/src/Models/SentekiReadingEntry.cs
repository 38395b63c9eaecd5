namespace RikujinPro.Text.Models;

/// <summary>占的別の結論文エントリ。</summary>
public sealed record SentekiReadingEntry(string Theme, string Level, string Text);
