/*
 * One school (rule set) in the rule-set list: its profile id, name, description and whether the
 * rule-set screen may edit it (only the user-defined one).
 */
namespace RikujinPro.Presentation.Models;

/// <summary>流派一覧の1行。</summary>
/// <param name="RuleSetId">流派プロファイルのID。</param>
/// <param name="DisplayName">表示名。</param>
/// <param name="Description">説明。</param>
/// <param name="IsEditable">流派設定画面で編集できるか（ユーザー定義のみ）。</param>
public sealed record RuleSetViewItem(string RuleSetId, string DisplayName, string Description, bool IsEditable);
