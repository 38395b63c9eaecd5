/*
 * Turns a calendar request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IRikujinCalendarPdfExporter
{
    RikujinCalendarPdfResult Export(RikujinCalendarPdfRequest request);
}
