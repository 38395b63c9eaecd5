/*
 * Holds one computed chart as an immutable record: every property is required and init-only, so
 * whoever builds it must set all of them in one object initializer, and nothing changes
 * afterwards. Collection properties are exposed as read-only interfaces, and record equality
 * compares them by reference, so two charts holding equal contents in separate dictionaries or
 * lists are not equal.
 */
namespace RikujinPro.Core.Domain;

/// <summary>一盤の計算済み結果オブジェクト。</summary>
public sealed record RikujinChart
{
    /// <summary>入力日時（Asia/Tokyo）。</summary>
    public required DateTime Moment { get; init; }

    /// <summary>四柱。</summary>
    public required FourPillars Pillars { get; init; }

    /// <summary>現在の二十四節気。</summary>
    public required SolarTermInfo SolarTerm { get; init; }

    /// <summary>月将。</summary>
    public required Getsusho Getsusho { get; init; }

    /// <summary>月将の具体的地支。</summary>
    public required Branch GetsushoBranch { get; init; }

    /// <summary>占的地支。</summary>
    public required Branch SenJi { get; init; }

    /// <summary>
    /// Stored as a plain int with no range check here.
    /// </summary>
    public required int Offset { get; init; }

    /// <summary>天盤。</summary>
    public required IReadOnlyDictionary<Branch, Branch> TenPan { get; init; }

    /// <summary>地盤ごとの天将の割付。</summary>
    public required IReadOnlyDictionary<Branch, Tenshou> TenshouByEarth { get; init; }

    /// <summary>貴神位置。</summary>
    public required Branch KijinBranch { get; init; }

    /// <summary>昼夜（占時）。</summary>
    public required DayNight DayNight { get; init; }

    /// <summary>貴神順逆。</summary>
    public required bool IsKijinJunpu { get; init; }

    /// <summary>日干の寄宮支。</summary>
    public required Branch KiguBranch { get; init; }

    /// <summary>四課。</summary>
    public required IReadOnlyList<KaRow> ShiKa { get; init; }

    /// <summary>不備。</summary>
    public required bool IsFubi { get; init; }

    /// <summary>三伝（初伝・中伝・末伝）。</summary>
    public required IReadOnlyList<DenRow> SanDen { get; init; }

    /// <summary>宗門。</summary>
    public required Somon Somon { get; init; }

    /// <summary>判定の根拠となったルール名。</summary>
    public required string SomonReason { get; init; }

    /// <summary>課式。</summary>
    public required KataiId Katai { get; init; }

    /// <summary>空亡。</summary>
    public required IReadOnlyList<Branch> KuBo { get; init; }

    /// <summary>実装済み神殺ヒット一覧。</summary>
    public required IReadOnlyList<ShinsatsuHit> Shinsatsu { get; init; }
}
