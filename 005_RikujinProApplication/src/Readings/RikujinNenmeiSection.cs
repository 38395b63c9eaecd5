/*
 * Holds the Nenmei and Kounen branch kanji, an age and a direction label.
 */
namespace RikujinPro.Application.Readings;

public sealed record RikujinNenmeiSection
{
    public required string NenmeiBranchKanji    { get; init; }
    public required string KounenBranchKanji    { get; init; }
    /// <summary>
    /// This plain int has no range check here.
    /// </summary>
    public required int    Age                  { get; init; }
    public required string DirectionLabel       { get; init; }
}
