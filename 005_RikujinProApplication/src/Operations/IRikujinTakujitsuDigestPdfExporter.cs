/*
 * Turns a takujitsu digest request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IRikujinTakujitsuDigestPdfExporter
{
    RikujinTakujitsuDigestPdfResult Export(RikujinTakujitsuDigestPdfRequest request);
}
