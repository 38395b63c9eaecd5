namespace RikujinPro.Application.Operations;

/// <summary>月命（月盤）の専門家向けディープ解説（課題1042）。
/// 生年月から月建を導出し「この月に必要な作用の線」を分析する。</summary>
public sealed record MonthlyDeepDen(
    string Position, string Branch, string Tenshou, string Rokushin, bool IsKuBo,
    string BranchReading, string RokushinReading);

/// <summary>月盤と原命盤の関係（開運/停止/試練/調整。三位一体 Rule 9）。</summary>
public sealed record MonthlyDeepSenteki(string Label, string Level);
