/*
 * Immutable transmission text for one relation at one position.
 */
namespace RikujinPro.Text.Models;

/// <summary>六親三伝エントリ。</summary>
public sealed record RokushinSandenEntry(string Rokushin, string Position, string Text)
{
    /// <summary>
    /// Rokushin "A" with Position "B" gives key "A_B".
    /// </summary>
    public string Key => Rokushin + "_" + Position;
}
