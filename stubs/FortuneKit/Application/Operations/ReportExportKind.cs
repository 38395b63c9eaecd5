/*
 * Stand-in for the maker's kit (stubs/FortuneKit): which edition of the reading report to write.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の種別。</summary>
public enum ReportExportKind
{
    /// <summary>標準鑑定書。</summary>
    Preview = 0,

    /// <summary>要約鑑定書。</summary>
    FortuneOnly,

    /// <summary>立式解説鑑定書（完全鑑定書も同じ種別）。</summary>
    RisshikiGuide,

    /// <summary>相性鑑定書。</summary>
    Compatibility,
}
