/*
 * Builds a full chart from a Tokyo moment and profile; senJiOverride defaults to null.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Core.Services;

/// <summary>盤の計算。</summary>
public interface IRikujinChartCalculator
{
    RikujinChart Calculate(DateTime momentJst, RikujinProfile profile, Branch? senJiOverride = null);
}
