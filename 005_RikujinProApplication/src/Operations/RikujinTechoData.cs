
namespace RikujinPro.Application.Operations;

/// <summary>手帳の年データ。</summary>
public sealed record RikujinTechoData(
    int Year,
    string ProfileName,
    string BoundaryLabel,
    IReadOnlyList<RikujinGetsushoSwitchRow> ActiveSwitches,
    IReadOnlyList<RikujinGetsushoCompareRow> Compare,
    IReadOnlyList<RikujinKijinRef> KijinTable,
    IReadOnlyList<RikujinTechoMonth> Months);

/// <summary>中気基準と節入り基準の月将切替の比較行。</summary>
public sealed record RikujinGetsushoCompareRow(
    string GetsushoName,
    string GetsushoBranch,
    DateTime? ChukiMoment,
    string ChukiTerm,
    DateTime? SetsuMoment,
    string SetsuTerm);

/// <summary>手帳の1か月分。</summary>
public sealed record RikujinTechoMonth(
    int Month,
    string FirstGetsusho,
    IReadOnlyList<RikujinGetsushoSwitchRow> Switches,
    IReadOnlyList<RikujinXunSegment> Xun);

/// <summary>旬と空亡の1期間。</summary>
public sealed record RikujinXunSegment(
    DateOnly Start,
    DateOnly End,
    string XunName,
    string KuBo);
