/*
 * Wraps the required Hits list of Shinsatsu texts; an empty list is allowed.
 */
namespace RikujinPro.Application.Readings;

public sealed record RikujinShinsatsuSection
{
    public required IReadOnlyList<RikujinShinsatsuText> Hits { get; init; }
}
