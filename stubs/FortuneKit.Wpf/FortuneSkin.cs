/*
 * Stand-in for the maker's WPF kit (stubs/FortuneKit.Wpf): FortuneSkin merges the kit's shared
 * look (resource dictionaries) into the application. The kit's dictionaries cannot be had, so
 * there is nothing to merge: Apply leaves the application as it is and IsActive stays false, and
 * the program keeps WPF's own look.
 */
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>FortuneKit 共通の外観（スキン）。</summary>
public static class FortuneSkin
{
    /// <summary>スキンが適用されているか。</summary>
    public static bool IsActive { get; private set; }

    /// <summary>
    /// Merges the kit's skin into <paramref name="application"/>. The stand-in has no skin to
    /// merge, so nothing changes and <see cref="IsActive"/> stays false.
    /// </summary>
    /// <param name="application">適用先のアプリケーション。</param>
    public static void Apply(System.Windows.Application application)
    {
        IsActive = false;
    }
}
