/*
 * Holds the result of composing a compatibility reading. Both people share one chart and one
 * analysis cast for the request's moment, while each person keeps their own nenmei info. Two flags
 * and a list of relationship notes state how the two nenmei relate, and a summary text sits beside
 * them. The composer turns one request into one such document.
 */
using System.Collections.Generic;

using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;

namespace RikujinPro.Application.Compatibility;

public sealed record RikujinCompatibilityDocument
{
    public required RikujinCompatibilitySubject Subject { get; init; }
    public required RikujinChart SharedChart { get; init; }
    public required RikujinAnalysis SharedAnalysis { get; init; }
    public required NenmeiInfo PersonANenmei { get; init; }
    public required NenmeiInfo PersonBNenmei { get; init; }
    public required bool IsNenmeiLiuHe { get; init; }
    public required bool IsNenmeiChong { get; init; }
    public required IReadOnlyList<string> RelationshipNotes { get; init; }
    public required string AiSummary { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a document built without premium readings yields no entries
    /// rather than null.
    /// </summary>
    public IReadOnlyList<RikujinDeepReadingGroup> PremiumDeepReadings { get; init; } = [];
}

public interface IRikujinCompatibilityComposer
{
    RikujinCompatibilityDocument Compose(RikujinCompatibilityRequest request);
}
