using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>鑑定結果PDF の生成リクエスト。</summary>
/// <param name="IsTrial">体験(無料版)フラグ。true のときウォーターマーク。</param>
/// <param name="Profile">士業プロファイル(任意)。</param>
public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string DraftBody,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false);
