/*
 * Stand-in for the maker's kit (stubs/FortuneKit): what every page of a PDF report needs to know
 * (practitioner profile, trial mode with its watermark and heading prefix, font family, theme).
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

/// <summary>帳票1冊分の共通設定。</summary>
/// <param name="Profile">鑑定者のブランド情報（屋号・免責文）。</param>
/// <param name="IsTrial">体験版か（透かしと見出しの前置きが付く）。</param>
/// <param name="FontFamily">本文のフォントファミリー名（PdfFonts で登録したもの）。</param>
/// <param name="Theme">デザインテーマ。</param>
/// <param name="TrialWatermark">体験版で各ページに重ねる透かし文字。</param>
/// <param name="TrialHeadingPrefix">体験版で見出しの前に付ける文字。</param>
public sealed record PdfReportContext(
    PractitionerProfile Profile,
    bool IsTrial,
    string FontFamily,
    ReportDesignTheme Theme,
    string TrialWatermark,
    string TrialHeadingPrefix)
{
    /// <summary>テーマの配色。</summary>
    public PdfPalette Palette => Theme.Palette;

    /// <summary>本文ページの表を縞模様にするか。</summary>
    public bool PremiumInnerPages => Theme.PremiumInnerPages;
}
