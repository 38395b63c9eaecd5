/*
 * Stand-in for the maker's kit (stubs/FortuneKit): small program state kept between runs in a JSON
 * file — the folder the last PDF was saved to. A missing or unreadable file counts as no state.
 */
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>実行をまたいで覚えておく状態の保存先。</summary>
public interface IAppStateStore
{
    /// <summary>最後に PDF を保存したフォルダ（未保存なら null）。</summary>
    string? LastPdfFolder { get; }

    /// <summary>最後に PDF を保存したフォルダを記録する。</summary>
    void SetLastPdfFolder(string folder);
}

/// <summary>JSON ファイルに保存する状態。</summary>
public sealed class JsonAppStateStore : IAppStateStore
{
    private readonly string _path;
    private readonly object _gate = new();

    /// <summary>ファイルの場所を受け取る。</summary>
    public JsonAppStateStore(string path) => _path = path;

    /// <inheritdoc />
    public string? LastPdfFolder
    {
        get
        {
            lock (_gate)
            {
                return Read().LastPdfFolder;
            }
        }
    }

    /// <inheritdoc />
    public void SetLastPdfFolder(string folder)
    {
        lock (_gate)
        {
            var state = Read();
            state.LastPdfFolder = folder;
            var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(_path, JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    private StoredState Read()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<StoredState>(File.ReadAllText(_path)) ?? new StoredState()
                : new StoredState();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new StoredState();
        }
    }

    /// <summary>The file's shape.</summary>
    private sealed class StoredState
    {
        public string? LastPdfFolder { get; set; }
    }
}
