/*
 * One customer as the customer list, intake and compatibility screens show it. The birth date is
 * kept as stored (default means unknown) and the gender as its display label.
 */
namespace RikujinPro.Presentation.Models;

/// <summary>顧客一覧の1行。</summary>
/// <param name="CustomerId">顧客ID。</param>
/// <param name="DisplayName">氏名。</param>
/// <param name="Kana">ふりがな。</param>
/// <param name="BirthDate">生年月日。</param>
/// <param name="BirthTime">出生時刻（不明なら null）。</param>
/// <param name="GenderLabel">性別の表示（男／女／不明）。</param>
/// <param name="LastReadingTheme">最後の鑑定テーマ（未実行なら「未実行」）。</param>
public sealed record CustomerListItem(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    string GenderLabel,
    string LastReadingTheme);
