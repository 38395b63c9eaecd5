/*
 * Immutable text master entry for one of the twelve heavenly generals, with its short readings
 * by life area.
 */
namespace RikujinPro.Text.Models;

/// <summary>十二天将エントリ。</summary>
/// <param name="Id">テキストID（例: "kijin"）。</param>
/// <param name="Name">天将名。</param>
/// <param name="Kikkyo">「吉」または「凶」。</param>
/// <param name="HonI">本位の支。</param>
/// <param name="Gogyo">五行。</param>
/// <param name="Meaning">天将の意味。</param>
/// <param name="Keywords">キーワード。</param>
/// <param name="Points">領域ごとの読み。</param>
public sealed record TenshouEntry(
    string Id,
    string Name,
    string Kikkyo,
    string HonI,
    string Gogyo,
    string Meaning,
    IReadOnlyList<string> Keywords,
    TenshouPoints Points);

/// <summary>十二天将の領域ごとの読み。</summary>
/// <param name="Work">仕事。</param>
/// <param name="Money">金運。</param>
/// <param name="Love">恋愛。</param>
/// <param name="Health">健康。</param>
/// <param name="Relationship">対人。</param>
/// <param name="Travel">移動。</param>
public sealed record TenshouPoints(
    string Work,
    string Money,
    string Love,
    string Health,
    string Relationship,
    string Travel);
