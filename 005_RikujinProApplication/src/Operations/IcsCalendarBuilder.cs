/*
 * Turns a list of appointments into iCalendar text. Build keeps the appointments whose local
 * calendar date falls in a half-open range of days starting at fromDate, sorts them by start time
 * and writes one VEVENT for each with CRLF line endings. Text fields pass through EscapeIcsText.
 * All events share one DTSTAMP taken from utcNow or the current UTC clock, so passing utcNow makes
 * the output repeatable.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Practice;

namespace RikujinPro.Application.Operations;

/// <summary>
/// 予約一覧から iCalendar 文字列を組む Application 純粋ロジック（UI 非依存・決定的）。
/// </summary>
public static class IcsCalendarBuilder
{
    /// <summary>組み立て結果（イベント数とテキスト）。</summary>
    public sealed record BuildResult(string Content, int EventCount);

    private const string ProductId = "-//DaltaRio//RikujinPro//JA";

    public const int DefaultDurationMinutes = 60;

    public static BuildResult Build(
        IReadOnlyList<AppointmentDto> appointments,
        DateOnly fromDate,
        int days,
        DateTime? utcNow = null)
    {
        // Negative days clamp to zero, which gives an empty range; days 7 from a Monday keeps
        // Monday through Sunday and excludes the next Monday.
        var toDateExclusive = fromDate.AddDays(Math.Max(days, 0));
        var within = appointments
            .Where(a =>
            {
                // Filtering converts each offset to the machine's local time, so an appointment
                // near midnight can fall on a different date than its stored clock time shows.
                var local = DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime);
                return local >= fromDate && local < toDateExclusive;
            })
            .OrderBy(a => a.ScheduledAt)
            .ToList();

        var dtStamp = (utcNow ?? DateTime.UtcNow).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

        var sb = new StringBuilder();
        // Each line ends with CRLF, as iCalendar lines require.
        void Write(string text) => sb.Append(text).Append("\r\n");

        Write("BEGIN:VCALENDAR");
        Write("VERSION:2.0");
        Write($"PRODID:{ProductId}");
        Write("CALSCALE:GREGORIAN");

        foreach (var appt in within)
        {
            Write("BEGIN:VEVENT");
            Write($"UID:{EscapeIcsText(appt.AppointmentId)}@rikujinpro");
            Write($"DTSTAMP:{dtStamp}");
            // Start and end are written with no Z or TZID, as floating times from the offset's own
            // clock time rather than the local conversion used for filtering.
            Write($"DTSTART:{FormatLocal(appt.ScheduledAt)}");
            Write($"DTEND:{FormatLocal(appt.ScheduledAt.AddMinutes(DefaultDurationMinutes))}");
            // Trim drops the joining space when the name or theme is empty.
            Write($"SUMMARY:{EscapeIcsText((appt.CustomerName + " " + appt.Theme).Trim())}");
            if (!string.IsNullOrWhiteSpace(appt.Memo))
            {
                Write($"DESCRIPTION:{EscapeIcsText(appt.Memo)}");
            }

            Write("END:VEVENT");
        }

        Write("END:VCALENDAR");

        return new BuildResult(sb.ToString(), within.Count);
    }

    private static string FormatLocal(DateTimeOffset dt) =>
        dt.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

    /// <summary>ICS テキストのエスケープ（RFC 5545）。</summary>
    public static string EscapeIcsText(string text) =>
        text
            .Replace("\\", "\\\\")
            .Replace(";", "\\;")
            .Replace(",", "\\,")
            .Replace("\r\n", "\\n")
            .Replace("\n", "\\n");
}
