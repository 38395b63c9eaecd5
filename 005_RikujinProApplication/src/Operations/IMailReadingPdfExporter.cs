/*
 * Turns a mail reading request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}
