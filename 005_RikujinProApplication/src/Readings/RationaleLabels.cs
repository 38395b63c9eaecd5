/*
 * Turns the ids a chart and its analysis carry (課体, 特殊格, 神殺) into display texts through the
 * text master. An id the master lacks still yields a text: its name falls back to the id (or the
 * hit's own name) and its meaning to a fixed notice, so callers never get null.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Text;

namespace RikujinPro.Application.Readings;

/// <summary>課体・特殊格・神殺の ID を表示テキストへ解決する。</summary>
internal static class RationaleLabels
{
    /// <summary>課体ID を表示テキストへ解決する。Id には渡した課体ID をそのまま入れる。</summary>
    public static RikujinKataiText ResolveKatai(string kataiId, RikujinTextRepository text)
        => text.FindKatai(kataiId) is { } entry
            ? new RikujinKataiText(kataiId, entry.Name, entry.Method, entry.Meaning)
            : new RikujinKataiText(kataiId, kataiId, "", "この課体の解説がmasterに見つかりませんでした。");

    /// <summary>課体ID の一覧を順に解決する。</summary>
    public static IReadOnlyList<RikujinKataiText> ResolveKataiIds(IReadOnlyList<string> kataiIds, RikujinTextRepository text)
        => kataiIds.Select(id => ResolveKatai(id, text)).ToList();

    /// <summary>特殊格ID の一覧を順に解決する。</summary>
    public static IReadOnlyList<RikujinKakukyokuText> ResolveKakukyoku(IReadOnlyList<string> kakukyokuIds, RikujinTextRepository text)
        => kakukyokuIds
            .Select(id => text.FindKakukyoku(id) is { } entry
                ? new RikujinKakukyokuText(entry.Name, entry.Meaning)
                : new RikujinKakukyokuText(id, "この特殊格の解説がmasterに見つかりませんでした。"))
            .ToList();

    /// <summary>神殺の該当を順に解決する。名称は master になければ該当そのものの名称を使う。</summary>
    public static IReadOnlyList<RikujinShinsatsuText> ResolveShinsatsu(IReadOnlyList<ShinsatsuHit> hits, RikujinTextRepository text)
        => hits
            .Select(hit => text.FindShinsatsu(hit.Id) is { } entry
                ? new RikujinShinsatsuText(hit.Id, entry.Name, hit.Branch, entry.Meaning)
                : new RikujinShinsatsuText(hit.Id, hit.Name, hit.Branch, "この神殺の解説がmasterに見つかりませんでした。"))
            .ToList();
}
