namespace RikujinPro.Application.Operations;

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
