namespace RikujinPro.Text.Models;

/// <summary>先天的判断リードエントリ。</summary>
public sealed record SentekiReadingEntry(string Theme, string Level, string Text);
