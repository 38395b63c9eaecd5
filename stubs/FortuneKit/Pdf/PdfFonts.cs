/*
 * Stand-in for the maker's kit (stubs/FortuneKit): registers a report font family with PDFsharp.
 * One font resolver is set once and holds every registered family. A family uses the given font
 * files when they lie in the given folder; otherwise it falls back to IPAmj Mincho from the Debian
 * package fonts-ipamj-mincho, with bold simulated. Semi-bold is asked for by the QuestPDF
 * stand-in as the family name followed by " SemiBold". A family name that was never registered
 * (the charts' "sans-serif") resolves to the first registered family.
 */
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace FortuneKit.Pdf;

/// <summary>帳票用フォントの登録。</summary>
public static class PdfFonts
{
    /// <summary>同梱フォントがないときに使う IPAmj明朝（fonts-ipamj-mincho）。</summary>
    public const string FallbackFontPath = "/usr/share/fonts/truetype/ipamj/ipamjm.ttf";

    private static readonly object Gate = new();
    private static readonly Resolver Instance = new();

    /// <summary>
    /// ファミリー名でフォントを登録する（2回目以降は何もしない。複数スレッドから呼んでよい）。
    /// <paramref name="files"/> は通常・SemiBold・Bold の順のファイル名で、<paramref name="directory"/>
    /// に通常の太さのファイルがなければ IPAmj明朝で代用する。
    /// </summary>
    public static void EnsureRegistered(string family, string directory, string[] files)
    {
        lock (Gate)
        {
            if (!Instance.Families.ContainsKey(family))
            {
                Instance.Families[family] = Faces(directory, files);
                Instance.First ??= family;
            }

            if (!ReferenceEquals(GlobalFontSettings.FontResolver, Instance))
            {
                GlobalFontSettings.FontResolver = Instance;
            }
        }
    }

    /// <summary>The regular, semi-bold and bold files; a missing weight is simulated from the regular face.</summary>
    private static (string Regular, string? SemiBold, string? Bold) Faces(string directory, string[] files)
    {
        string? Find(Func<string, bool> match) => files
            .Where(match)
            .Select(f => Path.Combine(directory, f))
            .FirstOrDefault(File.Exists);

        var regular = Find(f => !f.Contains("Bold", StringComparison.OrdinalIgnoreCase));
        if (regular is not null)
        {
            return (regular,
                Find(f => f.Contains("SemiBold", StringComparison.OrdinalIgnoreCase)),
                Find(f => f.Contains("Bold", StringComparison.OrdinalIgnoreCase) && !f.Contains("SemiBold", StringComparison.OrdinalIgnoreCase)));
        }

        if (File.Exists(FallbackFontPath))
        {
            return (FallbackFontPath, null, null);
        }

        throw new FileNotFoundException(
            "帳票用の日本語フォントが見つかりません。resources/fonts に同梱フォントを置くか、fonts-ipamj-mincho をインストールしてください。",
            FallbackFontPath);
    }

    /// <summary>The one resolver PDFsharp asks; face names are the font file paths.</summary>
    private sealed class Resolver : IFontResolver
    {
        internal readonly Dictionary<string, (string Regular, string? SemiBold, string? Bold)> Families =
            new(StringComparer.OrdinalIgnoreCase);

        internal string? First;

        public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        {
            lock (Gate)
            {
                var semiBold = familyName.EndsWith(" SemiBold", StringComparison.OrdinalIgnoreCase);
                var name = semiBold ? familyName[..^" SemiBold".Length] : familyName;
                if (!Families.TryGetValue(name, out var faces) && (First is null || !Families.TryGetValue(First, out faces)))
                {
                    return null;
                }

                var file = semiBold ? faces.SemiBold ?? faces.Bold : bold ? faces.Bold ?? faces.SemiBold : faces.Regular;
                return file is not null
                    ? new FontResolverInfo(file)
                    : new FontResolverInfo(faces.Regular, semiBold || bold ? XStyleSimulations.BoldSimulation : XStyleSimulations.None);
            }
        }

        public byte[]? GetFont(string faceName) => File.Exists(faceName) ? File.ReadAllBytes(faceName) : null;
    }
}
