/*
 * Turns a family matrix request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IFamilyMatrixPdfExporter
{
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}
