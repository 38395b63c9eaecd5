/*
 * Stand-in for the maker's kit (stubs/FortuneKit): reads the practitioner's branding from a JSON
 * file. When the file is missing or cannot be read, the defaults given at construction are
 * returned; a member the file leaves out takes its default.
 */
using System.Text.Json;

namespace FortuneKit.Application.Operations;

/// <summary>鑑定者のブランド情報の保存先。</summary>
public interface IPractitionerProfileStore
{
    /// <summary>保存済みのブランド情報（なければ既定値）を返す。</summary>
    PractitionerProfile Load();
}

/// <summary>JSON ファイルに保存した鑑定者のブランド情報。</summary>
public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    private readonly string _path;
    private readonly PractitionerProfile _defaults;

    /// <summary>ファイルの場所と既定値を受け取る。</summary>
    public JsonPractitionerProfileStore(string path, PractitionerProfile defaults)
    {
        _path = path;
        _defaults = defaults;
    }

    /// <inheritdoc />
    public PractitionerProfile Load()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return _defaults;
            }

            var stored = JsonSerializer.Deserialize<StoredProfile>(File.ReadAllText(_path));
            if (stored is null)
            {
                return _defaults;
            }

            return new PractitionerProfile(
                stored.Brand ?? _defaults.Brand,
                stored.LogoText ?? _defaults.LogoText,
                stored.LogoImagePath ?? _defaults.LogoImagePath,
                stored.BrandColor ?? _defaults.BrandColor,
                stored.StampText ?? _defaults.StampText,
                stored.Disclaimer ?? _defaults.Disclaimer,
                stored.PractitionerName ?? _defaults.PractitionerName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return _defaults;
        }
    }

    /// <summary>The file's shape, every member optional.</summary>
    private sealed class StoredProfile
    {
        public string? Brand { get; set; }
        public string? LogoText { get; set; }
        public string? LogoImagePath { get; set; }
        public string? BrandColor { get; set; }
        public string? StampText { get; set; }
        public string? Disclaimer { get; set; }
        public string? PractitionerName { get; set; }
    }
}
