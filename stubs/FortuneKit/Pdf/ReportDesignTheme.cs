/*
 * Stand-in for the maker's kit (stubs/FortuneKit): a design theme of the PDF reports (palette,
 * cover tint, striped inner tables) and the kit's own default theme, which Resolve returns for an
 * id it does not know.
 */
namespace FortuneKit.Pdf;

/// <summary>帳票のデザインテーマ。</summary>
/// <param name="Id">テーマの ID。</param>
/// <param name="DisplayName">表示名。</param>
/// <param name="Palette">配色。</param>
/// <param name="Description">説明（空でもよい）。</param>
/// <param name="CoverBackground">表紙の地色（#RRGGBB、空なら白）。</param>
/// <param name="PremiumInnerPages">本文ページの表を縞模様にするか。</param>
public sealed record ReportDesignTheme(
    string Id,
    string DisplayName,
    PdfPalette Palette,
    string Description,
    string CoverBackground,
    bool PremiumInnerPages);

/// <summary>キット既定のデザインテーマ。</summary>
public static class ReportDesignThemes
{
    /// <summary>既定テーマ（紺×金）。</summary>
    public static ReportDesignTheme Default { get; } = new(
        "standard", "標準（紺×金）",
        new PdfPalette("#1F2F4F", "#B08D3C", "#8A2433", "#D9CFBF", "#F7F2E8", "#222222", "#5A5A5A"),
        "", "", false);

    /// <summary>
    /// ID に合うテーマ。キットが持つのは既定テーマだけなので、null や未知の ID を含めて既定テーマを返す
    /// （追加テーマは呼び出し側が先に解決する）。
    /// </summary>
    public static ReportDesignTheme Resolve(string? id) => Default;
}
