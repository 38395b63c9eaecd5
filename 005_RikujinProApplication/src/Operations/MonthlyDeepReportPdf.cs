/*
 * Immutable positional records carry a monthly report: the request bundles the per-month readings
 * with labels, an output folder and optional settings, and the result describes the file that was
 * written. Being records, all three compare by value.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>1ヶ月分の入力。</summary>
public sealed record MonthlyDeepMonth(
    int Month,
    DateTime Moment,
    string TermName,
    string GetsushoLine,
    string PillarsLine,
    string SenjiKijinLine,
    string KuBoLine,
    string KataiName,
    string KataiMethod,
    string KataiMeaning,
    string SomonName,
    bool IsFubi,
    IReadOnlyList<MonthlyDeepDen> Den,
    IReadOnlyList<MonthlyDeepSenteki> SentekiLevels,
    string FocusLevel,
    string FocusLead,
    string FocusConclusion,
    string ShinsatsuLine,
    string? NenmeiLine);

/// <summary>
/// Profile, IsTrial and DesignThemeId are optional trailing parameters; if omitted they arrive as
/// null, false and null. No check here requires Months to be non-empty.
/// </summary>
public sealed record MonthlyDeepReportPdfRequest(
    string CustomerName,
    int Year,
    string ProfileName,
    string BoundaryLabel,
    string FocusLabel,
    IReadOnlyList<MonthlyDeepMonth> Months,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// CreatedAt is a DateTimeOffset, so the creation time keeps its UTC offset.
/// </summary>
public sealed record MonthlyDeepReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
