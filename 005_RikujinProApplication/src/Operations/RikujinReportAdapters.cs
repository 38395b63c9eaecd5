
namespace RikujinPro.Application.Operations;

/// <summary>
/// 卓日表の日ごとの行。
/// </summary>
public sealed record RikujinDigestRow(
    DateOnly Date,
    string Weekday,
    string DayPillar,
    string GetsushoName,
    string Katai,
    string Somon,
    string Shoden,
    string Chuden,
    string Matsuden,
    string Level,
    bool IsFubi);

/// <summary>
/// 貴人の参照（天干と昼・夜の地支）。
/// </summary>
public sealed record RikujinKijinRef(
    string Stem,
    string DayBranch,
    string NightBranch);
