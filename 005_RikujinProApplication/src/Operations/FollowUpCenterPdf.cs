/*
 * The follow-up centre PDF as plain records: one letter per customer with the detected turning
 * points, the request bundling the letters with the period and the skipped customers, and the
 * result describing the file that was written.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>顧客1人分のフォローレター。</summary>
/// <param name="CustomerId">顧客ID。</param>
/// <param name="CustomerName">顧客名。</param>
/// <param name="CurrentStatusLine">現在の課式の要約（改行区切り）。</param>
/// <param name="Events">期間内に検出した転機。</param>
/// <param name="Greeting">冒頭の挨拶文。</param>
/// <param name="Closing">結びの文。</param>
public sealed record FollowUpLetterInput(
    string CustomerId,
    string CustomerName,
    string CurrentStatusLine,
    IReadOnlyList<RikujinFollowUpEvent> Events,
    string Greeting,
    string Closing);

/// <summary>フォローセンター PDF の書き出し要求。</summary>
/// <param name="Today">基準日。</param>
/// <param name="ToDate">対象期間の終わり。</param>
/// <param name="Months">対象期間（か月）。</param>
/// <param name="TotalCustomerCount">登録顧客数。</param>
/// <param name="Letters">フォローレター。</param>
/// <param name="SkippedCustomerNames">検出対象から外した顧客（氏名が未登録の顧客はID）。</param>
/// <param name="Disclaimer">免責文。</param>
/// <param name="OutputDirectory">出力先フォルダ。</param>
/// <param name="Profile">鑑定士プロフィール。</param>
/// <param name="IsTrial">体験版の透かしを入れるか。</param>
/// <param name="DesignThemeId">デザインテーマID。</param>
public sealed record FollowUpCenterPdfRequest(
    DateOnly Today,
    DateOnly ToDate,
    int Months,
    int TotalCustomerCount,
    IReadOnlyList<FollowUpLetterInput> Letters,
    IReadOnlyList<string> SkippedCustomerNames,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>フォローセンター PDF の書き出し結果。</summary>
/// <param name="OutputPath">出力ファイル（失敗時は空）。</param>
/// <param name="BytesWritten">ファイルサイズ。</param>
/// <param name="PageCount">ページ数。</param>
/// <param name="LetterCount">レター数。</param>
/// <param name="EventCount">検出した転機の数。</param>
/// <param name="CreatedAt">作成日時。</param>
/// <param name="Message">結果の案内文。</param>
public sealed record FollowUpCenterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int LetterCount,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
