/*
 * Stand-in for the maker's WPF kit (stubs/FortuneKit.Wpf): UpdatePrompt checks the maker's
 * servers for a newer version in the background and offers it over the owner window. Those
 * servers cannot be reached, so the stand-in starts no check and shows nothing.
 */
using System.Windows;

namespace FortuneKit.Wpf;

/// <summary>更新確認（バックグラウンド）。</summary>
public static class UpdatePrompt
{
    /// <summary>
    /// Starts the background update check for <paramref name="productId"/>. The stand-in has no
    /// update server, so there is nothing to check and it returns at once.
    /// </summary>
    /// <param name="owner">案内ダイアログの親ウィンドウ。</param>
    /// <param name="productId">製品ID。</param>
    /// <param name="silentWhenLatest">最新版のとき何も表示しないか。</param>
    public static void StartBackgroundCheck(Window owner, string productId, bool silentWhenLatest)
    {
    }
}
