/*
 * Turns a techo request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IRikujinTechoPdfExporter
{
    RikujinTechoPdfResult Export(RikujinTechoPdfRequest request);
}
