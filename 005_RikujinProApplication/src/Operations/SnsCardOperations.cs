/*
 * Defines the records passed through an SNS card export: the content of the three card kinds, the
 * request choosing template, size, theme and output folder, and the result reporting dimensions
 * and file size. SnsCardFileNaming builds a file name from the same choices a request carries.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

public sealed record SnsKijinDay(DateOnly Date, string Weekday, string DayPillar, string GetsushoLine, string DayKijin, string NightKijin, string Note);
public sealed record SnsKijinCard(SnsKijinDay Today, IReadOnlyList<SnsKijinDay> Week, string RuleNote);
public sealed record SnsCardContent(SnsKataiCard? Katai, SnsSandenCard? Sanden, SnsKijinCard? Kijin);

public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    SnsCardContent Content,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Profile,
    string OutputDirectory,
    bool Week = false);

public sealed record SnsCardExportResult(string OutputPath, int Width, int Height, long FileSizeBytes, string Message);

public static class SnsCardFileNaming
{
    public static string BuildFileName(SnsCardTemplateKind template, DateOnly date, SnsCardSizeKind size, SnsCardColorThemeKind colorTheme, bool week = false)
    {
        // Week changes only the TodayKijin name; any other unlisted template falls back to
        // "today-katai".
        var templateText = template switch
        {
            SnsCardTemplateKind.TodaySanden => "today-sanden",
            SnsCardTemplateKind.TodayKijin => week ? "week-kijin" : "today-kijin",
            _ => "today-katai"
        };

        // Any size other than Portrait is named "square".
        var sizeText = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        var themeText = colorTheme switch
        {
            SnsCardColorThemeKind.Navy => "navy",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white"
        };

        // For example, TodayKijin with week true, Portrait and Navy gives
        // "sns_week-kijin_<yyyyMMdd>_portrait_navy.png", with the date written as eight digits and
        // no separators.
        return $"sns_{templateText}_{date:yyyyMMdd}_{sizeText}_{themeText}.png";
    }
}
