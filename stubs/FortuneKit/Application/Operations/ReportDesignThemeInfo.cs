/*
 * Stand-in for the maker's kit (stubs/FortuneKit): one entry of the report design theme list that
 * the shell offers (id and display name).
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書デザインテーマの選択肢。</summary>
/// <param name="Id">テーマ ID。</param>
/// <param name="DisplayName">表示名。</param>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);
