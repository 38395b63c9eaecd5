/*
 * Stand-in for the maker's kit (stubs/FortuneKit): makes the process use the Gregorian calendar.
 * A culture whose calendar is another one (ja-JP set to the Japanese era calendar) is cloned with
 * a Gregorian calendar and set as the current, UI and default thread culture, so every date the
 * program formats or parses is Gregorian.
 */
using System.Globalization;

namespace FortuneKit.Application.Startup;

/// <summary>プロセスのカルチャ設定。</summary>
public static class AppCulture
{
    /// <summary>現在のカルチャが西暦以外の暦なら、西暦の暦に差し替える。</summary>
    public static void EnsureGregorianCalendar()
    {
        var culture = WithGregorian(CultureInfo.CurrentCulture);
        var uiCulture = WithGregorian(CultureInfo.CurrentUICulture);
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = uiCulture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
    }

    private static CultureInfo WithGregorian(CultureInfo culture)
    {
        if (culture.DateTimeFormat.Calendar is GregorianCalendar)
        {
            return culture;
        }

        var clone = (CultureInfo)culture.Clone();
        // Neutral and invariant cultures have only the Gregorian calendar, so it is always
        // available; OptionalCalendars lists the localized Gregorian variant where there is one.
        clone.DateTimeFormat.Calendar =
            clone.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault() ?? new GregorianCalendar();
        return clone;
    }
}
