/*
 * Immutable transmission text for one earthly branch at one position.
 */
namespace RikujinPro.Text.Models;

/// <summary>三伝・十二支エントリ。</summary>
public sealed record SandenJunishiEntry(string Branch, string Position, string Text)
{
    /// <summary>
    /// Branch "A" with Position "B" gives key "A_B".
    /// </summary>
    public string Key => Branch + "_" + Position;
}
