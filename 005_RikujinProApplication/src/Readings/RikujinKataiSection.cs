/*
 * Pairs the Katai and Kakukyoku text lists; both are required.
 */
namespace RikujinPro.Application.Readings;

public sealed record RikujinKataiSection
{
    public required IReadOnlyList<RikujinKataiText>     Katai      { get; init; }
    public required IReadOnlyList<RikujinKakukyokuText> Kakukyoku  { get; init; }
}
