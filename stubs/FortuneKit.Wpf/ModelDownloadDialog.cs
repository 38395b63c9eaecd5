/*
 * Stand-in for the maker's WPF kit (stubs/FortuneKit.Wpf): ModelDownloadDialog offers, at start-up
 * of the window, to download the local AI model from the maker's servers when the model file is
 * missing. Those servers cannot be reached, so the stand-in offers nothing: with the model present
 * there is nothing to do, and without it the program runs without AI (the chat gives its fixed
 * reply and polishing runs offline).
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

/// <summary>ローカルAIモデルのダウンロード案内。</summary>
public static class ModelDownloadDialog
{
    /// <summary>
    /// Makes sure the model named by <paramref name="options"/> is there. The stand-in has no
    /// download source, so it returns without showing anything.
    /// </summary>
    /// <param name="options">ローカルAIの設定（モデルのパス）。</param>
    public static void EnsureModel(LocalAiOptions options)
    {
    }
}
