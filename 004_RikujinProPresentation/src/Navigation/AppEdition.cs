/*
 * The edition this build is, fixed at compile time by the RIKUJIN_PREMIUM constant
 * (Directory.Build.props defines it, so this build is Premium). App reads it before any service
 * exists, so it is static.
 */
namespace RikujinPro.Presentation.Navigation;

/// <summary>このビルドの版（Pro／Premium）。</summary>
public static class AppEdition
{
    /// <summary>ビルド定数 RIKUJIN_PREMIUM があれば Premium、なければ Pro。</summary>
    public static FortuneEditionKind Kind =>
#if RIKUJIN_PREMIUM
        FortuneEditionKind.Premium;
#else
        FortuneEditionKind.Pro;
#endif

    /// <summary>プロプレミアム版かどうか。</summary>
    public static bool IsPremium => Kind == FortuneEditionKind.Premium;
}
