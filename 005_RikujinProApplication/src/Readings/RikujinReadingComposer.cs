/*
 * Turns a reading request into a finished reading document. The chart calculator runs first, its
 * chart feeds the analyzer, and both then feed private builders that format rows and look up
 * wording in the shared text repository. Topic verdicts come from per-topic scores built on SanDen
 * rows, where each Tenshou counts +1, -1 or 0 by the Kikkyo mark stored in that repository, so
 * editing the text master changes verdicts as well as wording. Scores map to five levels through
 * fixed thresholds, and each level selects a conclusion text. Missing texts fall back to fixed
 * notice strings rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FortuneKit.Domain;
using RikujinPro.Core.Domain;
using RikujinPro.Core.Services;
using RikujinPro.Rulesets;
using RikujinPro.Text;
using RikujinPro.Text.Library;

namespace RikujinPro.Application.Readings;

/// <summary>鑑定結果(Chart + Analysis)に文章を添えて整形する。</summary>
public sealed class RikujinReadingComposer
{
    private readonly IRikujinChartCalculator _chartCalculator;
    private readonly IRikujinAnalyzer _analyzer;
    private readonly IRisshikiNarrator _risshikiNarrator;
    /// <summary>
    /// _text supplies both the display texts and the Kikkyo marks that TenshouPoint turns into
    /// numbers, so every topic score depends on its contents.
    /// </summary>
    private readonly RikujinTextRepository _text;

    public RikujinReadingComposer(
        IRikujinChartCalculator chartCalculator,
        IRikujinAnalyzer analyzer,
        IRisshikiNarrator risshikiNarrator,
        RikujinTextRepository text)
    {
        _chartCalculator = chartCalculator;
        _analyzer = analyzer;
        _risshikiNarrator = risshikiNarrator;
        _text = text;
    }

    public RikujinReadingDocument Compose(RikujinReadingRequest request)
    {
        // The chart is calculated first because the analyzer, the overview and every section
        // builder read from it; SenJiOverride is handed straight to the calculator.
        var chart = _chartCalculator.Calculate(request.MomentJst, request.Profile, request.SenJiOverride);
        var analysis = _analyzer.Analyze(chart, request.Profile, request.BirthDate, request.IsMaleForCore);

        var subject = new RikujinSubject(
            request.DisplayName,
            request.CustomerId,
            request.MomentJst,
            request.Profile.Id,
            request.SentekiId,
            request.BirthDate,
            request.Gender);

        // The overview is kept in a local so its resolved Katai id can be reused for the premium
        // selection below without resolving it again.
        var overview = BuildOverview(chart, request.Profile);

        // Every section reads the same chart and analysis instances, so branches, Tenshou and KuBo
        // flags are consistent across sections and the AI summary.
        return new RikujinReadingDocument
        {
            Subject = subject,
            Chart = chart,
            Analysis = analysis,
            Overview = overview,
            Shika = BuildShika(chart),
            Sanden = BuildSanden(chart),
            RisshikiNav = BuildRisshikiNav(chart),
            KataiSection = BuildKataiSection(analysis),
            Senteki = BuildSentekiSections(chart, request.Gender),
            Shinsatsu = BuildShinsatsuSection(chart),
            Nenmei = BuildNenmeiSection(analysis, request.Gender),
            AiSummary = BuildAiSummary(chart, analysis),
            // プレミアムの深掘り鑑定文は PremiumReadingLibrary.Enabled が真の時だけ選択する。
            // 偽の時は常に空となる。
            PremiumDeepReadings = PremiumReadingLibrary.Enabled
            ? RikujinDeepReadingSelector.Build(
                chart,
                overview.Katai.Id,
                request.SentekiId,
                allSenteki: false,
                analysis.Nenmei,
                request.Gender)
            : Array.Empty<RikujinDeepReadingGroup>(),
        };
    }

    private RikujinOverviewSection BuildOverview(RikujinChart chart, RikujinProfile profile)
    {
        // Katai is resolved through the text repository to get its name and id; BuildAiSummary and
        // the general topic lead resolve the same chart value the same way.
        var katai = RationaleLabels.ResolveKatai(chart.Katai.Value, _text);

        return new RikujinOverviewSection
        {
            MomentJst = chart.Moment,
            YearPillarKanji = RikujinTextKeys.ToKanji(chart.Pillars.Year),
            MonthPillarKanji = RikujinTextKeys.ToKanji(chart.Pillars.Month),
            DayPillarKanji = RikujinTextKeys.ToKanji(chart.Pillars.Day),
            HourPillarKanji = RikujinTextKeys.ToKanji(chart.Pillars.Hour),
            GetsushoName = RikujinTextKeys.ToKanjiName(chart.Getsusho),
            GetsushoBranchKanji = RikujinTextKeys.ToKanji(chart.GetsushoBranch),
            SolarTermName = chart.SolarTerm.TermName,
            SenJiKanji = RikujinTextKeys.ToKanji(chart.SenJi),
            Offset = chart.Offset,
            KiguBranchKanji = RikujinTextKeys.ToKanji(chart.KiguBranch),
            DayNightLabel = RikujinTextKeys.ToLabel(chart.DayNight),
            KijinBranchKanji = RikujinTextKeys.ToKanji(chart.KijinBranch),
            JunpuGyakuFuLabel = RikujinTextKeys.ToLabel(chart.IsKijinJunpu),
            SomonMethodName = RikujinTextKeys.ToMethodName(chart.Somon),
            SomonReason = chart.SomonReason,
            Katai = katai,
            IsFubi = chart.IsFubi,
            KuBoKanji = chart.KuBo.Select(b => RikujinTextKeys.ToKanji(b)).ToList(),
            ProfileDisplayName = profile.DisplayName,
        };
    }

    private IReadOnlyList<RikujinShikaRow> BuildShika(RikujinChart chart)
    {
        // A set is built once so each ShiKa row can flag its upper and lower branch as KuBo with a
        // hash lookup instead of scanning the KuBo list twice per row.
        var kuBoSet = chart.KuBo.ToHashSet();

        // Rows are sorted by Index so output follows lesson numbering however ShiKa is stored; a
        // missing Tonkan stays null rather than getting a placeholder.
        return chart.ShiKa
            .OrderBy(row => row.Index)
            .Select(row => new RikujinShikaRow
            {
                Index = row.Index,
                UpperKanji = RikujinTextKeys.ToKanji(row.Upper),
                LowerKanji = RikujinTextKeys.ToKanji(row.Lower),
                TenshouName = TenshouDisplayName(row.Tenshou),
                TonkanUpperKanji = row.TonkanUpper is { } tu ? RikujinTextKeys.ToKanji(tu) : null,
                TonkanLowerKanji = row.TonkanLower is { } tl ? RikujinTextKeys.ToKanji(tl) : null,
                KokuLabel = RikujinTextKeys.ToLabel(row.Koku),
                IsUpperKuBo = kuBoSet.Contains(row.Upper),
                IsLowerKuBo = kuBoSet.Contains(row.Lower),
            })
            .ToList();
    }

    private IReadOnlyList<RikujinDenRow> BuildSanden(RikujinChart chart)
    {
        // Ordering by Order keeps rows as first, middle, final, matching the position labels that
        // BuildDenRow derives from the same number.
        return chart.SanDen
            .OrderBy(row => row.Order)
            .Select(row => BuildDenRow(row))
            .ToList();
    }

    private RikujinDenRow BuildDenRow(DenRow row)
    {
        // The position label and branch kanji are computed once because they serve both as display
        // values and as lookup keys for the two reading texts.
        var positionLabel = RikujinTextKeys.PositionLabel(row.Order);
        var branchKanji = RikujinTextKeys.ToKanji(row.Branch);
        var rokushinLabel = RikujinTextKeys.ToTextLabel(row.Rokushin);

        // When the text master has no entry for a branch/position or Rokushin/position pair, a
        // fixed notice string is shown instead of an empty text.
        return new RikujinDenRow
        {
            Order = row.Order,
            PositionLabel = positionLabel,
            BranchKanji = branchKanji,
            TenshouName = TenshouDisplayName(row.Tenshou),
            RokushinLabel = rokushinLabel,
            TonkanKanji = row.Tonkan is { } tk ? RikujinTextKeys.ToKanji(tk) : null,
            IsKuBo = row.IsKuBo,
            BranchReadingText = _text.FindSandenJunishi(branchKanji, positionLabel)?.Text
                                 ?? "この支・位置の組み合わせの読みがmasterに見つかりませんでした。",
            RokushinReadingText = _text.FindRokushinSanden(rokushinLabel, positionLabel)?.Text
                                 ?? "この六親・位置の組み合わせの読みがmasterに見つかりませんでした。",
        };
    }

    /// <summary>
    /// Steps come from the narrator, while the position guide is composed here from SanDen.
    /// </summary>
    private RikujinRisshikiNavSection BuildRisshikiNav(RikujinChart chart) => new()
    {
        Steps = _risshikiNarrator.Explain(chart),
        PositionGuideText = BuildPositionGuideText(chart),
    };

    private string BuildPositionGuideText(RikujinChart chart)
    {
        // The fixed opening sentence comes first, then one clause per SanDen row with a leading
        // space; a row on KuBo ends with the weakened-force note, any other row with a plain
        // closing.
        var sb = new StringBuilder();
        sb.Append("初伝は物事の発端、中伝は経過、末伝は結末を示します。");
        foreach (var row in chart.SanDen.OrderBy(r => r.Order))
        {
            var position = RikujinTextKeys.PositionLabel(row.Order);
            sb.Append($" {position}の{RikujinTextKeys.ToKanji(row.Branch)}（{TenshouDisplayName(row.Tenshou)}・{RikujinTextKeys.ToTextLabel(row.Rokushin)}）");
            sb.Append(row.IsKuBo ? "は旬空にあたり、力が及びにくい状態です。" : "です。");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Unlike the overview, which shows the chart's single Katai, this lists every Katai id the
    /// analysis judged, plus the Kakukyoku ids.
    /// </summary>
    private RikujinKataiSection BuildKataiSection(RikujinAnalysis analysis) => new()
    {
        Katai = RationaleLabels.ResolveKataiIds(analysis.KataiIds, _text),
        Kakukyoku = RationaleLabels.ResolveKakukyoku(analysis.KakukyokuIds, _text),
    };

    private IReadOnlyList<RikujinSentekiSection> BuildSentekiSections(RikujinChart chart, Gender gender)
    {
        var sections = new List<RikujinSentekiSection>();
        // Every id in RikujinSentekiIds.All gets a section whatever topic was requested; the
        // request's SentekiId only affects the premium selection in Compose.
        foreach (var id in RikujinSentekiIds.All)
        {
            var score = SentekiScore(id, chart, gender);
            // The level uses the unrounded score and rounding below is for display only, so 0.999
            // gives 平 even though it shows as 1.00.
            var level = LevelOf5(score);
            var conclusionText = _text.FindSentekiReading(id, level)?.Text
                                  ?? "この吉凶段階に対応する鑑定文がmasterに見つかりませんでした。";
            sections.Add(new RikujinSentekiSection
            {
                SentekiId = id,
                SentekiLabel = RikujinSentekiIds.Label(id),
                Level = level,
                Score = Math.Round(score, 2),
                LeadText = BuildSentekiLead(id, chart, gender),
                ConclusionText = conclusionText,
            });
        }
        return sections;
    }

    /// <summary>
    /// Any id without its own arm falls to GeneralScore, so every listed topic receives a score.
    /// </summary>
    private double SentekiScore(string sentekiId, RikujinChart chart, Gender gender) => sentekiId switch
    {
        RikujinSentekiIds.Wealth => RokushinPresenceScore(chart, Rokushin.Saizai),
        RikujinSentekiIds.Illness => IllnessScore(chart),
        RikujinSentekiIds.Lost => LostScore(chart),
        RikujinSentekiIds.Waiting => WaitingScore(chart),
        RikujinSentekiIds.Marriage => MarriageScore(chart, gender),
        RikujinSentekiIds.Travel => TravelScore(chart),
        _ => GeneralScore(chart),
    };

    /// <summary>疾病: 三伝の官鬼を凶寄りに数え、白虎が乗っていれば重く見る。
    /// 官鬼が三伝に出ていなければ根自体が薄い。</summary>
    private double IllnessScore(RikujinChart chart)
    {
        // Each 官鬼 row subtracts its weight; 白虎 raises the penalty to 1.5 and KuBo cuts the weight
        // to 40%. Example: one 官鬼 at order 1 under 白虎, not KuBo, gives -1.5 × 1.2 = -1.8, level 凶;
        // the same row on KuBo gives -0.72, level 平.
        var kankiRows = chart.SanDen.Where(r => r.Rokushin == Rokushin.Kanki).ToList();
        if (kankiRows.Count == 0)
        {
            return 2; // 官鬼が三伝に無い＝病みの根が薄い
        }
        return kankiRows.Sum(r =>
        {
            var tenshouPenalty = r.Tenshou == Tenshou.Byakko ? 1.5 : 1.0;
            var positionWeight = PositionWeight(r.Order) * (r.IsKuBo ? 0.4 : 1.0);
            return -tenshouPenalty * positionWeight;
        });
    }

    /// <summary>失物: 妻財の現れ方を主指標に、玄武(隠れて見つかりにくい)なら減点する。</summary>
    private double LostScore(RikujinChart chart)
    {
        // Starts from the 妻財 presence score and takes a flat 1.0 off once if any SanDen row
        // carries 玄武, however many rows do.
        var score = RokushinPresenceScore(chart, Rokushin.Saizai);
        if (chart.SanDen.Any(r => r.Tenshou == Tenshou.Genbu))
        {
            score -= 1.0; // 見つかりにくい暗示
        }
        return score;
    }

    /// <summary>待人: 初伝の天将と末伝の旬空を重く見る。</summary>
    private double WaitingScore(RikujinChart chart)
    {
        // First throws when SanDen has no row of Order 1 or 3, so both positions must be present.
        // Example: a first row marked 吉 gives 1.5, a non-KuBo final row adds 0.5 and ekiba adds
        // 1.0, total 3.0, level 大吉.
        var first = chart.SanDen.First(r => r.Order == 1);
        var last = chart.SanDen.First(r => r.Order == 3);
        var score = TenshouPoint(first.Tenshou) * 1.5;
        score += last.IsKuBo ? -1.5 : 0.5;
        if (HasShinsatsu(chart, "ekiba"))
        {
            score += 1.0; // 動きが生じやすい
        }
        return score;
    }

    /// <summary>婚姻: 用神は女命=官鬼(夫)・男命=妻財(妻)。六合が乗れば加点、昴星・帰魄は減点する。</summary>
    private double MarriageScore(RikujinChart chart, Gender gender)
    {
        // Any gender other than 女 uses 妻財. The 六合 bonus is added only once even when 六合 appears in
        // both SanDen and ShiKa.
        var yoshin = gender == Gender.Female ? Rokushin.Kanki : Rokushin.Saizai;
        var score = RokushinPresenceScore(chart, yoshin);
        if (chart.SanDen.Any(r => r.Tenshou == Tenshou.Rikugo) || chart.ShiKa.Any(r => r.Tenshou == Tenshou.Rikugo))
        {
            score += 1.0; // 六合は和合の暗示として加点
        }
        if (chart.Somon is Somon.Bosei or Somon.Hengin)
        {
            score -= 1.0; // 帰魄・昴星は破局寄り
        }
        return score;
    }

    /// <summary>出行: 駅馬の有無を中心に、三伝の動きの勢いを見る。</summary>
    private double TravelScore(RikujinChart chart)
    {
        double score = HasShinsatsu(chart, "ekiba") ? 2 : 0; // 駅馬は出行判断では決め手になるので単独で大きく動かす
        // Only the middle and final rows (Order 2 and 3) add Tenshou points here. Example: ekiba
        // with both rows marked 吉 gives 4, level 大吉; with 帰魄 it drops to 2, level 吉.
        score += chart.SanDen.Where(r => r.Order is 2 or 3).Sum(r => TenshouPoint(r.Tenshou));
        if (chart.Somon == Somon.Hengin)
        {
            score -= 2; // 帰魄(戻る)
        }
        return score;
    }

    /// <summary>概況: 三伝の天将と宗門を素朴に総合する。</summary>
    private double GeneralScore(RikujinChart chart)
    {
        // Example: Tenshou points 1, 0 and -1 sum to 0; 元首 takes 1.0 and one KuBo row takes 0.5,
        // giving -1.5, level 凶.
        var score = chart.SanDen.Sum(r => TenshouPoint(r.Tenshou));
        // 元首/重審 are katai of the 賊剋 somon, so they are told apart by the katai id.
        score += (chart.Somon, chart.Katai.Value) switch
        {
            (_, "genshu") or (Somon.Shogai, _) or (Somon.Bosei, _) => -1.0, // 主導・障害寄り
            (_, "juushin") or (Somon.Hengin, _) => -0.5,                 // 判断の先送り・戻り
            _ => 0,
        };
        score -= chart.SanDen.Count(r => r.IsKuBo) * 0.5; // 旬空は力が及びにくいので控えめに減点
        return score;
    }

    /// <summary>
    /// Order 1 weighs most and order 3 next; order 2 and any other value get 1.0.
    /// </summary>
    private static double PositionWeight(int order) => order switch
    {
        1 => 1.2,
        3 => 1.1,
        _ => 1.0,
    };

    /// <summary>
    /// Reads the Kikkyo mark of the Tenshou's text entry; a missing entry or any mark other than 吉
    /// or 凶 scores 0.
    /// </summary>
    private double TenshouPoint(Tenshou tenshou) => _text.FindTenshou(RikujinTextKeys.ToTextId(tenshou))?.Kikkyo switch
    {
        "吉" => 1,
        "凶" => -1,
        _ => 0,
    };

    /// <summary>指定六親が三伝にどう現れているかを得点化する(見当たらなければ凶寄り)。</summary>
    private double RokushinPresenceScore(RikujinChart chart, Rokushin target)
    {
        // With no matching row the result is exactly -1, which LevelOf5 maps to 凶 because the 平
        // band excludes -1. Otherwise each row adds point × position weight, cut to 40% on KuBo; a
        // 吉 row at order 3 off KuBo adds 1.1.
        var rows = chart.SanDen.Where(r => r.Rokushin == target).ToList();
        if (rows.Count == 0)
        {
            return -1;
        }
        return rows.Sum(r => TenshouPoint(r.Tenshou) * PositionWeight(r.Order) * (r.IsKuBo ? 0.4 : 1.0));
    }

    /// <summary>
    /// Shinsatsu ids are compared ordinally, so a hit's id must match exactly, case included.
    /// </summary>
    private static bool HasShinsatsu(RikujinChart chart, string id) => chart.Shinsatsu.Any(hit => string.Equals(hit.Id, id, StringComparison.Ordinal));

    /// <summary>
    /// Bands are checked top down: 3 and above 大吉, 1 up to 3 吉, above -1 and below 1 平, above -3
    /// through -1 凶, -3 and below 大凶.
    /// </summary>
    private static string LevelOf5(double score) => score switch
    {
        >= 3 => "大吉",
        >= 1 => "吉",
        > -1 => "平",
        > -3 => "凶",
        _ => "大凶",
    };

    /// <summary>
    /// Arms mirror SentekiScore so each lead describes the factor its score used; the lost lead
    /// adds the 玄武 sentence under the same condition as LostScore's deduction.
    /// </summary>
    private string BuildSentekiLead(string sentekiId, RikujinChart chart, Gender gender) => sentekiId switch
    {
        RikujinSentekiIds.Wealth => DescribeRokushinRows(chart, Rokushin.Saizai, "求財の用神である妻財"),
        RikujinSentekiIds.Illness => BuildIllnessLead(chart),
        RikujinSentekiIds.Lost => DescribeRokushinRows(chart, Rokushin.Saizai, "失物の用神である妻財")
                                  + (chart.SanDen.Any(r => r.Tenshou == Tenshou.Genbu) ? "三伝に玄武が乗る支があり、隠れて見つかりにくい暗示があります。" : string.Empty),
        RikujinSentekiIds.Waiting => BuildWaitingLead(chart),
        RikujinSentekiIds.Marriage => DescribeRokushinRows(
            chart,
            gender == Gender.Female ? Rokushin.Kanki : Rokushin.Saizai,
            gender == Gender.Female ? "婚姻の用神である官鬼（夫の位置）" : "婚姻の用神である妻財（妻の位置）"),
        RikujinSentekiIds.Travel => HasShinsatsu(chart, "ekiba")
            ? "三伝まわりに駅馬が見られ、動きが生じやすい巡りです。" : "駅馬は見当たらず、動きよりも現状維持が読み取りやすい巡りです。",
        _ => $"課式全体は{RikujinTextKeys.ToMethodName(chart.Somon)}により三伝が導かれ、課体は{RationaleLabels.ResolveKatai(chart.Katai.Value, _text).Name}です。",
    };

    private string DescribeRokushinRows(RikujinChart chart, Rokushin target, string label)
    {
        // Each matching row yields one sentence, joined with no separator; the KuBo note is
        // appended only to sentences for rows on KuBo.
        var rows = chart.SanDen.Where(r => r.Rokushin == target).ToList();
        if (rows.Count == 0)
        {
            return label + "は三伝に現れていません。";
        }
        return string.Concat(rows.Select(r => $"{label}は{RikujinTextKeys.PositionLabel(r.Order)}の{RikujinTextKeys.ToKanji(r.Branch)}にあり、{TenshouDisplayName(r.Tenshou)}が乗っています。{(r.IsKuBo ? "旬空のため勢いは弱まっています。" : string.Empty)}"));
    }

    private string BuildIllnessLead(RikujinChart chart)
    {
        // Uses the same 官鬼 filter as IllnessScore, so the lead and the score agree on whether 官鬼
        // is present.
        var kankiRows = chart.SanDen.Where(r => r.Rokushin == Rokushin.Kanki).ToList();
        if (kankiRows.Count == 0)
        {
            return "疾病の用神である官鬼は三伝に現れていません。病症の根が薄いことを示します。";
        }
        return string.Concat(kankiRows.Select(r => $"官鬼は{RikujinTextKeys.PositionLabel(r.Order)}の{RikujinTextKeys.ToKanji(r.Branch)}にあり、{TenshouDisplayName(r.Tenshou)}が乗っています。{(r.IsKuBo ? "旬空のため勢いは弱まっています。" : string.Empty)}"));
    }

    private string BuildWaitingLead(RikujinChart chart)
    {
        // Same First lookups as WaitingScore, so rows of Order 1 and 3 must exist here too.
        var first = chart.SanDen.First(r => r.Order == 1);
        var last = chart.SanDen.First(r => r.Order == 3);
        var lastNote = last.IsKuBo ? "旬空にあたり、来訪が遅れやすい形です。" : "旬空ではなく、動きが読み取りやすい形です。";
        return $"待人の用神とする初伝は{RikujinTextKeys.ToKanji(first.Branch)}（{TenshouDisplayName(first.Tenshou)}）です。"
               + $"末伝の{RikujinTextKeys.ToKanji(last.Branch)}は{lastNote}";
    }

    /// <summary>
    /// Shinsatsu hits are turned into display labels through the text repository.
    /// </summary>
    private RikujinShinsatsuSection BuildShinsatsuSection(RikujinChart chart) => new()
    {
        Hits = RationaleLabels.ResolveShinsatsu(chart.Shinsatsu, _text),
    };

    /// <summary>
    /// Returns null when the analysis has no Nenmei, leaving that section absent; the direction
    /// label depends on gender alone, and every gender other than 女 gets the male wording.
    /// </summary>
    private static RikujinNenmeiSection? BuildNenmeiSection(RikujinAnalysis analysis, Gender gender)
    {
        var nenmei = analysis.Nenmei;
        if (nenmei is null)
        {
            return null;
        }

        return new RikujinNenmeiSection
        {
            NenmeiBranchKanji = RikujinTextKeys.ToKanji(nenmei.NenmeiBranch),
            KounenBranchKanji = RikujinTextKeys.ToKanji(nenmei.KounenBranch),
            Age = nenmei.Age,
            DirectionLabel = gender == Gender.Female ? "女命（1歳申から逆行）" : "男命（1歳寅から順行）",
        };
    }

    /// <summary>AIへ渡す素データ用の集約テキスト。課体は判定済みの値を使う(再判定しない)。</summary>
    public string BuildAiSummary(RikujinChart chart, RikujinAnalysis analysis)
    {
        var sb = new StringBuilder();
        // Times are formatted as yyyy-MM-dd HH:mm and labelled JST; the value is written as the
        // chart holds it, with no time zone conversion.
        sb.AppendLine($"【六壬神課 課式サマリー】日時={chart.Moment:yyyy-MM-dd HH:mm}（JST）");
        sb.AppendLine($"四柱: 年柱={RikujinTextKeys.ToKanji(chart.Pillars.Year)}／月柱={RikujinTextKeys.ToKanji(chart.Pillars.Month)}／"
                    + $"日柱={RikujinTextKeys.ToKanji(chart.Pillars.Day)}／時柱={RikujinTextKeys.ToKanji(chart.Pillars.Hour)}");
        sb.AppendLine($"節気: {chart.SolarTerm.TermName}（交節={chart.SolarTerm.OnsetJst:yyyy-MM-dd HH:mm}、"
                    + $"次節気={chart.SolarTerm.NextTermName} {chart.SolarTerm.NextOnsetJst:yyyy-MM-dd HH:mm}）");
        sb.AppendLine($"月将={RikujinTextKeys.ToKanjiName(chart.Getsusho)}（{RikujinTextKeys.ToKanji(chart.GetsushoBranch)}）／"
                    + $"占時={RikujinTextKeys.ToKanji(chart.SenJi)}／offset={chart.Offset}");
        sb.AppendLine($"日干の寄宮={RikujinTextKeys.ToKanji(chart.KiguBranch)}");
        sb.AppendLine($"貴人={RikujinTextKeys.ToKanji(chart.KijinBranch)}（{RikujinTextKeys.ToLabel(chart.DayNight)}・{RikujinTextKeys.ToLabel(chart.IsKijinJunpu)}）");
        sb.AppendLine("天地盤12対応（地盤→天盤・天将）:");
        // One line per Branch enum value in declaration order; TenPan and TenshouByEarth are
        // indexed with every value, so both need an entry for each branch.
        foreach (var earthPosition in Enum.GetValues<Branch>())
        {
            var tenPanBranch = chart.TenPan[earthPosition];
            var tenshou = chart.TenshouByEarth[earthPosition];
            sb.AppendLine($"- 地盤{RikujinTextKeys.ToKanji(earthPosition)} → 天盤{RikujinTextKeys.ToKanji(tenPanBranch)}／天将={TenshouDisplayName(tenshou)}");
        }
        sb.AppendLine($"四課（不備={(chart.IsFubi ? "あり（3課化）" : "なし")}）:");
        // ShiKa is sorted by Index as in BuildShika; here a null Tonkan is written as 無(空亡)
        // instead of being left empty.
        foreach (var row in chart.ShiKa.OrderBy(r => r.Index))
        {
            sb.AppendLine($"- 第{row.Index}課: 上={RikujinTextKeys.ToKanji(row.Upper)}（{TenshouDisplayName(row.Tenshou)}）／"
                        + $"下={RikujinTextKeys.ToKanji(row.Lower)}／旬遁干: 上={(row.TonkanUpper is { } tu ? RikujinTextKeys.ToKanji(tu) : "無(空亡)")}・"
                        + $"下={(row.TonkanLower is { } tl ? RikujinTextKeys.ToKanji(tl) : "無(空亡)")}／剋={RikujinTextKeys.ToLabel(row.Koku)}");
        }
        sb.AppendLine($"宗門={RikujinTextKeys.ToMethodName(chart.Somon)}／判定根拠={chart.SomonReason}");
        // The chart's single Katai is always written, while the list of judged Katai ids follows
        // only when it is non-empty.
        var katai = RationaleLabels.ResolveKatai(chart.Katai.Value, _text);
        sb.AppendLine($"課体={katai.Name}（{katai.Method}）");
        if (analysis.KataiIds.Count > 0)
        {
            var kataiNames = RationaleLabels.ResolveKataiIds(analysis.KataiIds, _text).Select(k => k.Name);
            sb.AppendLine($"成立した課体（複数可）: {string.Join("、", kataiNames)}");
        }
        sb.AppendLine(analysis.KakukyokuIds.Count > 0
            ? $"成立した特殊格: {analysis.KakukyokuIds.Count}件（名称は現在準備中）"
            : "成立した特殊格: なし");
        sb.AppendLine("三伝:");
        foreach (var row in chart.SanDen.OrderBy(r => r.Order))
        {
            sb.AppendLine($"- {RikujinTextKeys.PositionLabel(row.Order)}: {RikujinTextKeys.ToKanji(row.Branch)}／"
                        + $"天将={TenshouDisplayName(row.Tenshou)}／六親={RikujinTextKeys.ToTextLabel(row.Rokushin)}／"
                        + $"旬遁干={(row.Tonkan is { } tk ? RikujinTextKeys.ToKanji(tk) : "無(空亡)")}／旬空={(row.IsKuBo ? "該当" : "非該当")}");
        }
        sb.AppendLine($"旬空（空亡）2支: {string.Join("・", chart.KuBo.Select(b => RikujinTextKeys.ToKanji(b)))}");
        // Each hit is written as its name with the branch kanji in parentheses, or a fixed none
        // line when there are no hits.
        sb.AppendLine(chart.Shinsatsu.Count > 0
            ? $"神殺: {string.Join("・", chart.Shinsatsu.Select(h => h.Name + "(" + RikujinTextKeys.ToKanji(h.Branch) + ")"))}"
            : "神殺: なし");
        // The Nenmei line appears only when the analysis produced one, matching the null case of
        // BuildNenmeiSection.
        if (analysis.Nenmei is { } nenmei)
        {
            sb.AppendLine($"年命={RikujinTextKeys.ToKanji(nenmei.NenmeiBranch)}／行年={RikujinTextKeys.ToKanji(nenmei.KounenBranch)}／年齢(虚歳)={nenmei.Age}");
        }
        return sb.ToString();
    }

    /// <summary>天将表示名（テキストリポジトリ由来、見つからなければ列挙名）。</summary>
    private string TenshouDisplayName(Tenshou tenshou) => _text.FindTenshou(RikujinTextKeys.ToTextId(tenshou))?.Name ?? tenshou.ToString();
}
