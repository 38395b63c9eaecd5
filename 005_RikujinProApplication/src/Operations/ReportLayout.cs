/*
 * Saves the report chapter settings as an indented JSON file at one path and reads them back. Load
 * returns null when the file is missing, unreadable or unparsable, so callers fall back to their
 * own default. Save creates the folder, then overwrites the whole file.
 */
using System.Text.Json;

namespace RikujinPro.Application.Operations;

/// <summary>鑑定 PDF の章立て設定。章の表示順＝この設定の順。標準版・プロ版それぞれ独立に編集できる。</summary>
public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    IReadOnlyList<ReportChapterSetting> CompleteChapters,
    string CustomChapterTitle,
    string CustomChapterBody);

/// <summary>鑑定設定を PC に保存する場所。</summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively, so hand-edited
    /// keys in either case still load.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    public ReportLayoutSettings? Load()
    {
        try
        {
            if (!File.Exists(_path)) return null;
            // A file whose content is the JSON literal null also yields null here.
            return JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options);
        }
        catch
        {
            return null; // 壊れた設定ファイルは既定値に戻す（メインページを落とさない）
        }
    }

    public void Save(ReportLayoutSettings settings)
    {
        // Creating the parent folder lets the first save succeed where no folder exists yet; an
        // existing folder is left as it is.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
