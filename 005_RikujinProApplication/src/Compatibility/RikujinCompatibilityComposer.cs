/*
 * Builds a two-person compatibility reading from one shared chart, computed for the request moment
 * and profile with no interested party. That chart is analysed once per person with their birth
 * date and sex to get each year-of-life record. The two year-of-life branches are looked up in two
 * pair tables to flag harmony or clash. Those flags feed both the readable notes and the
 * plain-text summary. Deep readings are added only when PremiumReadingLibrary.Enabled is set.
 */
using System.Text;
using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;
using RikujinPro.Core.Services;
using RikujinPro.Text;
using RikujinPro.Text.Library;

namespace RikujinPro.Application.Compatibility;

/// <summary>
/// 二人の相性占を組み立てるコンポーザー。共通の課式と、対象者2名の年命の相互関係から解釈材料を作る。
/// </summary>
public sealed class RikujinCompatibilityComposer : IRikujinCompatibilityComposer
{
    /// <summary>年命地支のうち、相互に六合の関係になる対（双方向）。</summary>
    private static readonly HashSet<(Branch A, Branch B)> LiuHePairs = new()
    {
        (Branch.Ne, Branch.Ushi), (Branch.Ushi, Branch.Ne),
        (Branch.Tora, Branch.I), (Branch.I, Branch.Tora),
        (Branch.U, Branch.Inu), (Branch.Inu, Branch.U),
        (Branch.Tatsu, Branch.Tori), (Branch.Tori, Branch.Tatsu),
        (Branch.Mi, Branch.Saru), (Branch.Saru, Branch.Mi),
        (Branch.Uma, Branch.Hitsuji), (Branch.Hitsuji, Branch.Uma),
    };

    /// <summary>年命地支のうち、相互に対冲の関係になる対（双方向）。</summary>
    private static readonly HashSet<(Branch A, Branch B)> ChongPairs = new()
    {
        (Branch.Ne, Branch.Uma), (Branch.Uma, Branch.Ne),
        (Branch.Ushi, Branch.Hitsuji), (Branch.Hitsuji, Branch.Ushi),
        (Branch.Tora, Branch.Saru), (Branch.Saru, Branch.Tora),
        (Branch.U, Branch.Tori), (Branch.Tori, Branch.U),
        (Branch.Tatsu, Branch.Inu), (Branch.Inu, Branch.Tatsu),
        (Branch.Mi, Branch.I), (Branch.I, Branch.Mi),
    };

    private readonly IRikujinChartCalculator _chartCalculator;
    private readonly IRikujinAnalyzer _analyzer;
    private readonly RikujinTextRepository _text;

    /// <summary>
    /// <paramref name="chartCalculator"/>・<paramref name="analyzer"/>・<paramref name="text"/> は DI から解決する。
    /// </summary>
    public RikujinCompatibilityComposer(
        IRikujinChartCalculator chartCalculator,
        IRikujinAnalyzer analyzer,
        RikujinTextRepository text)
    {
        _chartCalculator = chartCalculator;
        _analyzer = analyzer;
        _text = text;
    }

    /// <summary>
    /// 共通天地盤＋課式を1回計算し、対象者ごとの年命解析と、年命同士の合冲関係
    /// から解釈材料ドキュメントを組み立てる。
    /// </summary>
    public RikujinCompatibilityDocument Compose(RikujinCompatibilityRequest request)
    {
        // 対象を特定しない全般占を採用する（年命・飛伏以外は生年月日を渡さなくてよい）
        var sharedChart = _chartCalculator.Calculate(request.MomentJst, request.Profile, senJiOverride: null);

        // Both calls share sharedChart and the profile, so the two analyses differ only in birth
        // date and IsMaleForCore.
        var analysisA = _analyzer.Analyze(sharedChart, request.Profile, request.PersonA.BirthDate, request.PersonA.IsMaleForCore);
        var analysisB = _analyzer.Analyze(sharedChart, request.Profile, request.PersonB.BirthDate, request.PersonB.IsMaleForCore);

        // 生年月日を渡せば Analyze は必ず NenmeiInfo を返す（契約）。満たせなかったときは、
        // 下の識別子算出が null を黙って未成立扱いにしないよう明示的に失敗させる。
        var nenmeiA = analysisA.Nenmei
            ?? throw new InvalidOperationException("RikujinAnalyzer.Analyze は生年月日指定時に Nenmei を返す契約だが null が返された（対象者A）。");
        var nenmeiB = analysisB.Nenmei
            ?? throw new InvalidOperationException("RikujinAnalyzer.Analyze は生年月日指定時に Nenmei を返す契約だが null が返された（対象者B）。");

        // Every pair is stored in both orders, so swapping A and B gives the same flag: A as Ne
        // with B as Ushi is harmony either way round. The two sets share no pair, so at most one
        // flag is true. Two equal branches match neither set, since no table holds a pair of a
        // branch with itself.
        var isLiuHe = LiuHePairs.Contains((nenmeiA.NenmeiBranch, nenmeiB.NenmeiBranch));
        var isChong = ChongPairs.Contains((nenmeiA.NenmeiBranch, nenmeiB.NenmeiBranch));

        // The subject keeps the profile only by its Id, so later consumers cannot see the
        // profile's other settings through it.
        var subject = new RikujinCompatibilitySubject(
            request.PersonA,
            request.PersonB,
            request.MomentJst,
            request.Profile.Id);

        // _text is passed in because the note builder is static and has no access to instance
        // fields.
        var notes = BuildRelationshipNotes(nenmeiA, nenmeiB, isLiuHe, isChong, _text);
        var aiSummary = BuildCompatibilityAiSummary(sharedChart, nenmeiA, nenmeiB, isLiuHe, isChong);

        // SharedAnalysis holds person A's analysis. Person B's full analysis is dropped, and only
        // its year-of-life record is kept.
        return new RikujinCompatibilityDocument
        {
            Subject = subject,
            SharedChart = sharedChart,
            SharedAnalysis = analysisA,
            PersonANenmei = nenmeiA,
            PersonBNenmei = nenmeiB,
            IsNenmeiLiuHe = isLiuHe,
            IsNenmeiChong = isChong,
            RelationshipNotes = notes,
            AiSummary = aiSummary,
            PremiumDeepReadings = PremiumReadingLibrary.Enabled
                ? RikujinDeepReadingSelector.BuildForCompatibility(sharedChart, nenmeiA, nenmeiB)
                : Array.Empty<RikujinDeepReadingGroup>(),
        };
    }

    /// <summary>
    /// Notes come in a fixed order: an optional definition line, exactly one relationship line,
    /// then A's and B's year-of-life lines. The result therefore holds three or four entries.
    /// </summary>
    private static IReadOnlyList<string> BuildRelationshipNotes(
        NenmeiInfo nenmeiA,
        NenmeiInfo nenmeiB,
        bool isLiuHe,
        bool isChong,
        RikujinTextRepository text)
    {
        var notes = new List<string>();

        // When the glossary term is missing or its meaning is null, the definition line is left
        // out rather than written with an empty definition.
        var nenmeiGlossary = text.FindGlossaryTerm("年命")?.Meaning;
        if (nenmeiGlossary is not null)
        {
            notes.Add($"年命とは、{nenmeiGlossary}");
        }

        // Harmony is tested before clash. The pair sets never overlap, so this order does not
        // change which relationship line is chosen.
        if (isLiuHe)
        {
            notes.Add("二人の年命支が六合の関係にあり、穏やかに支え合いやすい傾向があります。");
        }
        else if (isChong)
        {
            notes.Add("二人の年命支が対冲（六冲）の関係にあり、価値観の違いが表に出やすい傾向があります。");
        }
        else
        {
            notes.Add("二人の年命支は六合・対冲のいずれの関係にもなく、共通の課式（三伝・課体）を中心に読むとよい傾向です。");
        }

        notes.Add($"対象者Aの年命は{nenmeiA.NenmeiBranch.ToKanji()}（行年{nenmeiA.KounenBranch.ToKanji()}・虚歳{nenmeiA.Age}）です。");
        notes.Add($"対象者Bの年命は{nenmeiB.NenmeiBranch.ToKanji()}（行年{nenmeiB.KounenBranch.ToKanji()}・虚歳{nenmeiB.Age}）です。");

        return notes;
    }

    private static string BuildCompatibilityAiSummary(
        RikujinChart chart,
        NenmeiInfo nenmeiA,
        NenmeiInfo nenmeiB,
        bool isLiuHe,
        bool isChong)
    {
        var sb = new StringBuilder();
        sb.AppendLine("【六壬神課 相性サマリー】");
        // chart.Moment is formatted to the minute, and the JST label is written as literal text
        // with no conversion made here.
        sb.AppendLine($"共通課式の基準日時={chart.Moment:yyyy-MM-dd HH:mm}（JST）");
        sb.AppendLine($"共通課式: 宗門={chart.Somon.ToMethodName()}／占時={chart.SenJi.ToKanji()}／月将={chart.Getsusho.ToKanjiName()}");
        sb.AppendLine($"対象者A: 年命={nenmeiA.NenmeiBranch.ToKanji()}／行年={nenmeiA.KounenBranch.ToKanji()}／虚歳={nenmeiA.Age}");
        sb.AppendLine($"対象者B: 年命={nenmeiB.NenmeiBranch.ToKanji()}／行年={nenmeiB.KounenBranch.ToKanji()}／虚歳={nenmeiB.Age}");
        // Both flags are always printed, so a pair that forms neither relationship shows two 不成立
        // entries rather than no line.
        sb.AppendLine($"年命同士の六合: {(isLiuHe ? "成立" : "不成立")}／年命同士の対冲: {(isChong ? "成立" : "不成立")}");
        return sb.ToString();
    }
}
