/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the records of the customer ledger — a list
 * row, a search query, a new customer, the ID of a stored customer, a new reading session and a
 * stored reading session. A birth date of default(DateOnly) means "unknown" and is stored as NULL.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客一覧の一行。</summary>
/// <param name="CustomerId">顧客 ID。</param>
/// <param name="DisplayName">氏名。</param>
/// <param name="Kana">ふりがな。</param>
/// <param name="BirthDate">生年月日（不明なら default）。</param>
/// <param name="BirthTime">出生時刻（不明なら null）。</param>
/// <param name="Gender">性別。</param>
/// <param name="LastReadingTheme">最後の鑑定のテーマ（鑑定履歴がなければ空）。</param>
/// <param name="UpdatedAt">最終更新日時。</param>
public sealed record CustomerListItemDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string LastReadingTheme,
    DateTimeOffset UpdatedAt);

/// <summary>顧客検索の条件。Text が空なら全件（更新の新しい順）。</summary>
/// <param name="Text">氏名またはふりがなに含まれる文字列。</param>
/// <param name="Limit">最大件数。</param>
/// <param name="Offset">読み飛ばす件数。</param>
public sealed record CustomerSearchQuery(string Text, int Limit, int Offset = 0);

/// <summary>顧客登録の内容。</summary>
/// <param name="DisplayName">氏名。</param>
/// <param name="Kana">ふりがな。</param>
/// <param name="BirthDate">生年月日（不明なら default）。</param>
/// <param name="BirthTime">出生時刻（不明なら null）。</param>
/// <param name="Gender">性別。</param>
/// <param name="Contact">連絡先。</param>
/// <param name="Memo">メモ。</param>
public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string Contact,
    string Memo);

/// <summary>登録済みの顧客。</summary>
/// <param name="CustomerId">顧客 ID。</param>
public sealed record CustomerDetailDto(string CustomerId);

/// <summary>鑑定履歴の登録内容。</summary>
/// <param name="CustomerId">顧客 ID。</param>
/// <param name="RuleSetId">流派（ルールセット）ID。</param>
/// <param name="Theme">相談テーマ。</param>
/// <param name="Question">相談内容。</param>
/// <param name="ChartSummary">盤の要約。</param>
/// <param name="ReadingText">鑑定文。</param>
/// <param name="PolishedText">清書した鑑定文。</param>
/// <param name="Memo">メモ。</param>
public sealed record CreateReadingSessionRequest(
    string CustomerId,
    string RuleSetId,
    string Theme,
    string Question,
    string ChartSummary,
    string ReadingText,
    string PolishedText,
    string Memo);

/// <summary>鑑定履歴の一件。</summary>
/// <param name="RuleSetId">流派（ルールセット）ID。</param>
/// <param name="Theme">相談テーマ。</param>
/// <param name="CreatedAt">鑑定日時。</param>
public sealed record ReadingSessionDto(
    string RuleSetId,
    string Theme,
    DateTimeOffset CreatedAt);
