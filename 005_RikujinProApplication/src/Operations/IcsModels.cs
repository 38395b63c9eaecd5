using FortuneKit.Application.Practice;

namespace RikujinPro.Application.Operations;

/// <summary>ICS 出力要求（Application）。</summary>
public sealed record IcsExportRequest(
    IReadOnlyList<AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);

/// <summary>ICS 出力結果（読み取りモデル）。</summary>
public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
