/*
 * Lists the text report output formats, plain text or RTF.
 */
namespace RikujinPro.Application.Operations;

public enum TextReportFormat
{
    Txt,
    Rtf,
}
