namespace RikujinPro.Rulesets;

/// <summary>月将の境界。</summary>
public enum YuejiangBoundary { Chuki, Setsu }
