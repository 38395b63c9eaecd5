/*
 * Reads the getsusho (月将) CSV once into two dictionaries, one keyed by the 中気 that starts each
 * general and one keyed by the general's branch, then answers lookups from them. Construction
 * fails unless the file exists, every row parses, and exactly 12 distinct terms and branches
 * result.
 */
namespace RikujinPro.Core.Services;

using RikujinPro.Core.Domain;

/// <summary>One row of the getsusho table: the general and its branch.</summary>
internal sealed record GetsushoRow(
    Getsusho Getsusho,
    Branch Branch);

/// <summary>
/// Loads the getsusho master (12 rows, columns <c>start_term,getsusho,branch</c>) and resolves a
/// general by the latest 中気 or by its branch. Data resolves through this table; no general is
/// hard-coded.
/// </summary>
internal sealed class GetsushoTable
{
    private readonly Dictionary<string, GetsushoRow> _byStartTerm = new(StringComparer.Ordinal);
    private readonly Dictionary<Branch, GetsushoRow> _byBranch = [];

    public GetsushoTable(string csvPath)
    {
        if (!File.Exists(csvPath))
        {
            throw new FileNotFoundException($"Getsusho master not found: {csvPath}", csvPath);
        }

        // The first line is a header and is skipped, and blank lines are ignored.
        foreach (var line in File.ReadLines(csvPath, System.Text.Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var f = line.Split(',');
            // Fields beyond the third are ignored. A row with fewer than three fields fails the
            // whole load.
            if (f.Length < 3)
            {
                throw new FormatException($"Invalid getsusho row: {line}");
            }

            var term = f[0].Trim();
            if (!Enum.TryParse<Getsusho>(f[1].Trim(), ignoreCase: false, out var getsusho))
            {
                throw new FormatException($"Unknown getsusho: '{f[1].Trim()}'");
            }

            var row = new GetsushoRow(getsusho, KanjiText.ParseBranch(f[2].Trim()));
            _byStartTerm[term] = row;
            _byBranch[row.Branch] = row;
        }

        if (_byStartTerm.Count != 12 || _byBranch.Count != 12)
        {
            throw new InvalidOperationException(
                $"Expected 12 getsusho rows, got {_byStartTerm.Count} terms and {_byBranch.Count} branches.");
        }
    }

    /// <summary>Resolves the general that starts at the given 中気 (e.g. 雨水 → 登明 亥).</summary>
    public GetsushoRow ByStartTermName(string chukiNameJa)
    {
        if (!_byStartTerm.TryGetValue(chukiNameJa, out var row))
        {
            throw new KeyNotFoundException($"Getsusho row not found for term '{chukiNameJa}'.");
        }

        return row;
    }

    /// <summary>Resolves the general whose branch is <paramref name="branch"/>.</summary>
    public GetsushoRow ByBranch(Branch branch)
    {
        if (!_byBranch.TryGetValue(branch, out var row))
        {
            throw new KeyNotFoundException($"Getsusho row not found for branch {branch}.");
        }

        return row;
    }
}
