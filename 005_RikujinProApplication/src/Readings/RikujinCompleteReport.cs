/*
 * The premium complete report in its two forms: the long reading text and the grouped summary rows.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Readings;

/// <summary>完全鑑定書（本文と鑑定行一覧）。</summary>
/// <param name="ReadingText">完全鑑定書の本文。</param>
/// <param name="Lines">グループ別の鑑定行一覧。</param>
public sealed record RikujinCompleteReport(string ReadingText, IReadOnlyList<ReadingLineDto> Lines);
