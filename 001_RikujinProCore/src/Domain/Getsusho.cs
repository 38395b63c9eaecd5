/*
 * Names the twelve monthly generals; declaration order fixes their values from zero.
 */
namespace RikujinPro.Core.Domain;

/// <summary>十二月将。</summary>
public enum Getsusho
{
    Tomei, Kakai, Jukai, Denso, Shokichi, Shoko,
    Taiotsu, Tenko, Taisho, Koso, Daikichi, Jingo
}
