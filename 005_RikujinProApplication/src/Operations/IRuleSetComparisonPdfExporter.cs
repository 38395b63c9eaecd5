/*
 * Turns a rule set comparison request into a PDF export result.
 */
namespace RikujinPro.Application.Operations;

public interface IRuleSetComparisonPdfExporter
{
    RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request);
}
