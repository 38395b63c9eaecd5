/*
 * One entry of the side menu: the screen it opens and the label it shows.
 */
namespace RikujinPro.Presentation.Navigation;

/// <summary>サイドメニューの1項目。</summary>
/// <param name="Screen">開く画面。</param>
/// <param name="Label">メニューに出す名称。</param>
public sealed record NavItem(AppScreen Screen, string Label);
