/*
 * Exports a request as an iCalendar (ICS) calendar file result.
 */
namespace RikujinPro.Application.Operations;

public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}
