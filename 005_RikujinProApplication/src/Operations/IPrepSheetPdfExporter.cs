/*
 * Turns a prep sheet request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
