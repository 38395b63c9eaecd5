/*
 * Lists the colour themes, sizes and templates for social media cards.
 */
namespace RikujinPro.Application.Operations;

public enum SnsCardColorThemeKind
{
    White,
    Navy,
    Kinari,
}

public enum SnsCardSizeKind
{
    Square,
    Portrait,
}

public enum SnsCardTemplateKind
{
    /// <summary>
    /// Numbering starts at 1, so a default zero value matches no template.
    /// </summary>
    TodayKatai = 1,
    TodaySanden = 2,
    TodayKijin = 3,
}
