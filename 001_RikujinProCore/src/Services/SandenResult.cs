using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Core.Services;

/// <summary>三伝の導出結果(初伝・中伝・末伝と宗門・課体)。</summary>
internal sealed record SandenResult(
    Branch Sho,
    Branch Chu,
    Branch Matsu,
    Somon Somon,
    string KataiId,
    string Reason);
