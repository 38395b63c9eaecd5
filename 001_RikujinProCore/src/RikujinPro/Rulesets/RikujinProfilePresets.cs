/*
 * The preset rule sets: the standard school (中気・旧法・深浅法), the 節-based variant, and the
 * user-defined profile built from the three axes the rule-set screen edits.
 */
namespace RikujinPro.Rulesets;

using RikujinPro.Core.Domain;

/// <summary>流派プリセット。</summary>
public static class RikujinProfilePresets
{
    /// <summary>標準方式（JP_STANDARD_CHUKI）：中気基準・旧法貴人・深浅法渉害。</summary>
    public static RikujinProfile Standard { get; } = new(
        "JP_STANDARD_CHUKI",
        "標準（中気基準）",
        DayBoundaryMode.Midnight,
        YuejiangBoundary.Chuki,
        KijinMethod.Kyuho,
        ShogaiMethod.Shinsen);

    /// <summary>節基準（JP_SETSU）：月将を月建の六合で取る。他の軸は標準と同じ。</summary>
    public static RikujinProfile Setsu { get; } = Standard with
    {
        Id = "JP_SETSU",
        DisplayName = "節基準（月建の六合）",
        Yuejiang = YuejiangBoundary.Setsu,
    };

    /// <summary>月将基準・貴人法・渉害法の3軸で作るユーザー定義プロファイル（USER_DEFINED）。</summary>
    public static RikujinProfile UserDefined(YuejiangBoundary yuejiang, KijinMethod kijin, ShogaiMethod shogai)
        => Standard with
        {
            Id = "USER_DEFINED",
            DisplayName = "ユーザー定義",
            Yuejiang = yuejiang,
            Kijin = kijin,
            Shogai = shogai,
        };

    /// <summary>選べる流派の一覧：標準、節基準、ユーザー定義（初期値は標準と同じ3軸）。</summary>
    public static IEnumerable<RikujinProfile> GetAll()
    {
        yield return Standard;
        yield return Setsu;
        yield return UserDefined(Standard.Yuejiang, Standard.Kijin, Standard.Shogai);
    }
}
