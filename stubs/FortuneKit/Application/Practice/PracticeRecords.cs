/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the records of the practice book —
 * appointments (with their fee) and the revenue figures summed from them.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の一件。</summary>
/// <param name="AppointmentId">予約 ID。</param>
/// <param name="CustomerName">相談者名。</param>
/// <param name="ScheduledAt">予約日時。</param>
/// <param name="Fee">鑑定料（円）。</param>
/// <param name="Theme">相談テーマ。</param>
/// <param name="Status">状態（予約など）。</param>
/// <param name="Memo">メモ。</param>
public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>予約登録の内容。</summary>
/// <param name="CustomerName">相談者名。</param>
/// <param name="ScheduledAt">予約日時。</param>
/// <param name="Fee">鑑定料（円）。</param>
/// <param name="Theme">相談テーマ。</param>
/// <param name="Status">状態（予約など）。</param>
/// <param name="Memo">メモ。</param>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>売上の集計（予約の鑑定料の合計）。</summary>
/// <param name="MonthCount">今月の予約件数。</param>
/// <param name="MonthRevenue">今月の売上（円）。</param>
/// <param name="TotalCount">通算の予約件数。</param>
/// <param name="TotalRevenue">通算の売上（円）。</param>
/// <param name="UpcomingCount">今後の予約件数（現在以降）。</param>
public sealed record RevenueSummaryDto(
    int MonthCount,
    long MonthRevenue,
    int TotalCount,
    long TotalRevenue,
    int UpcomingCount);

/// <summary>月ごとの売上。</summary>
/// <param name="Month">年月（yyyy/MM）。</param>
/// <param name="Count">予約件数。</param>
/// <param name="Revenue">売上（円）。</param>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);
