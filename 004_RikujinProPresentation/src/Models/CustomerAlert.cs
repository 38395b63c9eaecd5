/*
 * One row of the customer alert list (an upcoming birthday): who, when, and what.
 */
namespace RikujinPro.Presentation.Models;

/// <summary>顧客アラートの1行。</summary>
/// <param name="DisplayName">顧客名。</param>
/// <param name="DateLabel">日付の表示（例: 5/3（あと4日））。</param>
/// <param name="Message">内容（例: 36歳の誕生日）。</param>
public sealed record CustomerAlert(string DisplayName, string DateLabel, string Message);
