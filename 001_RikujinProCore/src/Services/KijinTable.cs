/*
 * Reads the kijin CSV once into a dictionary keyed by method and stem, then answers lookups from
 * it. Construction fails unless the file exists, every row parses, and exactly 20 distinct keys
 * result.
 */
namespace RikujinPro.Core.Services;

using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

/// <summary>One row of the kijin (貴人) table for a method and a day stem.</summary>
internal sealed record KijinRow(
    KijinMethod Method,
    Stem Stem,
    Branch DayBranch,
    Branch NightBranch);

/// <summary>
/// Loads the kijin master (20 rows: one per stem for each of the two methods) and resolves the
/// day and night branch. Data resolves through this table; no kijin branch is hard-coded.
/// </summary>
internal sealed class KijinTable
{
    private readonly Dictionary<(KijinMethod Method, Stem Stem), KijinRow> _byKey;

    public KijinTable(string csvPath)
    {
        if (!File.Exists(csvPath))
        {
            throw new FileNotFoundException($"Kijin master not found: {csvPath}", csvPath);
        }

        _byKey = [];
        // The first line is a header and is skipped, and blank lines are ignored.
        foreach (var line in File.ReadLines(csvPath, System.Text.Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var f = line.Split(',');
            // Fields beyond the fourth are ignored. A row with fewer than four fields fails the
            // whole load.
            if (f.Length < 4)
            {
                throw new FormatException($"Invalid kijin row: {line}");
            }

            var method = ParseMethod(f[0].Trim());
            var stem = KanjiText.ParseStem(f[1].Trim());
            var day = KanjiText.ParseBranch(f[2].Trim());
            var night = KanjiText.ParseBranch(f[3].Trim());
            // A later row with the same method and stem replaces the earlier one, so the count
            // check below counts distinct keys, not lines.
            _byKey[(method, stem)] = new KijinRow(method, stem, day, night);
        }

        if (_byKey.Count != 20)
        {
            throw new InvalidOperationException($"Expected 20 kijin rows, got {_byKey.Count}.");
        }
    }

    /// <summary>Number of loaded rows — 20 for the fixed two-method canon.</summary>
    public int RowCount => _byKey.Count;

    /// <summary>Resolves the kijin row for one method and stem.</summary>
    public KijinRow Lookup(KijinMethod method, Stem stem)
    {
        // Throws rather than returning null, so callers always receive a complete row with both
        // day and night branches.
        if (!_byKey.TryGetValue((method, stem), out var row))
        {
            throw new KeyNotFoundException($"Kijin row not found for {method}/{stem}.");
        }

        return row;
    }

    /// <summary>Maps CSV kind tokens (kyuho / shinpo) to the fixed enum.</summary>
    private static KijinMethod ParseMethod(string text) => text switch
    {
        "kyuho" => KijinMethod.Kyuho,
        "shinpo" => KijinMethod.Shinpo,
        _ => throw new FormatException($"Unknown kijin method: '{text}'"),
    };
}
