namespace RikujinPro.Text.Models;

/// <summary>神殺エントリ。</summary>
public sealed record ShinsatsuEntry(string Id, string Name, string Meaning);
