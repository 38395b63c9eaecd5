/*
 * Reads the yearly table of the 24 solar terms from a CSV file with a header line into rows, then
 * returns them sorted by onset time rather than in file order. The chuki/setsu flags on each row
 * come from its longitude modulo 30.
 */
using System.Globalization;

namespace RikujinPro.Core.Services;

internal sealed record SolarTerm24Row(int Year, string TermNameJa, DateTime OnsetJst, int Longitude)
{
    /// <summary>
    /// The double modulo keeps negative longitudes in range. For example, -15 gives 15, which marks
    /// a setsu.
    /// </summary>
    public bool IsChuki => ((Longitude % 30) + 30) % 30 == 0;
    public bool IsSetsu => ((Longitude % 30) + 30) % 30 == 15;
}

internal static class SolarTerm24Loader
{
    public static IReadOnlyList<SolarTerm24Row> Load(string csvPath)
    {
        if (!File.Exists(csvPath))
            throw new FileNotFoundException("Solar term 24 master not found: " + csvPath, csvPath);

        var rows = new List<SolarTerm24Row>();
        // Skips the header line. Blank lines are ignored, and fields beyond the fourth are
        // dropped.
        foreach (var line in File.ReadLines(csvPath, System.Text.Encoding.UTF8).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            var parts = line.Split(',');
            if (parts.Length < 4)
                throw new FormatException("Invalid solar-term-24 row: " + line);
            int year = int.Parse(parts[0], CultureInfo.InvariantCulture);
            string name = parts[1].Trim();
            // Accepts one- or two-digit month, day and hour. A value matching none of the formats
            // throws FormatException.
            var onset = DateTime.ParseExact(parts[2].Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            int lon = int.Parse(parts[3], CultureInfo.InvariantCulture);
            rows.Add(new SolarTerm24Row(year, name, onset, lon));
        }
        // An empty table counts as an error rather than an empty result.
        if (rows.Count == 0)
            throw new InvalidOperationException("Solar term 24 master contains no rows.");
        return rows.OrderBy(r => r.OnsetJst).ToList();
    }

    private static readonly string[] DateTimeFormats =
    [
        "yyyy/M/d H:mm",
        "yyyy/MM/dd HH:mm",
        "yyyy/M/d HH:mm",
        "yyyy/MM/dd H:mm",
    ];
}
