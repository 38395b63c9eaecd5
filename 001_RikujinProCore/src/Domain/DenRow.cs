using System.Linq;

namespace RikujinPro.Core.Domain;

/// <summary>
/// <para xml:lang="ja">伝の表の1行。</para>
/// <para xml:lang="en">Row in the table of 伝.</para>
/// </summary>
public sealed record DenRow
{
    /// <summary>
    /// <para xml:lang="ja">表の上からの順。</para>
    /// <para xml:lang="en">Position from the top of the table.</para>
    /// </summary>
    public required int Order { get; init; }

    /// <summary>
    /// <para xml:lang="ja">地支。</para>
    /// <para xml:lang="en">Earthly branch.</para>
    /// </summary>
    public required Branch Branch { get; init; }

    /// <summary>
    /// <para xml:lang="ja">天将。</para>
    /// <para xml:lang="en">Tenshou.</para>
    /// </summary>
    public required Tenshou Tenshou { get; init; }

    /// <summary>
    /// <para xml:lang="ja">六親。</para>
    /// <para xml:lang="en">Six relatives.</para>
    /// </summary>
    public required Rokushin Rokushin { get; init; }

    /// <summary>
    /// <para xml:lang="ja">遁干。無い場合は null。</para>
    /// <para xml:lang="en">Tonkan. Null when absent.</para>
    /// </summary>
    public required Stem? Tonkan { get; init; }

    /// <summary>
    /// <para xml:lang="ja">空亡である。</para>
    /// <para xml:lang="en">Whether this is 空亡.</para>
    /// </summary>
    public required bool IsKuBo { get; init; }
}
