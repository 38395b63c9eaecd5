/*
 * Turns a monthly deep report request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IMonthlyDeepReportPdfExporter
{
    MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request);
}
