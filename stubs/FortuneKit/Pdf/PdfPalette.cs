/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the seven colours a PDF report is drawn in.
 */
namespace FortuneKit.Pdf;

/// <summary>帳票の配色（#RRGGBB）。</summary>
/// <param name="Navy">主色（見出し・表の見出し行）。</param>
/// <param name="Gold">飾り罫・表紙の枠。</param>
/// <param name="Enji">差し色（小見出しの帯・注意書き）。</param>
/// <param name="Line">罫線。</param>
/// <param name="Washi">囲み・ラベル欄の地色。</param>
/// <param name="Ink">本文の文字色。</param>
/// <param name="SubInk">補足・柱・ノンブルの文字色。</param>
public sealed record PdfPalette(
    string Navy,
    string Gold,
    string Enji,
    string Line,
    string Washi,
    string Ink,
    string SubInk);
