/*
 * Turns a follow-up centre request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IFollowUpCenterPdfExporter
{
    FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request);
}
