namespace RikujinPro.Presentation.Models;

/// <summary>
/// 用語辞書の 1 行。専門用語（十二天将・干支・方位・五行・四課三伝・神殺など）の解説データ。
/// </summary>
/// <param name="Term">用語（例: 勝光 / 戌 / 旺）。</param>
/// <param name="Meaning">読み方・意味。</param>
public sealed record GlossaryEntry(
    string Term,
    string Meaning);

/// <summary>
/// 用語・配置の辞書の 1 行。干支配当・地支の方位・十二天将・神殺などの表に使う 4 列データ。
/// </summary>
/// <param name="Group">分類（「干支」「地支」「十二天将」「神殺」… の語）。
///   表示では先頭列に出す。</param>
/// <param name="Label">値（「甲」「寅」「青竜」… の語）。</param>
/// <param name="Value">配当先・方位・属性。</param>
/// <param name="Note">意味。</param>
public sealed record MasterRow(
    string Group,
    string Label,
    string Value,
    string Note);

/// <summary>
/// <see cref="RikujinPro.Presentation.ViewModels.ShellViewModel.SexagenaryTable"/> の 1 行
/// （旬＝甲から始まる 10 日間の表の 1 行）。
/// </summary>
/// <param name="XunLabel">旬の名称（「甲子旬」…）。</param>
/// <param name="GanZhiKanjiList">その旬の十日の干支（10 個、甲から順）。</param>
/// <param name="VoidBranchesKanji">その旬の空亡の支（その旬に入らない 2 支）。</param>
public sealed record SexagenaryXunRow(
    string XunLabel,
    IReadOnlyList<string> GanZhiKanjiList,
    string VoidBranchesKanji);
