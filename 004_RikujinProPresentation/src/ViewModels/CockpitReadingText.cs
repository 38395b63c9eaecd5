/*
 * Splits a reading text into heading and body pairs, starting a section at each line that begins
 * with 【 and contains 】.
 */
using System.Text;

namespace RikujinPro.Presentation.ViewModels
{
    // ============================================================
    // 鑑定文を【見出し】ごとの節に分ける。
    // ============================================================
    public sealed record CockpitReadingSection(string Heading, string Body);

    public static class CockpitReadingText
    {
        public static IReadOnlyList<(string Heading, string Body)> Split(string readingText)
        {
            var result = new List<(string Heading, string Body)>();
            if (string.IsNullOrWhiteSpace(readingText)) return result;

            // Lines before the first heading are dropped, because heading is still null.
            string? heading = null;
            var body = new StringBuilder();

            void Flush()
            {
                // Bodies are trimmed, so a heading with no lines gets an empty body.
                if (heading is not null) result.Add((heading, body.ToString().Trim()));
                body.Clear();
            }

            foreach (var rawLine in readingText.Replace("\r\n", "\n").Split('\n'))
            {
                var line = rawLine.TrimEnd();
                if (line.StartsWith('【') && line.Contains('】'))
                {
                    Flush();
                    int close = line.IndexOf('】');
                    // For 【吉凶】 今日は良い, the heading is 吉凶 and 今日は良い starts the body.
                    heading = line.Substring(1, close - 1);
                    var rest = line.Substring(close + 1).Trim();
                    if (rest.Length > 0) body.AppendLine(rest);
                }
                else if (heading is not null)
                {
                    body.AppendLine(line);
                }
            }
            // Saves the last section, which no later heading closes.
            Flush();
            return result;
        }
    }
}
