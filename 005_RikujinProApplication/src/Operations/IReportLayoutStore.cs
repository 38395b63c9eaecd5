/*
 * Loads and saves report layout settings as one whole object.
 */
namespace RikujinPro.Application.Operations;

public interface IReportLayoutStore
{
    ReportLayoutSettings? Load();
    void Save(ReportLayoutSettings settings);
}
