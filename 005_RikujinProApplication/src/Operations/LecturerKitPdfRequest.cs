/*
 * Everything a lecturer kit PDF needs: the material label, the chart moment and level, the steps,
 * FAQ and quizzes, the output folder and the optional practitioner, trial and theme settings.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>講師キット PDF の書き出し要求。</summary>
/// <param name="MaterialLabel">教材の表示名（表紙の副題）。</param>
/// <param name="Moment">教材の課式を立てた日時。</param>
/// <param name="Level">難易度。</param>
/// <param name="Steps">立式手順。</param>
/// <param name="Faq">用語の問答。</param>
/// <param name="Quiz">練習問題。</param>
/// <param name="OutputDirectory">出力先フォルダ。</param>
/// <param name="Profile">鑑定士プロフィール。</param>
/// <param name="IsTrial">体験版の透かしを入れるか。</param>
/// <param name="DesignThemeId">デザインテーマID。</param>
public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    DateTime Moment,
    LecturerKitLevel Level,
    IReadOnlyList<LecturerKitStepDto> Steps,
    IReadOnlyList<LecturerKitFaqDto> Faq,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
