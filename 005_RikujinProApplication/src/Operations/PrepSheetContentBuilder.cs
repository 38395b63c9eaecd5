/*
 * Turns one booking plus its matched customer data into a single prep-sheet entry, and defines the
 * request and result records for the one-day PDF export. Build either copies only the booking
 * fields, with an optional explanation, or adds the chart snapshot, a dated reading summary, a
 * shortened note and the three earliest turning points. Truncate serves Build alone.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;

namespace RikujinPro.Application.Operations;

/// <summary>
/// 準備シート 1 件分の入力（AppointmentDto ＋ 突合済み CRM 情報のスナップショット）。
/// PDF 生成は画面層へ持ち込まず Core / Text に閉じる設計のため、必要情報は明示的に受け取る。
/// </summary>
public sealed record PrepSheetAppointmentInput(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    string Theme,
    string Status,
    string Memo,
    RikujinCockpitSnapshot? Snapshot,
    string? LastReadingSummary,
    string? LastCockpitNoteSummary,
    IReadOnlyList<RikujinFollowUpEvent> UpcomingTurningPoints,
    string? UnmatchedReason = null);

/// <summary>
/// 1 日分の準備シートを出力する PDF 生成リクエスト。
/// </summary>
public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>PDF 生成完了時の戻り値。</summary>
public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// <see cref="AppointmentDto"/> と <see cref="RikujinCockpitSnapshot"/>・<see cref="CustomerLookup"/>・
/// <see cref="ReadingSessionDto"/>・<see cref="CockpitNoteEntry"/> の突合結果から、PDF 生成に必要な
/// <see cref="PrepSheetAppointmentInput"/> を組み立てる。Core / Text への依存はない。
/// </summary>
public static class PrepSheetContentBuilder
{
    /// <summary>PDF 組版に必要な顧客の最小限の識別・属性情報。</summary>
    public sealed record CustomerLookup(
        string CustomerId,
        string DisplayName,
        DateOnly? BirthDate,
        Gender Gender);

    /// <summary>
    /// A full entry needs both a matched customer and a snapshot; the customer record only decides
    /// the path and none of its fields reach the result.
    /// </summary>
    public static PrepSheetAppointmentInput Build(
        AppointmentDto appointment,
        CustomerLookup? customer,
        RikujinCockpitSnapshot? snapshot,
        IReadOnlyList<RikujinFollowUpEvent> upcoming,
        ReadingSessionDto? lastSession,
        CockpitNoteEntry? lastNote,
        bool isAmbiguousMatch = false)
    {
        // Missing either one gives a booking-only entry with no chart, no summaries and an empty
        // turning-point list.
        if (customer is null || snapshot is null)
        {
            // The explanation is set only when the caller flags an ambiguous same-name match, so a
            // plain non-match leaves UnmatchedReason null.
            string? reason = isAmbiguousMatch
                ? "同姓同名の顧客が複数登録されているため、自動での突合を見送りました。顧客管理から対象者を確認し、必要であれば手動で鑑定を実行してください。"
                : null;
            return new PrepSheetAppointmentInput(
                appointment.CustomerName,
                appointment.ScheduledAt,
                appointment.Theme,
                appointment.Status,
                appointment.Memo,
                null,
                null,
                null,
                Array.Empty<RikujinFollowUpEvent>(),
                reason);
        }

        // The summary is the session's creation date in local time, formatted yyyy/MM/dd, then a
        // space and the session theme.
        string? readingSummary = lastSession is null
            ? null
            : $"{lastSession.CreatedAt.ToLocalTime():yyyy/MM/dd} {lastSession.Theme}";
        // CockpitNoteEntry は本文を持つ型のため、PDF に刷り込む短いサマリーへ丸める。
        string? noteSummary = lastNote is null ? null : Truncate(lastNote.Text, 220);

        // Turning points are sorted ascending by Date and cut to the first three, and fewer than
        // three pass through unchanged. A null UnmatchedReason marks a matched entry.
        return new PrepSheetAppointmentInput(
            appointment.CustomerName,
            appointment.ScheduledAt,
            appointment.Theme,
            appointment.Status,
            appointment.Memo,
            snapshot,
            readingSummary,
            noteSummary,
            upcoming.OrderBy(e => e.Date).Take(3).ToList(),
            null);
    }

    private static string Truncate(string text, int maxLength)
    {
        var trimmed = text.Trim();
        // Trimming comes first, so outer whitespace does not count toward the limit. A
        // 300-character note becomes its first 220 characters plus an ellipsis, while a note of
        // exactly 220 stays as it is.
        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength] + "…";
    }
}
