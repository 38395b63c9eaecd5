/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the finishing that needs no AI. It tidies
 * whitespace deterministically (trailing spaces on each line dropped, runs of blank lines reduced
 * to one, blank lines at both ends removed, the text's own line-break style kept) and appends the
 * disclaimer as a last paragraph when the text does not already contain it.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>AIを使わない鑑定文の仕上げ（空白の整理と注意書きの追記）。</summary>
public sealed class OfflineTextPolisher : ILocalTextPolisher
{
    /// <summary>オフライン仕上げの状態表示。</summary>
    private const string ModeLine = "オフライン仕上げ：空白と改行を整え、注意書きを確認しました（AI未使用）。";

    private readonly string _disclaimer;

    /// <summary>末尾に添える注意書きを受け取る。</summary>
    public OfflineTextPolisher(string disclaimer) => _disclaimer = disclaimer;

    /// <inheritdoc />
    public Task<PolishReadingTextResult> PolishAsync(string text)
        => Task.FromResult(new PolishReadingTextResult(Polish(text), ModeLine));

    private string Polish(string text)
    {
        var newline = text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

        var kept = new List<string>();
        foreach (var raw in lines)
        {
            // TrimEnd() also drops the ideographic space (U+3000); a leading one is a paragraph
            // indent and stays.
            var line = raw.TrimEnd();
            if (line.Length == 0 && (kept.Count == 0 || kept[^1].Length == 0))
            {
                continue;
            }
            kept.Add(line);
        }
        while (kept.Count > 0 && kept[^1].Length == 0)
        {
            kept.RemoveAt(kept.Count - 1);
        }

        if (!string.IsNullOrWhiteSpace(_disclaimer) && !string.Join("\n", kept).Contains(_disclaimer.Trim(), StringComparison.Ordinal))
        {
            if (kept.Count > 0)
            {
                kept.Add("");
            }
            kept.Add(_disclaimer.Trim());
        }
        return string.Join(newline, kept);
    }
}
