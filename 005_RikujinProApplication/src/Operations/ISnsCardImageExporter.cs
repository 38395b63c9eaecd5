/*
 * Exports social media card images, either one card per request or a week's worth returned as a
 * list.
 */
using System.Collections.Generic;

namespace RikujinPro.Application.Operations;

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
