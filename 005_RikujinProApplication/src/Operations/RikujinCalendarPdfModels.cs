/*
 * Immutable positional records carry one calendar export: a request bundles the month's day rows
 * and switch rows with output settings, and a result reports what was written.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>六壬暦（月次カレンダー）PDF の日次 1 行。</summary>
public sealed record RikujinCalendarDayRow(
    DateOnly Date,
    string Weekday,
    string DayPillar,
    string GetsushoName,
    string GetsushoBranch,
    string DayKijinBranch,
    string NightKijinBranch,
    string KuBo,
    string Note);

/// <summary>
/// Moment is a DateTime rather than a DateOnly, so a switch can be placed at a time within a day.
/// </summary>
public sealed record RikujinGetsushoSwitchRow(
    DateTime Moment,
    string TermName,
    string FromName,
    string FromBranch,
    string ToName,
    string ToBranch);

/// <summary>
/// Profile, IsTrial and DesignThemeId have defaults, so callers may omit them.
/// </summary>
public sealed record RikujinCalendarPdfRequest(
    int Year,
    int Month,
    string ProfileName,
    IReadOnlyList<RikujinCalendarDayRow> Days,
    IReadOnlyList<RikujinGetsushoSwitchRow> Switches,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record RikujinCalendarPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
