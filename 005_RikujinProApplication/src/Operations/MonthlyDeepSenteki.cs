namespace RikujinPro.Application.Operations;

/// <summary>月ごとの三伝の1行（位置・支・天将・六親・旬空と読み）。</summary>
public sealed record MonthlyDeepDen(
    string Position, string Branch, string Tenshou, string Rokushin, bool IsKuBo,
    string BranchReading, string RokushinReading);

/// <summary>月ごとの占的別の吉凶（占的名と段階）。</summary>
public sealed record MonthlyDeepSenteki(string Label, string Level);
