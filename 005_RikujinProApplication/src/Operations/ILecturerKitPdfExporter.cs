/*
 * Turns a lecturer kit request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}
