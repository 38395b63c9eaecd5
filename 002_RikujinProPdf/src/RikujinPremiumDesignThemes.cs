/*
 * Picks the colour theme for the PDFs from an ID. The two premium themes are tried first, matched
 * case-insensitively. Any other ID is passed on to ReportDesignThemes.Resolve.
 */
using System.Collections.Generic;
using System.Linq;
using FortuneKit.Pdf;

namespace RikujinPro.Pdf;

/// <summary>
/// 六壬プロ専用のプレミアム配色。
/// 玄青・朱砂金の2配色を本ファイルに定義し、それ以外の ID は FortuneKit.Pdf の配色から解決する。
/// </summary>
public static class RikujinPremiumDesignThemes
{
    const bool IsPremiumBuild = true;

    /// <summary>六壬・九星解説PDF用。プレミアム限定配色の ID ならそれを返し、そうでなければ FortuneKit.Pdf の配色から解決する。</summary>
    public static ReportDesignTheme Resolve(string? id)
    {
        // The first premium theme whose Id matches is returned. Because of OrdinalIgnoreCase,
        // "Shusa-Gold" also selects ShusaGold, and a null id matches neither theme.
        var premium = PremiumOnly.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        if (premium is not null) return premium;
        return ReportDesignThemes.Resolve(id);
    }

    // ---- 六壬プロ限定（伝統色を1セットずつ）----
    public static ReportDesignTheme Gensei { get; } = new(
        "gensei-ink", "玄青（墨青×銀・プレミアム限定）",
        new PdfPalette("#1F2A30", "#8C98A0", "#34505C", "#C9D1D6", "#E8EDF0", "#0F161A", "#39474F"),
        "", "#F3F6F8", true);

    /// <summary>
    /// Static initializers run in textual order. Gensei and ShusaGold must stay above PremiumOnly,
    /// or the list would hold nulls.
    /// </summary>
    public static ReportDesignTheme ShusaGold { get; } = new(
        "shusa-gold", "朱砂金（朱×金・プレミアム限定）",
        new PdfPalette("#5C1A12", "#B88A2E", "#B23A26", "#E6D3AE", "#FAF1E4", "#2A1410", "#5E4338"),
        "", "#FCF6EC", true);

    // ---- プレミアム限定の配色をまとめて列挙 ----
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } =
    [
        Gensei,
        ShusaGold
    ];
}
