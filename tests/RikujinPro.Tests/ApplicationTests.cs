/*
 * Tests of the Application part (005): the reading, the compatibility and complete reports, the
 * data each export is built from, and the text and calendar exporters. Everything is resolved from
 * a provider registered the way App.ConfigureServices registers it, on the shipped master CSVs and
 * text master, with PremiumReadingLibrary.Enabled set as App sets it for the premium edition. The
 * reference chart is the one CoreTests works out by hand: 2026-09-01 02:12, standard rules, 重審課,
 * 三伝 酉（朱雀・子孫・旬空）丑（天空・兄弟）巳（太陰・父母）; 天将 marks come from the text master
 * (朱雀 天空 凶, 太陰 吉).
 */
using FortuneKit.Application.Practice;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Compatibility;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;
using RikujinPro.Text;
using Xunit;

namespace RikujinPro.Tests;

/// <summary>The readings and operations of 005, plus the rules and error paths they rest on.</summary>
public sealed class ApplicationTests : IDisposable
{
    /// <summary>
    /// Most tests share this moment. The Diff, RuleSetComparison, Digest and Sns tests use their
    /// own dates, so their expectations are not tied to the reference chart.
    /// </summary>
    private static readonly DateTime Moment = new(2026, 9, 1, 2, 12, 0);
    /// <summary>
    /// Its 年命 巳, 行年 未 and 虚歳 38 recur in the Reading, Compatibility, MonthlyDeep, FamilyMatrix and
    /// Cockpit expectations below.
    /// </summary>
    private static readonly DateOnly Birth = new(1990, 1, 20);
    private static readonly RikujinProfile Standard = RikujinProfilePresets.Standard;

    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own folder under
    /// the temp path. The provider and the exporter tests write below it, and Dispose removes it.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "rikujin-application-tests", Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _services;

    public ApplicationTests() => _services = TestServices.Build(_dir);

    /// <summary>
    /// The provider is disposed first, and the folder is deleted only if it exists, because
    /// Directory.Delete throws on a missing path.
    /// </summary>
    public void Dispose()
    {
        _services.Dispose();
        if (Directory.Exists(_dir)) Directory.Delete(_dir, recursive: true);
    }

    /// <summary>
    /// GetRequiredService throws when a type is not registered, so a missing registration fails the
    /// test at this call rather than later as a null.
    /// </summary>
    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Every reading is for customer 山田 (id c1) under the Standard profile. A null senJi passes no
    /// 占時; the Somon theory sets one to force 返吟 or 伏吟. The default 占的 is general.
    /// </summary>
    private RikujinReadingDocument Compose(DateTime moment, DateOnly? birth = null, Gender gender = Gender.Unknown, Branch? senJi = null, string senteki = "general")
        => Get<RikujinReadingComposer>().Compose(new RikujinReadingRequest("山田", "c1", moment, Standard, senteki, senJi, birth, gender));

    [Fact]
    public void Reading_ComposesEverySectionOfTheReferenceChart()
    {
        // A female birth makes 官鬼 the marriage 用神 and adds the 年命 entries to the summary; both are
        // asserted below.
        var doc = Compose(Moment, Birth, Gender.Female);

        var ov = doc.Overview;
        // Comparing one tuple reports all five overview fields in a single failure message.
        Assert.Equal(("juushin", "重審課", "賊剋法", "太乙", "巳"), (ov.Katai.Id, ov.Katai.Name, ov.SomonMethodName, ov.GetsushoName, ov.GetsushoBranchKanji));
        // 第1課 上酉 is void in the 甲戌 decade, so its 旬遁干 stays null.
        Assert.Equal("酉/巳/朱雀/- 丑/酉/天空/丁 午/寅/天后/壬 戌/午/六合/甲",
            string.Join(" ", doc.Shika.Select(r => $"{r.UpperKanji}/{r.LowerKanji}/{r.TenshouName}/{r.TonkanUpperKanji ?? "-"}")));
        // Each 三伝 row is flattened to label, branch, 天将, 六親 and 旬遁干, with "-" for a null 旬遁干. 初伝 酉
        // is void, so its 旬遁干 is null, the same as the 第1課 upper 酉 above.
        Assert.Equal("初伝酉朱雀子孫- 中伝丑天空兄弟丁 末伝巳太陰父母辛",
            string.Join(" ", doc.Sanden.Select(r => r.PositionLabel + r.BranchKanji + r.TenshouName + r.RokushinLabel + (r.TonkanKanji ?? "-"))));
        Assert.Equal("初伝に酉（金の支）が立つ形は、事の発端に整えて仕上げる力が表れることを示します。", doc.Sanden[0].BranchReadingText);
        Assert.Equal("初伝に子孫が出る形は、事の発端に楽しみや安らぎ、解決の力が関わってくることを示します。", doc.Sanden[0].RokushinReadingText);
        // This chart has a single 課体 and no 格局.
        Assert.Equal(["重審課"], doc.KataiSection.Katai.Select(k => k.Name));
        Assert.Empty(doc.KataiSection.Kakukyoku);
        // Hits are listed in order and 空亡 appears twice, so both the count and the order are
        // checked. Index 2, read on the next line, is 駅馬.
        Assert.Equal("空亡 空亡 駅馬 桃花 華蓋 劫殺", string.Join(" ", doc.Shinsatsu.Hits.Select(h => h.Name)));
        Assert.Equal("日支の三合から定まる神殺で、移動や動きの兆しを示します。", doc.Shinsatsu.Hits[2].Meaning);

        // Scores by hand: 総合 −1−1+1, 重審 −0.5, one void −0.5 = −2 (凶); 求財/失物 no 妻財 = −1 (凶);
        // 疾病 no 官鬼 = 2 (吉); 待人 朱雀 −1.5, 末伝 not void +0.5, 駅馬 +1 = 0 (平);
        // 婚姻 (女命) no 官鬼 −1, 六合 in 四課 +1 = 0 (平); 出行 駅馬 2, 天空 −1, 太陰 +1 = 2 (吉).
        Assert.Equal("general:凶:-2 wealth:凶:-1 illness:吉:2 lost:凶:-1 waiting:平:0 marriage:平:0 travel:吉:2",
            string.Join(" ", doc.Senteki.Select(s => $"{s.SentekiId}:{s.Level}:{s.Score}")));
        // By the order asserted above, Senteki[0] is general (凶, −2) and Senteki[5] is marriage.
        Assert.Equal("総合には障りが見えるため、無理をせず準備と確認を重ねてください。", doc.Senteki[0].ConclusionText);
        Assert.Equal("婚姻の用神である官鬼（夫の位置）は三伝に現れていません。", doc.Senteki[5].LeadText);
        // The expected substring begins with a space, so the void-初伝 sentence must follow earlier
        // text in the guide.
        Assert.Contains(" 初伝の酉（朱雀・子孫）は旬空にあたり、力が及びにくい状態です。", doc.RisshikiNav.PositionGuideText);
        Assert.Contains("課体=重審課（賊剋法）", doc.AiSummary);
        // The summary carries the 年命 entry only because a birth date was given; the theory below
        // checks the case without one.
        Assert.Contains("年命=巳／行年=未／年齢(虚歳)=38", doc.AiSummary);

        // Premium: one group per library that has passages for this chart; the guide only in the complete report.
        Assert.Equal(
            ["天将と六親の深読み", "課体と占的の深読み", "初伝・中伝・末伝の支の深読み", "六親と占的の深読み",
             "天将と人生領域の深読み", "星の働きの深読み", "生まれ年と巡り年の深読み", "九宗門の読み筋の深読み"],
            doc.PremiumDeepReadings.Select(g => g.Heading));
    }

    [Theory]
    // 1990-01-20 is before 立春 → 己巳 → 年命 巳, 虚歳 38; 男命 from 寅 forward → 卯, 女命 from 申 backward → 未.
    [InlineData(true, Gender.Female, "巳/未/38/女命（1歳申から逆行）", "官鬼（夫の位置）")]
    [InlineData(true, Gender.Male, "巳/卯/38/男命（1歳寅から順行）", "妻財（妻の位置）")]
    [InlineData(false, Gender.Unknown, null, "妻財（妻の位置）")]
    public void Reading_BirthDateAndGender_SetNenmeiAndTheMarriageYoshin(bool withBirth, Gender gender, string? nenmei, string yoshin)
    {
        // Without a birth date and with Unknown gender, 年命 is null and the marriage 用神 is 妻財, the
        // same as for a man.
        var doc = Compose(Moment, withBirth ? Birth : null, gender);

        // The 年命 is flattened to 年命/行年/age/direction, or null when absent, so one InlineData
        // column covers both cases. The age is 38 rather than 37 because the pre-立春 birth counts
        // from the 己巳 year 1989: 2026 − 1989 + 1 = 38.
        Assert.Equal(nenmei, doc.Nenmei is { } n ? $"{n.NenmeiBranchKanji}/{n.KounenBranchKanji}/{n.Age}/{n.DirectionLabel}" : null);
        Assert.Contains(yoshin, doc.Senteki.Single(s => s.SentekiId == "marriage").LeadText);
        // A "年命=" entry appears in the summary exactly when a birth date was given.
        Assert.Equal(withBirth, doc.AiSummary.Contains("年命="));
    }

    [Theory]
    // 元首 (katai id): 朱雀−1 螣蛇−1 貴人+1, −1 → −2.
    [InlineData("2026-09-03 12:00", null, "genshu", -2.0, -2.2, 2.0)]
    // 渉害 (己酉, four 賊, 陰 巳・未 tie): 天后+1 勾陳−1 玄武−1, −1 → −2; 婚姻 妻財 子 勾陳 −1; 出行 2−1−1 → 0.
    [InlineData("2026-08-03 02:12", null, "shougai", -2.0, -1.0, 0.0)]
    // 占時 亥 under 月将 巳 is 返吟: 白虎 螣蛇 白虎 −3, −0.5, void −0.5 → −4; 婚姻 −1 −1 → −2; 出行 2−1−1 −2 → −2.
    [InlineData("2026-09-01 02:12", Branch.I, "hangin", -4.0, -2.0, -2.0)]
    // 占時 巳 is 伏吟, which takes no 宗門 deduction: 勾陳 白虎 螣蛇 −3, void −0.5 → −3.5; 出行 2−1−1 → 0.
    [InlineData("2026-09-01 02:12", Branch.Mi, "fukugin", -3.5, -1.0, 0.0)]
    public void Reading_SomonAndKatai_ShiftTheScores(string moment, Branch? senJi, string katai, double general, double marriage, double travel)
    {
        // The 返吟 and 伏吟 rows keep the reference moment and change only the 占時, so their
        // differences from −2 come from the 宗門 alone.
        var doc = Compose(DateTime.Parse(moment), senJi: senJi);

        // Single fails the test if a 占的 id is missing or repeated.
        double Score(string id) => doc.Senteki.Single(s => s.SentekiId == id).Score;
        Assert.Equal((katai, general, marriage, travel), (doc.Overview.Katai.Id, Score("general"), Score("marriage"), Score("travel")));
    }

    [Theory]
    // A 年命 巳 (1990-01-20); B 申 (1992 壬申) 六合, 亥 (1995 乙亥) 対冲, 午 (1990 庚午) neither.
    [InlineData("1992-06-01", "申", true, false, "六合の関係")]
    [InlineData("1995-06-01", "亥", false, true, "対冲（六冲）の関係")]
    [InlineData("1990-06-01", "午", false, false, "いずれの関係にもなく")]
    public void Compatibility_ReadsTwoNenmeiOnOneSharedChart(string birthB, string nenmeiB, bool liuHe, bool chong, string note)
    {
        // Both people are read on one chart at the reference moment. A is the 1990-01-20 woman;
        // only B's birth date varies between rows.
        var doc = Get<IRikujinCompatibilityComposer>().Compose(new RikujinCompatibilityRequest(
            new RikujinCompatibilityPerson("A", "1", Birth, Gender.Female),
            new RikujinCompatibilityPerson("B", "2", DateOnly.Parse(birthB), Gender.Male),
            Moment, Standard));

        // The shared chart is the reference 重審課, and A's 年命 巳 and 行年 未 match the single-person
        // reading of the same birth.
        Assert.Equal(("juushin", Branch.Mi, Branch.Hitsuji), (doc.SharedChart.Katai.Value, doc.PersonANenmei.NenmeiBranch, doc.PersonANenmei.KounenBranch));
        // 六合 and 対冲 are independent flags; the 午 row has both false.
        Assert.Equal((liuHe, chong), (doc.IsNenmeiLiuHe, doc.IsNenmeiChong));
        // RelationshipNotes is positional: [0] explains 年命, [1] states the relation and [3] names
        // B's 年命.
        Assert.StartsWith("年命とは、", doc.RelationshipNotes[0]);
        Assert.Contains(note, doc.RelationshipNotes[1]);
        Assert.Contains($"対象者Bの年命は{nenmeiB}", doc.RelationshipNotes[3]);
        Assert.Contains($"対象者B: 年命={nenmeiB}", doc.AiSummary);
        // A pair gets two premium groups, against eight for the single reading of the same chart.
        Assert.Equal(["共通課式の深読み", "二人の天将関係の深読み"], doc.PremiumDeepReadings.Select(g => g.Heading));
    }

    [Fact]
    public void CompleteReport_BuildsTheRowsAndTheFullText()
    {
        var report = Get<RikujinCompleteReportBuilder>().Build(Compose(Moment, Birth, Gender.Female));

        // The first row marks the report kind as complete, with an empty note.
        Assert.Equal(new ReadingLineDto("完全鑑定書", "種別", "complete", ""), report.Lines[0]);
        // Distinct keeps first-seen order, so this also fixes the order of the groups, not only
        // which groups exist.
        Assert.Equal(["完全鑑定書", "課式概要", "天地盤", "四課", "三伝", "課体詳細", "占的別", "神殺", "年命行年", "立式ナビ"],
            report.Lines.Select(l => l.Group).Distinct());
        // The property pattern matches a whole row. The note joins 旬遁干 無 and 旬空 with a full-width
        // space because 初伝 酉 is void and has no 旬遁干.
        Assert.Contains(report.Lines, l => l is { Group: "三伝", Label: "初伝（発端）", Value: "酉／朱雀／子孫", Note: "旬遁干 無　旬空" });
        // Headings are the lines that start with 【. TrimEnd drops a trailing \r that CRLF text
        // leaves after the split on \n, so exact comparisons still match.
        var headings = report.ReadingText.Split('\n').Where(l => l.StartsWith('【')).Select(l => l.TrimEnd()).ToList();
        // Premium: every 占的's guide, the deep readings with the reading guide, then the V2 guides, then the summary.
        Assert.Equal(7, headings.Count(h => h.StartsWith("【占的別の用神ガイド")));
        Assert.Contains("【年命・行年の読み】", headings);
        Assert.Contains("【課式の読み方手引き】", headings);
        Assert.Contains("【課体ガイド（重審課）】", headings);
        // The summary must be the very last heading.
        Assert.Equal("【総合所見】", headings[^1]);
    }

    [Fact]
    public void Calendar_ListsEveryDayAndTheGetsushoSwitch()
    {
        var (days, switches) = Get<RikujinProToolsBuilder>().BuildCalendar(Standard, 2026, 9);

        // September has 30 days, one row each; row index = day − 1.
        Assert.Equal(30, days.Count);
        // 戊 day, 旧法: 昼 丑 (占時 午), 夜 未 (占時 子).
        Assert.Equal(new RikujinCalendarDayRow(new(2026, 9, 1), "火", "戊寅", "太乙", "巳", "丑", "未", "申酉", ""), days[0]);
        // Under the 中気 standard, the only 月将 switch in September is the one at 秋分.
        var sw = Assert.Single(switches);
        Assert.Equal((new DateTime(2026, 9, 23, 9, 6, 0), "秋分", "太乙", "巳", "天罡", "辰"), (sw.Moment, sw.TermName, sw.FromName, sw.FromBranch, sw.ToName, sw.ToBranch));
        // days[22] is 09-23; its note names both the term and the switch at the same minute.
        Assert.Equal("秋分 09:06交節　09:06に月将が太乙（巳）から天罡（辰）へ", days[22].Note);
        // days[6] is 09-07. 白露 is a 節, so under the 中気 standard it gets a term note but no 月将
        // switch.
        Assert.Equal("白露 23:42交節", days[6].Note);
    }

    [Fact]
    public void Digest_ReadsOneNoonChartPerDay_AndNoneForZeroDays()
    {
        var tools = Get<RikujinProToolsBuilder>();

        var rows = tools.BuildDigest(Standard, new DateOnly(2026, 9, 1), 3);

        // Three rows for 09-01 to 09-03, one per day, with day pillars running 戊寅, 己卯, 庚辰.
        Assert.Equal("戊寅比用課 己卯重審課 庚辰元首課", string.Join(" ", rows.Select(r => r.DayPillar + r.Katai)));
        // Shoden is formatted as branch（天将・六親）; 子 here matches the first branch of the Sns sanden
        // card for the same day.
        Assert.Equal("子（天后・妻財）", rows[0].Shoden);
        // Zero days gives an empty list rather than an exception.
        Assert.Empty(tools.BuildDigest(Standard, new DateOnly(2026, 9, 1), 0));
    }

    [Fact]
    public void Techo_ComparesBothBoundariesAndListsKijinAndDecades()
    {
        var techo = Get<RikujinProToolsBuilder>().BuildTecho(Standard, 2026);

        // Under 中気 each list has twelve entries, one per month.
        Assert.Equal(("中気基準", 12, 12, 12), (techo.BoundaryLabel, techo.ActiveSwitches.Count, techo.Compare.Count, techo.Months.Count));
        // Compare[0] pairs January's 中気 (大寒) with its 節 (小寒) for 神后（子）.
        Assert.Equal(("神后", "子", "大寒", "小寒"), (techo.Compare[0].GetsushoName, techo.Compare[0].GetsushoBranch, techo.Compare[0].ChukiTerm, techo.Compare[0].SetsuTerm));
        // 旧法 歌訣: 甲戊庚 牛羊, 乙己 鼠猴, 丙丁 猪鶏, 辛 馬虎, 壬癸 蛇兎.
        Assert.Equal("甲丑未 乙子申 丙亥酉 丁亥酉 戊丑未 己子申 庚丑未 辛午寅 壬巳卯 癸巳卯",
            string.Join(" ", techo.KijinTable.Select(k => k.Stem + k.DayBranch + k.NightBranch)));
        // Months[8] is September, which opens under 太乙（巳） until the 秋分 switch seen in the calendar
        // test.
        Assert.Equal("太乙（巳）", techo.Months[8].FirstGetsusho);
        // Four 旬 touch September, in order, each with its void pair. Every 旬 starts ten days after
        // the one before, so its void pair steps back two branches: 申酉, 午未, 辰巳, 寅卯.
        Assert.Equal("甲戌旬申酉 甲申旬午未 甲午旬辰巳 甲辰旬寅卯", string.Join(" ", techo.Months[8].Xun.Select(x => x.XunName + x.KuBo)));
        // The 節 preset changes the boundary label.
        Assert.Equal("節基準（月建と六合）", Get<RikujinProToolsBuilder>().BuildTecho(RikujinProfilePresets.Setsu, 2026).BoundaryLabel);
    }

    [Fact]
    public void Diff_ListsOnlyWhatChanged_WithTheNewReadings()
    {
        var tools = Get<RikujinProToolsBuilder>();

        var same = tools.BuildDiff(Standard, "山田", Moment, Moment);
        var diff = tools.BuildDiff(Standard, "山田", new DateTime(2026, 8, 15, 2, 12, 0), Moment, "marriage", Birth, Gender.Female);

        // Changes and UnchangedLabels split the same seven labels; the last label is the chosen
        // 占的's 用神. Identical moments put all seven (ending in 総合の用神) in unchanged and give no
        // readings. Below, six change and only 四課の不備 stays, ending in 婚姻の用神.
        Assert.Empty(same.Changes);
        Assert.Equal(["課体", "宗門（三伝の導き方）", "四課の不備", "初伝", "中伝", "末伝", "総合の用神"], same.UnchangedLabels);
        Assert.Empty(same.Readings);
        // 08-15 (比用課 未・子・巳) holds 官鬼 at 巳, the woman's 用神; 09-01 (重審課 酉・丑・巳) holds none.
        Assert.Equal(["課体", "宗門（三伝の導き方）", "初伝", "中伝", "末伝", "婚姻の用神"], diff.Changes.Select(c => c.Label));
        Assert.Equal(("比用課", "重審課"), (diff.PastKatai, diff.NowKatai));
        Assert.Equal(["四課の不備"], diff.UnchangedLabels);
        Assert.Equal("課体が重審課に切り替わりました", diff.Readings[0].Title);
        // The last change is the marriage 用神: at the past moment it is 末伝 巳 (玄武), and now it is
        // absent.
        Assert.Equal(("末伝の巳（玄武）", "三伝に現れていません"), (diff.Changes[^1].Past, diff.Changes[^1].Now));
        // There are five readings for six changes, so not every change gets its own reading.
        Assert.Equal(5, diff.Readings.Count);
    }

    [Fact]
    public void MonthlyDeep_ReadsEachMonthAtItsGetsushoSwitch()
    {
        var builder = Get<RikujinMonthlyDeepBuilder>();

        var months = builder.Build(Standard, 2026, "山田", "marriage", Birth, Gender.Female);

        // Twelve entries, each at a 中気, from 大寒 to 冬至.
        Assert.Equal("大寒 雨水 春分 穀雨 小満 夏至 大暑 処暑 秋分 霜降 小雪 冬至", string.Join(" ", months.Select(m => m.TermName)));
        var sep = months[8];
        // The reading is taken at the switch moment itself, so the 月将 is already 天罡（辰）, and all
        // seven 占的 are scored.
        Assert.Equal((new DateTime(2026, 9, 23, 9, 6, 0), "月将 天罡（辰）", 7), (sep.Moment, sep.GetsushoLine, sep.SentekiLevels.Count));
        Assert.Equal("年命 巳・行年 未（虚歳38）", sep.NenmeiLine);
        // Without a birth date the 年命 line is null rather than empty.
        Assert.Null(builder.Build(Standard, 2026, "山田")[8].NenmeiLine);
    }

    [Fact]
    public void RuleSetComparison_ComparesEachProfileWithTheStandard()
    {
        var user = RikujinProfilePresets.UserDefined(YuejiangBoundary.Setsu, KijinMethod.Shinpo, ShogaiMethod.Kojo);

        // On 08-15 中気 still gives 勝光 but 節 gives 太乙, so only the 節 columns differ.
        var entries = Get<RikujinRuleSetComparisonBuilder>().Build("山田", new DateTime(2026, 8, 15, 2, 12, 0), "general", user);

        // Seven entries: the standard first, then six others, the last being the user-defined
        // profile.
        Assert.Equal(7, entries.Count);
        // Only the first entry is the baseline.
        Assert.Equal([true, false, false, false, false, false, false], entries.Select(e => e.IsBaseline));
        Assert.Equal(("標準（中気基準）", "月将：中気基準／貴人：旧法／渉害：深浅法", "勝光（午）", "比較の基準（標準条件）"),
            (entries[0].Name, entries[0].Axes, entries[0].Getsusho, entries[0].DifferenceMemo));
        // entries[1] moves to 太乙（巳）, and its memo lists every part that differs from the baseline.
        Assert.Equal(("太乙（巳）", "月将・宗門・課体・初伝・中伝・末伝・吉凶が標準と異なります"), (entries[1].Getsusho, entries[1].DifferenceMemo));
        // Entries 2 to 5 give the same result as the standard on this date.
        Assert.All(entries.Skip(2).Take(4), e => Assert.Equal("標準と同一結果", e.DifferenceMemo));
        Assert.Equal(("ユーザー定義", "月将：節基準／貴人：新法／渉害：孤虚法"), (entries[6].Name, entries[6].Axes));
    }

    [Fact]
    public void FamilyMatrix_PairsEveryTwoMembers()
    {
        var result = Get<RikujinFamilyMatrixBuilder>().Build(
            [new("A", "1", Birth, Gender.Female), new("B", "2", new(1992, 6, 1), Gender.Male), new("C", "3", new(1995, 6, 1), Gender.Male)],
            Moment, Standard);

        // Ages are 虚歳: births in June 1992 and June 1995 (after 立春) give 2026 − 1992 + 1 = 35 and
        // 2026 − 1995 + 1 = 32.
        Assert.Equal("巳未38 申子35 亥酉32", string.Join(" ", result.Members.Select(m => m.NenmeiBranch + m.KounenBranch + m.Age)));
        // Pairs are indexed i<j in member order; three members give three pairs. A–B (巳申) is 六合
        // and A–C (巳亥) is 対冲.
        Assert.Equal("0-1六合 0-2対冲 1-2どちらでもない", string.Join(" ", result.Pairs.Select(p => $"{p.IndexA}-{p.IndexB}{p.Relation}")));
        Assert.StartsWith("2026年9月1日 02:12に立てた1つの課式（標準（中気基準））", result.SharedChartLine);
    }

    [Fact]
    public void FamilyMatrix_RefusesOnePerson_AndKeepsTheFirstSix()
    {
        var builder = Get<RikujinFamilyMatrixBuilder>();
        var people = Enumerable.Range(0, 7).Select(i => new RikujinFamilyMatrixBuilder.Person($"P{i}", $"{i}", new(1990 + i, 6, 1), Gender.Male)).ToList();

        // Fewer than two people throws an ArgumentException whose ParamName is people.
        Assert.Equal("people", Assert.Throws<ArgumentException>(() => builder.Build(people.Take(1).ToList(), Moment, Standard)).ParamName);
        var result = builder.Build(people, Moment, Standard);
        // The seven people are cut to the first six, and six members give 6·5/2 = 15 pairs.
        Assert.Equal((6, 15), (result.Members.Count, result.Pairs.Count));

        // The form's candidates: blank names and unregistered birth dates are dropped, newest first, 2 at least.
        var candidates = new FamilyMemberSelector.Candidate[]
        {
            new("1", "A", Birth, Gender.Female, new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero)),
            new("2", " ", Birth, Gender.Male, new(2026, 3, 1, 0, 0, 0, TimeSpan.Zero)),
            new("3", "C", default, Gender.Male, new(2026, 3, 1, 0, 0, 0, TimeSpan.Zero)),
            new("4", "D", Birth, Gender.Male, new(2026, 2, 1, 0, 0, 0, TimeSpan.Zero)),
            new("5", "E", Birth, Gender.Male, new(2025, 2, 1, 0, 0, 0, TimeSpan.Zero)),
        };
        // Candidate 2 is dropped for a blank name and 3 for a default birth date. Of 1, 4 and 5,
        // the newest are 4 (2026-02) and then 1 (2026-01). A requested count of 0 still yields
        // two, the minimum.
        Assert.Equal(["4", "1"], FamilyMemberSelector.SelectRecent(candidates, 0).Select(c => c.CustomerId));
    }

    [Theory]
    // Beginner hides only steps 1 and 3 and asks four questions; Intermediate hides all seven and asks seven.
    [InlineData(LecturerKitLevel.Beginner, "1 3", 4)]
    [InlineData(LecturerKitLevel.Intermediate, "1 2 3 4 5 6 7", 7)]
    public void LecturerKit_MasksAndAsksByLevel(LecturerKitLevel level, string masked, int quizCount)
    {
        var doc = Compose(Moment);
        var text = Get<RikujinTextRepository>();

        var steps = RikujinLecturerKitContentBuilder.BuildSteps(doc, level);
        var quiz = RikujinLecturerKitContentBuilder.BuildQuiz(text, doc, level);
        var faq = RikujinLecturerKitContentBuilder.BuildFaq(text, doc);

        // Seven steps at either level; only the masking differs.
        Assert.Equal(7, steps.Count);
        Assert.Equal(masked, string.Join(" ", steps.Where(s => s.IsMasked).Select(s => s.No)));
        // Step 1's result is the reference chart's 月将.
        Assert.Equal("月将は太乙（巳）", steps[0].Result);
        Assert.Equal(quizCount, quiz.Count);
        // Every question has exactly one correct choice, and that choice's text equals the answer
        // text.
        Assert.All(quiz, q => Assert.Equal(q.AnswerText, Assert.Single(q.Choices, c => c.IsCorrect).Text));
        Assert.Equal(("この課式の課体は？", "重審課"), (quiz[3].Question, quiz[3].AnswerText));
        // The 宗門's term (賊剋) goes in after 四課; every term of the list is in the glossary.
        Assert.Equal(13, faq.Count);
        Assert.Equal("賊剋とは？", faq[5].Question);
    }

    [Theory]
    // From 09-01: 秋分 09-23, the birthday 10-05 (36), 霜降 10-23, 小雪 11-22 (冬至 falls outside);
    // more than 3 months counts as 3.
    [InlineData(3, "09-23月将切替 10-05誕生日 10-23月将切替 11-22月将切替")]
    [InlineData(6, "09-23月将切替 10-05誕生日 10-23月将切替 11-22月将切替")]
    public void FollowUp_DetectsSwitchesAndTheBirthdayWithinTheMonths(int months, string expected)
    {
        var today = new DateOnly(2026, 9, 1);
        var switches = Get<RikujinProToolsBuilder>().FindGetsushoSwitches(new DateTime(2026, 9, 2), new DateTime(2027, 3, 2), YuejiangBoundary.Chuki);

        var events = RikujinFollowUpDetector.Detect("c1", "山田", new DateOnly(1990, 10, 5), today, months, switches);

        Assert.Equal(expected, string.Join(" ", events.Select(e => $"{e.Date:MM-dd}{e.Kind}")));
        // events[1] is the birthday. It counts full years (2026 − 1990 = 36), not 虚歳.
        Assert.Equal("36歳の誕生日", events[1].Title);
        // A 29 February birthday falls on 28 February in a non-leap year: from 2026-03-01 the next
        // one is 2027-02-28.
        Assert.Equal(new DateOnly(2027, 2, 28), RikujinFollowUpDetector.NextBirthday(new DateOnly(2000, 2, 29), new DateOnly(2026, 3, 1)));
    }

    [Theory]
    [InlineData(true, false, null)]
    [InlineData(false, false, null)]
    [InlineData(false, true, "同姓同名の顧客が複数登録されているため")]
    public void PrepSheet_FillsAMatchedBookingOnly(bool matched, bool ambiguous, string? reason)
    {
        var at = new DateTimeOffset(new DateTime(2026, 9, 1, 10, 0, 0, DateTimeKind.Local));
        var appointment = new AppointmentDto("a1", "山田", at, 5000, "仕事", "予約", "初回");
        var snapshot = Get<RikujinCockpitSnapshotBuilder>().Build(Compose(Moment), Standard);
        // The dates are given out of order. A matched sheet lists them sorted and leaves out
        // 12-01; an unmatched sheet lists none.
        var upcoming = new[] { "2026-12-01", "2026-09-23", "2026-10-05", "2026-11-22" }
            .Select(d => new RikujinFollowUpEvent("c1", "山田", DateOnly.Parse(d), "月将切替", "t", "d")).ToList();
        var session = new ReadingSessionDto("JP_STANDARD_CHUKI", "恋愛", new DateTimeOffset(new DateTime(2026, 8, 1, 12, 0, 0, DateTimeKind.Local)));
        // The note is padded with spaces around 230 characters, and the summary is checked after
        // trimming and cutting.
        var note = new CockpitNoteEntry(at, "仕事", 60, "  " + new string('あ', 230) + "  ");

        var input = PrepSheetContentBuilder.Build(appointment,
            matched ? new PrepSheetContentBuilder.CustomerLookup("c1", "山田", Birth, Gender.Female) : null,
            snapshot, upcoming, session, note, ambiguous);

        // Name, theme and memo come from the appointment whether or not a customer matched.
        Assert.Equal(("山田", "仕事", "初回"), (input.CustomerName, input.Theme, input.Memo));
        Assert.Equal(matched, input.Snapshot is not null);
        // The last reading is shown as the session date (yyyy/MM/dd) followed by its theme.
        Assert.Equal(matched ? $"{new DateTime(2026, 8, 1):yyyy/MM/dd} 恋愛" : null, input.LastReadingSummary);
        // The trimmed 230-character note is cut to 220 characters plus an ellipsis.
        Assert.Equal(matched ? new string('あ', 220) + "…" : null, input.LastCockpitNoteSummary);
        Assert.Equal(matched ? "09-23 10-05 11-22" : "", string.Join(" ", input.UpcomingTurningPoints.Select(e => e.Date.ToString("MM-dd"))));
        // A non-ambiguous row, matched or not, leaves the reason null. The ambiguous row's reason
        // starts with the 同姓同名 text.
        if (reason is null) Assert.Null(input.UnmatchedReason); else Assert.StartsWith(reason, input.UnmatchedReason);
    }

    [Fact]
    public void CockpitSnapshot_SumsUpTheChart_AndNotesTheCalendarEnd()
    {
        var builder = Get<RikujinCockpitSnapshotBuilder>();

        var snap = builder.Build(Compose(Moment), Standard);

        Assert.Equal("山田 様　2026年9月1日 02:12の課式", snap.SummaryLine);
        // 02:12 falls in the 丑 hour and is night, so the night 貴人 is used.
        Assert.Equal("月将 太乙（巳）・占時 丑・夜貴人（順布）", snap.GetsushoLine);
        Assert.Equal("課体 重審課（賊剋法）", snap.KataiLine);
        Assert.Equal("初伝 酉（朱雀・子孫・旬空） → 中伝 丑（天空・兄弟） → 末伝 巳（太陰・父母）", snap.SandenLine);
        // Compose(Moment) has no birth date, so the line explains why 年命 is absent; the next
        // assertion supplies one.
        Assert.Equal("生年月日が未入力のため、年命・行年は算出していません。", snap.NenmeiLine);
        // This is the same 秋分 switch that the calendar test finds on 09-23.
        Assert.Equal("次の月将切替: 2026年9月23日 09:06（秋分）に太乙から天罡へ", snap.NextSwitchLine);
        Assert.Equal("年命 巳・行年 未（虚歳38）", builder.Build(Compose(Moment, Birth, Gender.Female), Standard).NenmeiLine);
        // After 2101 冬至 the table has no next term, so the search runs off its end.
        Assert.Equal("次の月将切替は、暦の範囲外のため算出していません。",
            builder.Build(Compose(new DateTime(2101, 12, 1, 12, 0, 0)), Standard).NextSwitchLine);
    }

    [Theory]
    [InlineData(SnsCardTemplateKind.TodayKatai, "katai:比用課")]
    [InlineData(SnsCardTemplateKind.TodaySanden, "sanden:子亥戌")]
    [InlineData(SnsCardTemplateKind.TodayKijin, "kijin:丑未×7")]
    public void Sns_FillsOnlyTheTemplatesCard(SnsCardTemplateKind template, string expected)
    {
        // week: true asks for a week of 貴人; only the kijin card uses it, giving 7 days.
        var content = Get<RikujinSnsContentBuilder>().Build(template, Standard, new DateOnly(2026, 9, 1), week: true);

        var filled = new List<string>();
        if (content.Katai is { } k) filled.Add("katai:" + k.KataiName);
        if (content.Sanden is { } s) filled.Add("sanden:" + string.Concat(s.Rows.Select(r => r.Branch)));
        if (content.Kijin is { } j) filled.Add($"kijin:{j.Today.DayKijin}{j.Today.NightKijin}×{j.Week.Count}");
        // Exactly one card is filled, the one the template names.
        Assert.Equal([expected], filled);
    }

    [Theory]
    [InlineData(null, "Techo Diff Monthly")]
    [InlineData("diff, 差分, TECHO", "Diff Techo")]
    [InlineData("月筮深掘り", "Monthly")]
    [InlineData("foo,,bar", "Techo Diff Monthly")]
    public void PremiumBatch_ParsesTheKinds(string? text, string expected)
        => Assert.Equal(expected, string.Join(" ", PremiumBatchKinds.Parse(text)));

    [Fact]
    public void PremiumBatch_PlansTheNamedCustomers()
    {
        var customers = new[]
        {
            ("1", "山田", Birth, Gender.Female),
            ("2", " ", Birth, Gender.Male),
            ("3", "A/B", default(DateOnly), Gender.Male),
        };

        var all = PremiumBatchPlanner.SelectTargets(customers);
        var one = PremiumBatchPlanner.SelectTargets(customers, ["3"]);

        // Customer 2 is skipped for its blank name and reported in SkippedNames; 3 is kept even
        // without a birth date.
        Assert.Equal(["1", "3"], all.Targets.Select(t => t.CustomerId));
        Assert.Equal(["2"], all.SkippedNames);
        // A default DateOnly counts as no birth date and becomes null.
        Assert.Null(all.Targets[1].BirthDate);
        // The folder name replaces / with _ and appends the customer id.
        Assert.Equal("A_B_3", PremiumBatchPlanner.CustomerFolderName(Assert.Single(one.Targets)));
    }

    [Theory]
    [InlineData(TextReportFormat.Txt, ".txt")]
    [InlineData(TextReportFormat.Rtf, ".rtf")]
    public void TextReportExporter_WritesTheReadingAsTextOrRtf(TextReportFormat format, string extension)
    {
        var report = Get<RikujinCompleteReportBuilder>().Build(Compose(Moment, Birth, Gender.Female));
        var folder = Path.Combine(_dir, "exports");

        var result = Get<ITextReportExporter>().Export(new TextReportExportRequest(
            "山田", "総合", Standard.DisplayName, report.ReadingText, report.Lines, folder, format));

        // The file goes straight into the requested folder with the extension of its format.
        Assert.Equal((folder, extension), (Path.GetDirectoryName(result.OutputPath), Path.GetExtension(result.OutputPath)));
        Assert.StartsWith("山田_総合_", Path.GetFileName(result.OutputPath));
        var bytes = File.ReadAllBytes(result.OutputPath);
        Assert.Equal(bytes.Length, result.BytesWritten);
        if (format == TextReportFormat.Txt)
        {
            var text = File.ReadAllText(result.OutputPath);
            Assert.StartsWith("山田 様　鑑定書（総合）", text);
            // The expected line is written with CRLF and converted to Environment.NewLine, so the
            // check holds on any platform newline.
            Assert.Contains("【三伝】\r\n・初伝（発端）：酉／朱雀／子孫（旬遁干 無　旬空）".Replace("\r\n", Environment.NewLine), text);
            Assert.Contains(TextReportSections.MessagePlaceholderBody, text);
        }
        else
        {
            // Every character past ASCII is a \uN? escape (山 = U+5C71 = 23665), and the file has no BOM.
            Assert.All(bytes, b => Assert.True(b < 0x80));
            var rtf = System.Text.Encoding.ASCII.GetString(bytes);
            // ansicpg932 declares the Windows Japanese code page for any non-escaped bytes.
            Assert.StartsWith(@"{\rtf1\ansi\ansicpg932", rtf);
            Assert.Contains(@"\u23665?", rtf);
            Assert.EndsWith("}", rtf);
        }
    }

    [Theory]
    // From 09-02 for 7 days (to 09-08 inclusive): the 09-01 and 09-09 bookings fall outside; negative days give none.
    [InlineData(7, "a2 a3")]
    [InlineData(-1, "")]
    public void IcsExporter_WritesOneEventPerAppointmentInRange(int days, string expected)
    {
        static AppointmentDto At(string id, int day, int hour)
            => new(id, "山田", new DateTimeOffset(new DateTime(2026, 9, day, hour, 30, 0, DateTimeKind.Local)), 5000, "仕事, 転職", "予約", "");
        // The input is not in time order: a3 comes first but is the latest booking in range.
        var appointments = new[] { At("a3", 8, 23), At("a1", 1, 10), At("a2", 2, 10), At("a4", 9, 9) };

        var result = Get<IIcsExporter>().Export(new IcsExportRequest(appointments, new DateOnly(2026, 9, 2), days, Path.Combine(_dir, "ics")));

        var ics = File.ReadAllText(result.OutputPath);
        Assert.Equal(".ics", Path.GetExtension(result.OutputPath));
        Assert.Equal(new FileInfo(result.OutputPath).Length, result.BytesWritten);
        // Each UID line is the appointment id followed by @rikujinpro; slicing recovers the ids.
        // a2 comes before a3, so events follow time order, not input order.
        var uids = ics.Split("\r\n").Where(l => l.StartsWith("UID:")).Select(l => l[4..^"@rikujinpro".Length]).ToList();
        Assert.Equal(expected, string.Join(" ", uids));
        Assert.Equal(uids.Count, result.EventCount);
        Assert.StartsWith("BEGIN:VCALENDAR\r\n", ics);
        // Even with no events (days −1) the file is a complete calendar envelope, ending with
        // CRLF.
        Assert.EndsWith("END:VCALENDAR\r\n", ics);
        // DTSTART and DTEND are local times without a Z suffix, one hour apart, and the comma in
        // the theme is escaped as \, as iCalendar text values require.
        if (days > 0) Assert.Contains("DTSTART:20260902T103000\r\nDTEND:20260902T113000\r\nSUMMARY:山田 仕事\\, 転職\r\n", ics);
    }
}
