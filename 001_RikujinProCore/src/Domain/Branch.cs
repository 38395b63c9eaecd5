/*
 * Defines the branch, stem, day-night and heavenly-general enums; each member's integer equals its
 * index, so code can do modular arithmetic on cast values.
 */
namespace RikujinPro.Core.Domain;

/// <summary>12地支（索引順：子=0 … 亥=11）。</summary>
public enum Branch { Ne, Ushi, Tora, U, Tatsu, Mi, Uma, Hitsuji, Saru, Tori, Inu, I }

/// <summary>10天干。</summary>
public enum Stem { Kinoe, Kinoto, Hinoe, Hinoto, Tsuchinoe, Tsuchinoto, Kanoe, Kanoto, Mizunoe, Mizunoto }

/// <summary>昼夜区分。</summary>
public enum DayNight { Day, Night }

/// <summary>十二天将。</summary>
public enum Tenshou
{
    Kijin, Tenja, Sujaku, Rikugo, Kochin, Seiryu,
    Tenku, Byakko, Taijo, Genbu, Taion, Tengo
}
