/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the first-run check of this PC, giving the
 * diagnostic lines and the recommended local-AI mode the first-run screen shows.
 */
using FortuneKit.Diagnostics;

namespace FortuneKit.Application.Startup;

/// <summary>初回起動時の環境診断。</summary>
public sealed class RunFirstDiagnosticsUseCase(IDiagnosticsService diagnostics)
{
    /// <summary>環境を診断し、診断行と推奨 AI モードを返す。</summary>
    public DiagnosticsReport Execute() => diagnostics.Run();
}
