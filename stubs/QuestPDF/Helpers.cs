/*
 * Stand-in for QuestPDF, which is not served here: the one QuestPDF.Helpers colour the Pdf part
 * uses.
 */
namespace QuestPDF.Helpers;

/// <summary>Named colours as hex strings.</summary>
public static class Colors
{
    /// <summary>#FFFFFF.</summary>
    public const string White = "#FFFFFF";
}
