/*
 * Stand-in for the maker's kit (stubs/FortuneKit): turns the environment probe's findings into the
 * lines the first-run screen shows and the local-AI mode recommended for this PC. The thresholds
 * (memory and processors) are this stand-in's own.
 */
using System.Globalization;

namespace FortuneKit.Diagnostics;

/// <summary>環境診断の結果。</summary>
/// <param name="Lines">画面に出す診断行。</param>
/// <param name="RecommendedAiMode">この PC に勧める AI の使い方。</param>
public sealed record DiagnosticsReport(IReadOnlyList<string> Lines, string RecommendedAiMode);

/// <summary>環境診断を行う。</summary>
public interface IDiagnosticsService
{
    /// <summary>動作環境を調べて診断行と推奨 AI モードを返す。</summary>
    DiagnosticsReport Run();
}

/// <summary>動作環境の測定結果から診断を作る。</summary>
public sealed class DiagnosticsService : IDiagnosticsService
{
    private const long GiB = 1024L * 1024 * 1024;

    private readonly IEnvironmentProbe _probe;

    /// <summary>動作環境の調べ手を受け取る。</summary>
    public DiagnosticsService(IEnvironmentProbe probe) => _probe = probe;

    /// <inheritdoc />
    public DiagnosticsReport Run()
    {
        var env = _probe.Probe();
        var mode = RecommendAiMode(env);
        var lines = new List<string>
        {
            "OS: " + env.OperatingSystem,
            "CPU: 論理プロセッサ " + env.ProcessorCount.ToString(CultureInfo.InvariantCulture) + " 個",
            "メモリ: " + FormatBytes(env.TotalMemoryBytes, unknownBelow: 1),
            "空きディスク: " + FormatBytes(env.FreeDiskBytes, unknownBelow: 0),
            "データフォルダ: " + env.DataFolder + (env.DataFolderWritable ? "（書き込み可）" : "（書き込みできません）"),
            "推奨AIモード: " + mode,
        };
        return new DiagnosticsReport(lines, mode);
    }

    /// <summary>Local AI wants at least 8 GiB and 4 processors; 16 GiB and 8 for the standard model.</summary>
    private static string RecommendAiMode(EnvironmentSnapshot env)
    {
        if (!env.DataFolderWritable)
        {
            return "AIなし（データフォルダに書き込めません）";
        }
        if (env.TotalMemoryBytes >= 16 * GiB && env.ProcessorCount >= 8)
        {
            return "ローカルAI（標準）";
        }
        if (env.TotalMemoryBytes >= 8 * GiB && env.ProcessorCount >= 4)
        {
            return "ローカルAI（軽量）";
        }
        return "AIなし（オフライン整文のみ）";
    }

    private static string FormatBytes(long bytes, long unknownBelow) =>
        bytes < unknownBelow
            ? "不明"
            : (bytes / (double)GiB).ToString("0.0", CultureInfo.InvariantCulture) + " GB";
}
