/*
 * Keeps each client's session notes in one JSON file that maps a customer id to a list of notes.
 * Every operation reads the whole file, changes the map in memory and writes the whole file back
 * through a temporary file. Notes without an id get a deterministic one from a content hash both
 * on read and on write, so older notes can still be updated or deleted by id.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace RikujinPro.Application.Operations;

/// <summary>
/// An empty or whitespace EntryId means EnsureId will derive the id.
/// </summary>
public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId = "");

public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonCockpitNoteStore(string path) => _path = path;

    /// <summary>
    /// An unknown customer or a missing file yields an empty list.
    /// </summary>
    public IReadOnlyList<CockpitNoteEntry> Load(string customerId) =>
        ReadAll().GetValueOrDefault(customerId, []);

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        var map = ReadAll();
        var list = map.TryGetValue(customerId, out var current) ? new List<CockpitNoteEntry>(current) : [];
        list.Add(EnsureId(entry));
        map[customerId] = list;
        WriteAll(map);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        var map = ReadAll();
        if (!map.TryGetValue(customerId, out var current)) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        var list = current.Select(EnsureId).ToList();
        // All stored ids are non-empty after EnsureId, so an entry with a blank EntryId never
        // matches and the call throws.
        var index = list.FindIndex(x => x.EntryId == entry.EntryId);
        if (index < 0) throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        list[index] = EnsureId(entry);
        map[customerId] = list;
        WriteAll(map);
    }

    public void Delete(string customerId, string entryId)
    {
        var map = ReadAll();
        if (!map.TryGetValue(customerId, out var current)) return;
        // An unknown entryId leaves the list unchanged, but the file is still rewritten.
        map[customerId] = [.. current.Select(EnsureId).Where(x => x.EntryId != entryId)];
        // Removing a customer's last note removes the customer key as well.
        if (map[customerId].Count == 0) map.Remove(customerId);
        WriteAll(map);
    }

    public void DeleteAll(string customerId)
    {
        var map = ReadAll();
        // Nothing is written when the customer has no notes.
        if (!map.Remove(customerId)) return;
        WriteAll(map);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        if (!File.Exists(_path)) return [];
        try
        {
            // A JSON null document is read as an empty map.
            var raw = JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(_path), Options) ?? [];
            return raw.ToDictionary(pair => pair.Key, pair => pair.Value.Select(EnsureId).ToList());
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // Parse and access failures become InvalidDataException with the path; other
            // exceptions pass through unchanged.
            throw new InvalidDataException("鑑定メモファイルを読み込めません。ファイルを保護したまま復旧してください: " + _path, ex);
        }
    }

    private void WriteAll(Dictionary<string, List<CockpitNoteEntry>> map)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path) ?? throw new InvalidOperationException("鑑定メモの保存先が不正です。"));
        var temp = _path + ".tmp";
        // If writing the temp file fails, the existing file is left untouched; the move then
        // replaces it, overwriting.
        File.WriteAllText(temp, JsonSerializer.Serialize(map, Options));
        File.Move(temp, _path, true);
    }

    private static CockpitNoteEntry EnsureId(CockpitNoteEntry entry)
    {
        if (!string.IsNullOrWhiteSpace(entry.EntryId)) return entry;
        // The fields are joined with "|" and the time is in round-trip format, so two notes with
        // identical fields get the same id.
        var basis = $"{entry.SavedAt:O}|{entry.Theme}|{entry.ElapsedSeconds}|{entry.Text}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(basis))).ToLowerInvariant();
        // The first 20 of the 64 lowercase hex digits follow the fixed prefix.
        return entry with { EntryId = "N-legacy-" + hash[..20] };
    }
}
