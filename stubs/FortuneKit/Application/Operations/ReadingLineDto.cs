/*
 * Stand-in for the maker's kit (stubs/FortuneKit): one summary row of a reading (group, label,
 * value and note), as the report exporters print it.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定結果の一行（区分・項目・値・補足）。</summary>
/// <param name="Group">区分。</param>
/// <param name="Label">項目名。</param>
/// <param name="Value">値。</param>
/// <param name="Note">補足。</param>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);
