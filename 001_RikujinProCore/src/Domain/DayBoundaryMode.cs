namespace RikujinPro.Core.Domain;

/// <summary>日境界の3択。</summary>
public enum DayBoundaryMode { Midnight, LateZiNextDay, ZiSplit }
