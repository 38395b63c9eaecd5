/*
 * Reads the text master (data/rikujin-text-master.json, embedded in this assembly) once, when the
 * repository is built, and answers the lookups of the readings, guides and lecturer kit: the
 * twelve generals, lesson types, special patterns, stars, the branch and kin texts for each
 * transmission, the verdict texts for each topic and level, and the glossary. Every Find returns
 * null on a miss; keys match ordinally.
 */
using System.Text.Json;
using RikujinPro.Text.Models;

namespace RikujinPro.Text;

/// <summary>
/// 六壬の鑑定文マスタ。アセンブリに埋め込んだJSONから読み込む。
/// </summary>
public sealed class RikujinTextRepository
{
    /// <summary>Logical name given to the embedded master in the project file.</summary>
    private const string ResourceName = "RikujinPro.Text.Data.rikujin-text-master.json";

    private readonly Dictionary<string, TenshouEntry> _tenshou;
    private readonly Dictionary<string, KataiEntry> _katai;
    private readonly Dictionary<string, KakukyokuEntry> _kakukyoku;
    private readonly Dictionary<string, ShinsatsuEntry> _shinsatsu;
    private readonly Dictionary<string, SandenJunishiEntry> _sandenJunishi;
    private readonly Dictionary<string, RokushinSandenEntry> _rokushinSanden;
    private readonly Dictionary<(string Theme, string Level), SentekiReadingEntry> _sentekiReading;
    private readonly Dictionary<string, GlossaryEntry> _glossary;

    /// <summary>
    /// 埋め込みのマスタを読み込む。マスタが無い・壊れているときは例外を投げる。
    /// </summary>
    public RikujinTextRepository()
    {
        using var stream = typeof(RikujinTextRepository).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException($"埋め込みリソース {ResourceName} が見つかりません。");
        var master = JsonSerializer.Deserialize<TextMaster>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))
            ?? throw new InvalidOperationException("鑑定文マスタが空です。");

        Tenshou = master.Tenshou;
        Katai = master.Katai;
        _tenshou = master.Tenshou.ToDictionary(e => e.Id);
        _katai = master.Katai.ToDictionary(e => e.Id);
        _kakukyoku = master.Kakukyoku.ToDictionary(e => e.Id);
        _shinsatsu = master.Shinsatsu.ToDictionary(e => e.Id);
        _sandenJunishi = master.SandenJunishi.ToDictionary(e => e.Key);
        _rokushinSanden = master.RokushinSanden.ToDictionary(e => e.Key);
        _sentekiReading = master.SentekiReading.ToDictionary(e => (e.Theme, e.Level));
        _glossary = master.Glossary.ToDictionary(e => e.Term);
    }

    /// <summary>十二天将（マスタの順）。</summary>
    public IReadOnlyList<TenshouEntry> Tenshou { get; }

    /// <summary>課体（マスタの順）。</summary>
    public IReadOnlyList<KataiEntry> Katai { get; }

    /// <summary>テキストID（例: "kijin"）で十二天将を引く。</summary>
    public TenshouEntry? FindTenshou(string textId) => _tenshou.GetValueOrDefault(textId);

    /// <summary>課体IDで課体を引く。</summary>
    public KataiEntry? FindKatai(string kataiId) => _katai.GetValueOrDefault(kataiId);

    /// <summary>格局IDで格局を引く。</summary>
    public KakukyokuEntry? FindKakukyoku(string kakukyokuId) => _kakukyoku.GetValueOrDefault(kakukyokuId);

    /// <summary>神殺IDで神殺を引く。</summary>
    public ShinsatsuEntry? FindShinsatsu(string shinsatsuId) => _shinsatsu.GetValueOrDefault(shinsatsuId);

    /// <summary>支の漢字（例: "子"）と位置（"初伝"/"中伝"/"末伝"）で三伝の支の読みを引く。</summary>
    public SandenJunishiEntry? FindSandenJunishi(string branchKanji, string positionLabel)
        => _sandenJunishi.GetValueOrDefault(branchKanji + "_" + positionLabel);

    /// <summary>六親（例: "妻財"）と位置で三伝の六親の読みを引く。</summary>
    public RokushinSandenEntry? FindRokushinSanden(string rokushinLabel, string positionLabel)
        => _rokushinSanden.GetValueOrDefault(rokushinLabel + "_" + positionLabel);

    /// <summary>占的ID（例: "wealth"）と吉凶段階（大吉/吉/平/凶/大凶）で結論文を引く。</summary>
    public SentekiReadingEntry? FindSentekiReading(string sentekiId, string level)
        => _sentekiReading.GetValueOrDefault((sentekiId, level));

    /// <summary>用語（完全一致）で用語集を引く。</summary>
    public GlossaryEntry? FindGlossaryTerm(string term) => _glossary.GetValueOrDefault(term);

    /// <summary>Shape of the embedded JSON; property names are matched case-insensitively.</summary>
    private sealed record TextMaster(
        IReadOnlyList<TenshouEntry> Tenshou,
        IReadOnlyList<KataiEntry> Katai,
        IReadOnlyList<KakukyokuEntry> Kakukyoku,
        IReadOnlyList<ShinsatsuEntry> Shinsatsu,
        IReadOnlyList<SandenJunishiEntry> SandenJunishi,
        IReadOnlyList<RokushinSandenEntry> RokushinSanden,
        IReadOnlyList<SentekiReadingEntry> SentekiReading,
        IReadOnlyList<GlossaryEntry> Glossary);
}
