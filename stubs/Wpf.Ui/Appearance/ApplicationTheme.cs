/*
 * Stand-in for WPF-UI's Wpf.Ui.Appearance.ApplicationTheme (WPF-UI is not served): the theme App
 * passes to ApplicationAccentColorManager.Apply. Only the value App uses is here.
 */
namespace Wpf.Ui.Appearance;

/// <summary>アプリケーションの配色テーマ。</summary>
public enum ApplicationTheme
{
    /// <summary>明るい配色。</summary>
    Light,
}
