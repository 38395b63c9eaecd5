/*
 * Turns a diff report request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IRikujinDiffReportPdfExporter
{
    RikujinDiffReportPdfResult Export(RikujinDiffReportPdfRequest request);
}
