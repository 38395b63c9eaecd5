/*
 * Gathers all finished parts of one reading into a single immutable record. Every member except
 * Nenmei and PremiumDeepReadings is required, so the object initializer must set each one or the
 * build fails. Record equality compares the list members by reference, not element by element.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Application.Readings;

public sealed record RikujinReadingDocument
{
    public required RikujinSubject        Subject    { get; init; }
    public required RikujinChart          Chart      { get; init; }
    public required RikujinAnalysis       Analysis   { get; init; }
    public required RikujinOverviewSection Overview  { get; init; }
    public required IReadOnlyList<RikujinShikaRow>  Shika  { get; init; }
    public required IReadOnlyList<RikujinDenRow>    Sanden { get; init; }
    public required RikujinRisshikiNavSection RisshikiNav  { get; init; }
    public required RikujinKataiSection       KataiSection { get; init; }
    public required IReadOnlyList<RikujinSentekiSection> Senteki { get; init; }
    public required RikujinShinsatsuSection   Shinsatsu    { get; init; }
    /// <summary>
    /// Null when no Nenmei section was produced, so consumers must check before use.
    /// </summary>
    public RikujinNenmeiSection? Nenmei { get; init; }
    public required string AiSummary  { get; init; }

    /// <summary>
    /// Defaults to an empty array rather than null, so callers can enumerate it without a check
    /// when no premium groups are added.
    /// </summary>
    public IReadOnlyList<RikujinDeepReadingGroup> PremiumDeepReadings { get; init; }
        = Array.Empty<RikujinDeepReadingGroup>();
}
