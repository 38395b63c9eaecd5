/*
 * The traditional stem and branch tables the chart code works from: index arithmetic on the
 * twelve branches, 寄宮, 六合, 冲, 刑, the day-branch markers (駅馬・桃花・華蓋・劫殺), the five
 * elements of stems and branches with 生 and 剋, yin-yang parity and 干合.
 */
namespace RikujinPro.Core.Services;

using RikujinPro.Core.Domain;

/// <summary>
/// 地支・天干の伝統的な対応表。Branch and Stem values equal their index (子=0, 甲=0), so the
/// tables below are indexed by the enum value.
/// </summary>
internal static class BranchRelations
{
    // 寄宮 by stem: 甲寅 乙辰 丙巳 丁未 戊巳 己未 庚申 辛戌 壬亥 癸丑.
    private static readonly Branch[] KiguByStem =
    [
        Branch.Tora, Branch.Tatsu, Branch.Mi, Branch.Hitsuji, Branch.Mi,
        Branch.Hitsuji, Branch.Saru, Branch.Inu, Branch.I, Branch.Ushi,
    ];

    // 刑 by branch: 子卯 / 寅巳申 / 丑戌未 chains; 辰午酉亥 punish themselves (自刑).
    private static readonly Branch[] XingByBranch =
    [
        Branch.U, Branch.Inu, Branch.Mi, Branch.Ne, Branch.Tatsu, Branch.Saru,
        Branch.Uma, Branch.Ushi, Branch.Tora, Branch.Tori, Branch.Hitsuji, Branch.I,
    ];

    // Element by branch: 子水 丑土 寅木 卯木 辰土 巳火 午火 未土 申金 酉金 戌土 亥水.
    private static readonly WuXing[] WuXingByBranch =
    [
        WuXing.Water, WuXing.Earth, WuXing.Wood, WuXing.Wood, WuXing.Earth, WuXing.Fire,
        WuXing.Fire, WuXing.Earth, WuXing.Metal, WuXing.Metal, WuXing.Earth, WuXing.Water,
    ];

    // Day-branch markers by 三合 group, indexed by branch index mod 4:
    // 0 = 申子辰, 1 = 巳酉丑, 2 = 寅午戌, 3 = 亥卯未.
    private static readonly Branch[] EkibaByGroup = [Branch.Tora, Branch.I, Branch.Saru, Branch.Mi];
    private static readonly Branch[] ToukaByGroup = [Branch.Tori, Branch.Uma, Branch.U, Branch.Ne];
    private static readonly Branch[] KagaiByGroup = [Branch.Tatsu, Branch.Ushi, Branch.Inu, Branch.Hitsuji];
    private static readonly Branch[] GousatsuByGroup = [Branch.Mi, Branch.Tora, Branch.I, Branch.Saru];

    /// <summary>支の索引（子=0 … 亥=11）。</summary>
    public static int Idx(Branch branch) => (int)branch;

    /// <summary>索引から支を返す。Any int wraps mod 12, negatives included (-1 gives 亥).</summary>
    public static Branch BranchAt(int index) => (Branch)(((index % 12) + 12) % 12);

    /// <summary>日干の寄宮支。</summary>
    public static Branch Kigu(Stem stem) => KiguByStem[(int)stem];

    /// <summary>六合（子丑・寅亥・卯戌・辰酉・巳申・午未）の相手。</summary>
    public static Branch LiuHe(Branch branch) => BranchAt(1 - Idx(branch));

    /// <summary>対冲（6つ先の支）。</summary>
    public static Branch Chong(Branch branch) => BranchAt(Idx(branch) + 6);

    /// <summary>刑の相手。自刑の支（辰午酉亥）は自身を返す。</summary>
    public static Branch Xing(Branch branch) => XingByBranch[(int)branch];

    /// <summary>自刑（辰・午・酉・亥）か。</summary>
    public static bool IsJikei(Branch branch) =>
        branch is Branch.Tatsu or Branch.Uma or Branch.Tori or Branch.I;

    /// <summary>日支の三合から見た駅馬。</summary>
    public static Branch Ekiba(Branch dayBranch) => EkibaByGroup[Idx(dayBranch) % 4];

    /// <summary>日支の三合から見た桃花（咸池）。</summary>
    public static Branch Touka(Branch dayBranch) => ToukaByGroup[Idx(dayBranch) % 4];

    /// <summary>日支の三合から見た華蓋。</summary>
    public static Branch Kagai(Branch dayBranch) => KagaiByGroup[Idx(dayBranch) % 4];

    /// <summary>日支の三合から見た劫殺。</summary>
    public static Branch Gousatsu(Branch dayBranch) => GousatsuByGroup[Idx(dayBranch) % 4];

    /// <summary>天干の五行（甲乙木・丙丁火・戊己土・庚辛金・壬癸水）。</summary>
    public static WuXing Of(Stem stem) => (WuXing)((int)stem / 2);

    /// <summary>地支の五行。</summary>
    public static WuXing Of(Branch branch) => WuXingByBranch[(int)branch];

    /// <summary><paramref name="a"/> が <paramref name="b"/> を生ずるか（木→火→土→金→水→木）。</summary>
    public static bool Sho(WuXing a, WuXing b) => ((int)a + 1) % 5 == (int)b;

    /// <summary><paramref name="a"/> が <paramref name="b"/> を剋するか（木→土→水→火→金→木）。</summary>
    public static bool Kokusuru(WuXing a, WuXing b) => ((int)a + 2) % 5 == (int)b;

    /// <summary>支 <paramref name="a"/> の五行が支 <paramref name="b"/> の五行を剋するか。</summary>
    public static bool BranchKokusuruBranch(Branch a, Branch b) => Kokusuru(Of(a), Of(b));

    /// <summary>干と支のどちらかが他方を剋するか。</summary>
    public static bool HasKokuEitherWay(Stem stem, Branch branch) =>
        Kokusuru(Of(stem), Of(branch)) || Kokusuru(Of(branch), Of(stem));

    /// <summary>二つの支のどちらかが他方を剋するか。</summary>
    public static bool HasKokuEitherWay(Branch a, Branch b) =>
        BranchKokusuruBranch(a, b) || BranchKokusuruBranch(b, a);

    /// <summary>陽支（子寅辰午申戌）か。</summary>
    public static bool IsYangBranch(Branch branch) => Idx(branch) % 2 == 0;

    /// <summary>陽干（甲丙戊庚壬）か。</summary>
    public static bool IsYangStem(Stem stem) => (int)stem % 2 == 0;

    /// <summary>干合の相手（甲己・乙庚・丙辛・丁壬・戊癸）。</summary>
    public static Stem GouStem(Stem stem) => (Stem)(((int)stem + 5) % 10);
}
