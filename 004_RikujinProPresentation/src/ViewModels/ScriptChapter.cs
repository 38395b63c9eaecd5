namespace RikujinPro.Presentation.ViewModels;

/// <summary>講演台本の1章。既生成の鑑定文章から切り出したセクション群を持つ。</summary>
public sealed record ScriptChapter(ScriptChapterKind Kind, string Label, int MinutesBudget, IReadOnlyList<ScriptSection> Sections);

/// <summary>講演台本の1節（見出し＋本文＋キー要点）。</summary>
public sealed record ScriptSection(string Heading, string Body, string KeyPoint);
