/*
 * Turns a finished chart into an indexed, read-only list of steps.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Core.Services;

/// <summary>盤から説明の手順を組み立てる。</summary>
public interface IRisshikiNarrator
{
    IReadOnlyList<RisshikiStep> Explain(RikujinChart chart);
}
