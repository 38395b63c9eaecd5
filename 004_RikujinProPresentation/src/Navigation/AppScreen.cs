/*
 * Enumerates the screens the navigation service can open, from first-run setup and activation
 * through charts, reports, practice and settings.
 */
namespace RikujinPro.Presentation.Navigation;

/// <summary>画面遷移（<see cref="INavigationService"/>）で開く単位。</summary>
public enum AppScreen
{
    FirstRun, Activation, Dashboard, Customers, Intake,
    Chart, Details, Fortune, Comparison, Compatibility, Group,
    Editor,
    Pdf, ReportStudio, LibraryViewer, LiveCockpit, MailReadingPack, PresentationMode,
    Practice, Takujitsu, Tools, RuleSetSettings, Master, Settings,
    Ai,
}
