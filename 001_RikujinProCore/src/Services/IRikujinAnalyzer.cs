/*
 * Analyzes a computed chart; the birth date is optional and sex defaults to male.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Core.Services;

/// <summary>盤の分析。</summary>
public interface IRikujinAnalyzer
{
    RikujinAnalysis Analyze(RikujinChart chart, RikujinProfile profile, DateOnly? birthDate = null, bool isMale = true);
}
