namespace RikujinPro.Text.Models;

/// <summary>格局エントリ。</summary>
public sealed record KakukyokuEntry(string Id, string Name, string Kind, string Meaning);
