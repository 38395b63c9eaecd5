/*
 * Stand-in for WPF-UI's Wpf.Ui.Appearance.ApplicationAccentColorManager (WPF-UI is not served):
 * App calls Apply once at start-up to set the accent colour. The stand-in puts the colour and a
 * brush of it into the application's resources under the keys WPF-UI uses for them.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

/// <summary>アクセントカラーをアプリケーションのリソースへ設定する。</summary>
public static class ApplicationAccentColorManager
{
    /// <summary>
    /// Sets the accent colour resources of the running application; without one (no
    /// Application.Current) there is nothing to set.
    /// </summary>
    /// <param name="systemAccent">アクセントカラー。</param>
    /// <param name="applicationTheme">配色テーマ。</param>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light)
    {
        var resources = System.Windows.Application.Current?.Resources;
        if (resources is null) return;
        resources["SystemAccentColor"] = systemAccent;
        resources["SystemAccentColorPrimary"] = systemAccent;
        resources["AccentFillColorDefaultBrush"] = new SolidColorBrush(systemAccent);
    }
}
