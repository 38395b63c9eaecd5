/*
 * Stand-in for the maker's kit (stubs/FortuneKit): picks the first screen at start from the
 * licence status — the dashboard when this PC is activated; otherwise the first-run screen when
 * the product allows trial use, and the activation screen when it does not.
 */
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

/// <summary>起動時に最初に出す画面。</summary>
public enum StartupRoute
{
    /// <summary>初回起動（環境診断）画面。</summary>
    FirstRun,

    /// <summary>ライセンス認証画面。</summary>
    Activation,

    /// <summary>ダッシュボード。</summary>
    Dashboard,
}

/// <summary>起動時の画面を決める。</summary>
public sealed class GetStartupRouteUseCase(ILicenseManager licenseManager)
{
    /// <summary>認証状態から最初の画面を決める。</summary>
    /// <param name="allowTrialUsage">未認証でも体験版として使えるか。</param>
    public StartupRoute Execute(bool allowTrialUsage) =>
        licenseManager.GetStatus().IsActivated
            ? StartupRoute.Dashboard
            : allowTrialUsage ? StartupRoute.FirstRun : StartupRoute.Activation;
}
