/*
 * Writes the appointments of a date range to an iCalendar (.ics) file: IcsCalendarBuilder builds the
 * text, and this class saves it as UTF-8 in the requested folder and reports the event count.
 */
using System.Text;

namespace RikujinPro.Application.Operations;

/// <summary>予約を iCalendar（.ics）ファイルへ書き出す。</summary>
public sealed class IcsExporter : IIcsExporter
{
    public IcsExportResult Export(IcsExportRequest request)
    {
        var built = IcsCalendarBuilder.Build(request.Appointments, request.FromDate, request.Days);

        Directory.CreateDirectory(request.OutputDirectory);
        var fileName = $"予約カレンダー_{request.FromDate:yyyyMMdd}_{request.Days}日_{DateTime.Now:yyyyMMdd_HHmmss}.ics";
        var path = Path.Combine(request.OutputDirectory, fileName);
        // iCalendar is UTF-8 without a byte order mark.
        File.WriteAllText(path, built.Content, new UTF8Encoding(false));

        return new IcsExportResult(
            path,
            new FileInfo(path).Length,
            built.EventCount,
            DateTimeOffset.Now,
            $"予約 {built.EventCount} 件をカレンダーファイルに書き出しました。");
    }
}
