/*
 * Contract for calendar lookups that all take a Tokyo-time moment; only the pillars and the
 * monthly general also take a boundary choice, which callers pass in.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Core.Services;

/// <summary>暦学基盤（四柱・節気・月将・年境界）。</summary>
public interface IRikujinCalendar
{
    FourPillars GetFourPillars(DateTime momentJst, DayBoundaryMode dayBoundary);

    SolarTermInfo GetSolarTerm(DateTime momentJst);

    /// <summary>月将とその地支。</summary>
    (Getsusho Getsusho, Branch Branch) GetGetsusho(DateTime momentJst, YuejiangBoundary boundary);

    /// <summary>年境界を考慮した実効年。</summary>
    int GetEffectiveYear(DateTime momentJst);
}
