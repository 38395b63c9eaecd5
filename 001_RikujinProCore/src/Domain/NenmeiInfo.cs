namespace RikujinPro.Core.Domain;

/// <summary>
/// <para xml:lang="ja">当年の行年情報。</para>
/// <para xml:lang="en">Fortune coordinates for the current year.</para>
/// </summary>
/// <param name="NenmeiBranch">
/// <para xml:lang="ja">年命の地支。</para>
/// <para xml:lang="en">年命's earthly branch.</para>
/// </param>
/// <param name="KounenBranch">
/// <para xml:lang="ja">行年の地支。</para>
/// <para xml:lang="en">行年's earthly branch.</para>
/// </param>
/// <param name="Age">
/// <para xml:lang="ja">年齢。</para>
/// <para xml:lang="en">Age.</para>
/// </param>
public sealed record NenmeiInfo(
    Branch NenmeiBranch,
    Branch KounenBranch,
    int Age);
