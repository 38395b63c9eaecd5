/*
 * Distinguishes the two one-time-purchase editions, Pro and Premium.
 */
namespace RikujinPro.Presentation.Navigation;

/// <summary>売り切りの版（Pro／Premium）。</summary>
public enum FortuneEditionKind
{
    Pro,

    Premium,
}
