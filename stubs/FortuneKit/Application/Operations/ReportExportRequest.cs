/*
 * Stand-in for the maker's kit (stubs/FortuneKit): what a reading report exporter or previewer is
 * asked to lay out (customer, theme, rule set, text, summary rows, output folder, kind, branding,
 * chart SVGs, trial flag and design theme).
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書出力の依頼内容。</summary>
/// <param name="CustomerName">相談者名。</param>
/// <param name="Theme">相談テーマ。</param>
/// <param name="RuleSetName">流派（ルールセット）名。</param>
/// <param name="ReadingText">鑑定文。</param>
/// <param name="SummaryLines">要約行。</param>
/// <param name="OutputDirectory">出力先フォルダ。</param>
/// <param name="Kind">鑑定書の種別。</param>
/// <param name="Profile">鑑定者のブランド情報（null なら既定）。</param>
/// <param name="ChartPanbanSvgs">盤面の SVG。</param>
/// <param name="IsTrial">体験版として出力するか。</param>
/// <param name="DesignThemeId">デザインテーマの ID（null なら既定）。</param>
public sealed record ReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    ReportExportKind Kind,
    PractitionerProfile? Profile = null,
    IReadOnlyList<string>? ChartPanbanSvgs = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
