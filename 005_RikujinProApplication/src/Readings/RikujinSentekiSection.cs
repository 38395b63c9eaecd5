/*
 * Describes one scored Senteki entry with its label, lead and conclusion texts.
 */
namespace RikujinPro.Application.Readings;

public sealed record RikujinSentekiSection
{
    public required string SentekiId     { get; init; }
    public required string SentekiLabel  { get; init; }
    /// <summary>
    /// Level is free text, and nothing here ties it to Score or bounds Score's range.
    /// </summary>
    public required string Level         { get; init; }
    public required double Score         { get; init; }
    public required string LeadText      { get; init; }
    public required string ConclusionText { get; init; }
}
