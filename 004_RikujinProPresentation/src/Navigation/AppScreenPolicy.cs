/*
 * Which screens this edition may open. The premium-only screens are closed in the Pro edition;
 * every other screen, the start screens included, is always open (the shell's screen guard falls
 * back to Intake or Dashboard, so those must stay allowed). Trial limits are applied through the
 * menu, not here.
 */
namespace RikujinPro.Presentation.Navigation;

/// <summary>版ごとの画面の利用可否。</summary>
public static class AppScreenPolicy
{
    /// <summary>この版で開ける画面なら true（プレミアム専用画面は Premium のみ）。</summary>
    public static bool IsAllowed(AppScreen screen)
        => AppEdition.IsPremium || screen is not (AppScreen.ReportStudio or AppScreen.LibraryViewer
            or AppScreen.LiveCockpit or AppScreen.MailReadingPack or AppScreen.PresentationMode);
}
