/*
 * Tests of the Pdf part (002): each exporter is fed by the Application (005) builders on a real
 * chart, resolved from a provider registered like App.ConfigureServices, as the command-line modes
 * and the shell feed them. The written PDF is read back with PdfPig: it must lie where the result
 * says, have the reported page count, and hold the input's name and the headings and values the
 * exporter prints. Then the input checks the exporters make.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Licensing;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.ViewModels;
using RikujinPro.Rulesets;
using RikujinPro.Text;
using UglyToad.PdfPig;
using Xunit;
using Gender = FortuneKit.Domain.Gender;

namespace RikujinPro.Tests;

/// <summary>The twelve PDF jobs, the premium batch run and the exporters' input checks.</summary>
public sealed class PdfTests : IDisposable
{
    private const string Name = "山田 花子";
    private static readonly DateTime Moment = new(2026, 9, 1, 2, 12, 0);
    private static readonly RikujinProfile Standard = RikujinProfilePresets.Standard;

    /// <summary>
    /// Each test gets its own instance of the class, so each run has a unique folder under the temp
    /// path; Dispose deletes it with everything the exporters wrote.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "rikujin-pdf-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _services;

    /// <summary>
    /// The provider's user files go into a "user" subfolder of the run's folder, so they are
    /// removed with it.
    /// </summary>
    public PdfTests() => _services = TestServices.Build(Path.Combine(_root, "user"));

    public void Dispose()
    {
        // The provider is disposed before its folder is deleted, so the services it built are torn
        // down first.
        _services.Dispose();
        if (Directory.Exists(_root)) Directory.Delete(_root, true);
    }

    /// <summary>
    /// GetRequiredService throws if the type is not registered, so a missing registration fails the
    /// test where it is resolved instead of surfacing later as a null.
    /// </summary>
    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>
    /// Out only builds the path and creates nothing. The bad-input theory relies on this: its "x"
    /// folder must still be missing after the exporter refuses.
    /// </summary>
    private string Out(string name) => Path.Combine(_root, name);

    /// <summary>
    /// The practitioner profile is loaded from the store again on every access.
    /// </summary>
    private PractitionerProfile Practitioner => Get<IPractitionerProfileStore>().Load();

    /// <summary>
    /// Checks the file is in <paramref name="folder"/> with <paramref name="pages"/> pages (when
    /// known) and gives its text with all white space taken out (line breaks and the stand-in's
    /// spacing vary).
    /// </summary>
    private static string ReadBack(string path, string folder, int? pages)
    {
        // The folder is normalised with GetFullPath, so a relative or unnormalised folder still
        // matches the directory part of the reported output path.
        Assert.Equal(Path.GetFullPath(folder), Path.GetDirectoryName(path));
        Assert.True(File.Exists(path));
        using var pdf = PdfDocument.Open(path);
        // When pages is null the count is compared with itself, so only the folder, the file and
        // the text are checked.
        Assert.Equal(pages ?? pdf.NumberOfPages, pdf.NumberOfPages);
        // Text from every page is joined in page order before squeezing, so an expected phrase can
        // run across a page break.
        return Squeeze(string.Concat(pdf.GetPages().Select(p => p.Text)));
    }

    private static string Squeeze(string text) => Regex.Replace(text, @"\s+", "");

    /// <summary>
    /// The length is clamped to the text. For example, Head("abc", 12) returns "abc" rather than
    /// throwing.
    /// </summary>
    private static string Head(string text, int length) => text[..Math.Min(length, text.Length)];

    private static void Has(string text, params string[] parts)
    {
        // Each expected part is squeezed the same way as the text, so the spacing in an
        // expectation never decides the match.
        foreach (var part in parts) Assert.Contains(Squeeze(part), text);
    }

    [Fact]
    public void Calendar_PrintsEachDayAndTheMonthsSwitch()
    {
        // September has 30 days, so days[29] below is the month's last day. switches[0] assumes
        // the month holds at least one switch.
        var (days, switches) = Get<RikujinProToolsBuilder>().BuildCalendar(Standard, 2026, 9);
        var dir = Out("calendar");
        var r = Get<IRikujinCalendarPdfExporter>().Export(new RikujinCalendarPdfRequest(
            2026, 9, Standard.DisplayName, days, switches, dir, Practitioner));

        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        // The first day's getsusho is expected as its name followed by its branch in full-width
        // parentheses.
        Has(text, "六壬暦　2026年9月", Standard.DisplayName, "この月の月将切替",
            $"{days[0].GetsushoName}（{days[0].GetsushoBranch}）", days[29].DayPillar, switches[0].TermName);
    }

    [Fact]
    public void TakujitsuDigest_PrintsTheKataiBreakdownAndDailyRows()
    {
        var from = new DateOnly(2026, 9, 1);
        // The builder takes the category id "general", while the exporter request carries the
        // printed label "総合" separately.
        var rows = Get<RikujinProToolsBuilder>().BuildDigest(Standard, from, 3, "general");
        var dir = Out("digest");
        var r = Get<IRikujinTakujitsuDigestPdfExporter>().Export(new RikujinTakujitsuDigestPdfRequest(
            Name, from, 3, Standard.DisplayName, "総合", rows, dir, Practitioner));

        // One row per requested day, so the three days give three rows.
        Assert.Equal(3, r.RowCount);
        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        Has(text, Name + " 様", "課式ダイジェスト", "期間内の課体の内訳", "日ごとの課式", rows[2].DayPillar, rows[0].Katai, rows[1].Level);
    }

    [Fact]
    public void PremiumBatch_WritesTechoDiffAndMonthlyPerCustomer()
    {
        var target = new PremiumBatchTarget("c1", Name, new DateOnly(1985, 6, 15), Gender.Female);
        var dir = Out("batch");
        // The first DateTime is the earlier moment the diff compares against, and Moment is the
        // current one. The same pair is passed to BuildDiff below, so the expected values match.
        var summary = Get<RikujinPremiumBatchRunner>().Run([target],
            [PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly],
            2026, new DateTime(2026, 3, 1, 12, 0, 0), Moment, Standard, Practitioner,
            RikujinPremiumDesignThemeCatalog.GenseiId, dir);

        // Errors are checked first, so a failing kind is reported here rather than as a missing
        // kind in the next assert.
        Assert.Empty(summary.Errors);
        // Generated files must appear in the order the kinds were requested, named by their
        // lowercase kind strings.
        Assert.Equal(["techo", "diff", "monthly"], summary.Generated.Select(g => g.Kind));
        // Every file for a customer lies in that customer's folder from the planner, and ReadBack
        // asserts this for each one.
        var folder = Path.Combine(dir, PremiumBatchPlanner.CustomerFolderName(target));
        // Keyed by kind, so a kind reported twice would make ToDictionary throw.
        var texts = summary.Generated.ToDictionary(g => g.Kind, g => ReadBack(g.OutputPath, folder, g.PageCount));

        // The expected values come from building the same techo again with the same profile and
        // year, which relies on the builder giving the same result for the same inputs.
        var techo = Get<RikujinProToolsBuilder>().BuildTecho(Standard, 2026);
        Has(texts["techo"], Name + "　様", "六壬　年間手帳", Practitioner.Brand, "2026年の月将切替（12回）",
            "中気基準と節基準のズレ", "12月", techo.ActiveSwitches[0].TermName, "巻末メモ");
        var diff = Get<RikujinProToolsBuilder>().BuildDiff(Standard, Name, new DateTime(2026, 3, 1, 12, 0, 0), Moment, "general", target.BirthDate, target.Gender);
        Has(texts["diff"], Name + " 様", "リピーター差分レポート", $"課体　{diff.PastKatai} → {diff.NowKatai}", "切替わった項目",
            diff.Changes[0].Label, diff.Changes[0].Now, "切替わりの読み", diff.Readings[0].Title);
        // months[11] assumes the build gives twelve months, matching the "12か月の一覧" heading.
        var months = Get<RikujinMonthlyDeepBuilder>().Build(Standard, 2026, Name, "general", target.BirthDate, target.Gender);
        Has(texts["monthly"], Name + "　様", "月筮深掘りレポート", "12か月の一覧", "12月の月筮",
            "三伝の時系列（発端→経過→結末）", "占的別の吉凶段階", months[0].KataiName, months[11].FocusLevel);
    }

    [Fact]
    public void RuleSetComparison_PrintsEveryRuleSetsResult()
    {
        // rows[0] and rows[^1] below take the first and last rule set, so both ends of the
        // comparison must be printed.
        var rows = Get<RikujinRuleSetComparisonBuilder>().Build(Name, Moment, "general");
        var dir = Out("ruleset");
        var r = Get<IRuleSetComparisonPdfExporter>().Export(new RuleSetComparisonPdfRequest(
            Name, Moment, "総合", rows, RikujinRuleSetComparisonBuilder.AxisNotes, dir, Practitioner));

        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        Has(text, Name, "流派比較レポート", "流派ごとの結果", rows[0].Name, rows[^1].Name, rows[0].Katai, rows[^1].Getsusho);
    }

    [Fact]
    public void FamilyMatrix_PrintsMembersAndEveryPair()
    {
        // Three people give three pairs (3 × 2 / 2), which is the PairCount asserted below.
        var people = new RikujinFamilyMatrixBuilder.Person[]
        {
            new(Name, "c1", new DateOnly(1985, 6, 15), Gender.Female),
            new("山田 太郎", "c2", new DateOnly(1983, 1, 20), Gender.Male),
            new("山田 一郎", "c3", new DateOnly(2012, 11, 2), Gender.Male),
        };
        var family = Get<RikujinFamilyMatrixBuilder>().Build(people, Moment, Standard);
        var dir = Out("family");
        var r = Get<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest(
            "山田家", Moment, Standard.DisplayName, family.SharedChartLine, family.Members, family.Pairs, dir, Practitioner));

        Assert.Equal(3, r.PairCount);
        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        // Members[2] is the third person, so the child's 年命 branch must be printed too.
        Has(text, "山田家", "家族相性マトリクス", "二人ずつの関係", Name, "山田 一郎",
            family.Members[2].NenmeiBranch, family.Pairs[0].Relation);
    }

    [Fact]
    public void MailReading_PrintsTheShellsDraftUnderItsHeadings()
    {
        // The draft exists only in the shell (its mail pack), as the CLI's --export-mail-draft takes it.
        var shell = Get<ShellViewModel>();
        shell.IntakeDisplayName = Name;
        shell.IntakeMomentDateText = "2026/09/01";
        shell.IntakeMomentTimeText = "02:12";
        // The intake fields are set first and the chart is recomputed, so the mail pack drafts
        // from this chart.
        shell.RecomputeChart();
        var mail = shell.MailReadingPack;
        // TargetChars is set before generating, so the draft is built for 600 characters.
        mail.TargetChars = 600;
        mail.GenerateDraftCommand.Execute(null);
        // The pack's Status is the failure message, so an empty draft shows why it failed.
        Assert.False(string.IsNullOrWhiteSpace(mail.DraftText), mail.Status);
        var category = MailDraftBuilder.ResolveCategory(mail.SelectedCategoryId);
        var templates = MailTemplateSet.Default;
        // The test fills both placeholders itself, the same way for greeting, closing and
        // disclaimer, to build the expected text.
        string Fill(string t) => t.Replace("{customerName}", Name).Replace("{category}", category.Label);

        var dir = Out("mail");
        var r = Get<IMailReadingPdfExporter>().Export(new MailReadingPdfRequest(
            Name, category.Label, mail.TargetChars, mail.DraftText,
            Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), dir, Practitioner));

        // CharCount must equal the draft's length in UTF-16 characters.
        Assert.Equal(mail.DraftText.Length, r.CharCount);
        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        // The non-greedy pattern stops at the first closing bracket, so this takes only the
        // draft's first 【…】 heading.
        var heading = Regex.Match(mail.DraftText, "【(.+?)】").Value;
        // Only the first 20 characters of the filled disclaimer are checked.
        Has(text, "メール鑑定", Name + " 様", "テーマ：" + category.Label, heading, Head(Fill(templates.Disclaimer), 20));
    }

    [Fact]
    public void LecturerKit_PrintsWorksheetQuizAndAnswers()
    {
        // The lecturer material is composed without a customer id (null), on the standard school
        // at Moment.
        var doc = Get<RikujinReadingComposer>().Compose(new RikujinReadingRequest("講師キット教材", null, Moment, Standard, "general"));
        var steps = RikujinLecturerKitContentBuilder.BuildSteps(doc, LecturerKitLevel.Beginner);
        var quiz = RikujinLecturerKitContentBuilder.BuildQuiz(Get<RikujinTextRepository>(), doc, LecturerKitLevel.Beginner);
        var faq = RikujinLecturerKitContentBuilder.BuildFaq(Get<RikujinTextRepository>(), doc);
        var dir = Out("lecturer");
        var r = Get<ILecturerKitPdfExporter>().Export(new LecturerKitPdfRequest(
            Standard.DisplayName, Moment, LecturerKitLevel.Beginner, steps, faq, quiz, dir, Practitioner));

        // The exporter's masked count must equal the number of steps flagged IsMasked at the
        // beginner level.
        Assert.Equal(steps.Count(s => s.IsMasked), r.MaskedCellCount);
        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        // Only the heads of the first quiz question (12 characters) and of the first FAQ question
        // (8 characters) are checked.
        Has(text, "講師キット", "初級", Standard.DisplayName, "立式ワークシート", "練習問題", "解答と解説", "用語メモ",
            $"手順{steps[0].No}　{steps[0].Title}", steps[^1].Result, Head(quiz[0].Question, 12), Head(faq[0].Question, 8));
    }

    [Fact]
    public void FollowUpCentre_PrintsTheEventTableAndOneLetterPerCustomer()
    {
        // As the CLI's --export-followup: switches found once, events per customer, a letter with
        // the cockpit lines of a chart cast at noon on the target day.
        var today = new DateOnly(2026, 9, 1);
        var birth = new DateOnly(1985, 10, 15);
        // The window runs from midnight of the day after today to midnight a day after the
        // three-month mark: 2026-09-02 to 2026-12-02. PrepSheet uses the same window.
        var switches = Get<RikujinProToolsBuilder>().FindGetsushoSwitches(
            today.AddDays(1).ToDateTime(TimeOnly.MinValue), today.AddMonths(3).AddDays(1).ToDateTime(TimeOnly.MinValue), Standard.Yuejiang);
        var events = RikujinFollowUpDetector.Detect("c1", Name, birth, today, 3, switches);
        // The letter's chart is cast at noon on the target day, with the customer's birth date and
        // gender.
        var genzai = Get<RikujinReadingComposer>().Compose(new RikujinReadingRequest(Name, "c1", today.ToDateTime(new TimeOnly(12, 0)), Standard, "general", null, birth, Gender.Female));
        var snap = Get<RikujinCockpitSnapshotBuilder>().Build(genzai, Standard);
        var templates = Get<IMailTemplateStore>().Load();
        // The three cockpit lines are joined with "\n" into the letter's chart block.
        var letter = new FollowUpLetterInput("c1", Name, $"{snap.GetsushoLine}\n{snap.KataiLine}\n{snap.NenmeiLine}", events,
            templates.Greeting.Replace("{customerName}", Name), templates.Closing.Replace("{customerName}", Name));
        var dir = Out("followup");
        var r = Get<IFollowUpCenterPdfExporter>().Export(new FollowUpCenterPdfRequest(
            today, today.AddMonths(3), 3, 2, [letter], ["c2"], templates.Disclaimer, dir, Practitioner));

        // Comparing tuples checks both counts in one assert: one letter, and as many events as
        // were detected.
        Assert.Equal((1, events.Count), (r.LetterCount, r.EventCount));
        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        // The birth date 1985-10-15 turns 41 on 2026-10-15, inside the 2026-09-02 to 2026-12-02
        // window, so the birthday event must be printed.
        Has(text, "フォローセンター", "検出した転機の一覧", "全員共通（1名）", "フォローレター", Name + " 様",
            "現在の課式", snap.KataiLine, "これからの転機のご案内", "41歳の誕生日", events[0].Title);
    }

    [Fact]
    public void PrepSheet_PrintsOnePagePerAppointmentWithTheMatchedChart()
    {
        var target = new DateOnly(2026, 9, 1);
        // The offset is taken from the machine's zone for that date, so at.LocalDateTime is 14:00
        // local wherever the test runs.
        var at = new DateTimeOffset(2026, 9, 1, 14, 0, 0, TimeZoneInfo.Local.GetUtcOffset(new DateTime(2026, 9, 1)));
        var appointment = new AppointmentDto("a1", Name, at, 5000, "仕事運", "予約", "転職の相談");
        // This second appointment matches no customer, so its sheet is built with no lookup, no
        // snapshot and no events.
        var stranger = new AppointmentDto("a2", "佐藤 次郎", at.AddHours(2), 5000, "", "予約", "");
        var birth = new DateOnly(1985, 6, 15);
        var doc = Get<RikujinReadingComposer>().Compose(new RikujinReadingRequest(Name, "c1", at.LocalDateTime, Standard, "general", null, birth, Gender.Female));
        var snap = Get<RikujinCockpitSnapshotBuilder>().Build(doc, Standard);
        var switches = Get<RikujinProToolsBuilder>().FindGetsushoSwitches(
            target.AddDays(1).ToDateTime(TimeOnly.MinValue), target.AddMonths(3).AddDays(1).ToDateTime(TimeOnly.MinValue), Standard.Yuejiang);
        var events = RikujinFollowUpDetector.Detect("c1", Name, birth, target, 3, switches);
        // The previous session, on 2026-06-01 with theme "恋愛運", feeds the sheet's "前回鑑定" line.
        var session = new ReadingSessionDto(Standard.Id, "恋愛運", new DateTimeOffset(2026, 6, 1, 10, 0, 0, TimeSpan.Zero));
        var inputs = new[]
        {
            PrepSheetContentBuilder.Build(appointment, new PrepSheetContentBuilder.CustomerLookup("c1", Name, birth, Gender.Female), snap, events, session, null),
            PrepSheetContentBuilder.Build(stranger, null, null, [], null, null),
        };
        var dir = Out("prep");
        var r = Get<IPrepSheetPdfExporter>().Export(new PrepSheetPdfRequest(target, inputs, dir, Practitioner));

        // Two appointments give two pages, one per appointment.
        Assert.Equal(2, r.PageCount);
        var text = ReadBack(r.OutputPath, dir, r.PageCount);
        Has(text, "鑑定準備シート", Name + " 様", "仕事運", "転職の相談", "当日の課式（コックピットの要約）", snap.KataiLine,
            "前回鑑定：", "恋愛運", "直近の転機（上位3件）", events[0].Title, "当日の話題メモ",
            "佐藤 次郎 様", "この方は顧客DBに氏名が一致する登録がないため");
    }

    /// <summary>
    /// The reading report's editions, whose requests only the shell builds (its narrative, rows and
    /// figures), run as `--export-sample-pdf` runs them: a reading (or a pair) on an activated
    /// shell, then the shell's export and preview of that kind. The shell's licence manager checks
    /// a token signed by this test's own key. The short editions are also previewed: one PNG per
    /// page of the PDF. The walkthrough is PresentationTests' job.
    /// </summary>
    [Theory]
    [InlineData("standard", "標準", false, "標準版　総合鑑定|課式の概要|課式盤|三伝フロー図|四課・三伝|占的別の詳しい鑑定|完全ガイド（十二天将・課体・星）|用語解説")]
    [InlineData("summary", "要約", true, "要約版　鑑定書|占的別の要点|占いの要点|総合所見・ご利用にあたって")]
    [InlineData("complete", "完全版", false, "完全版　完全鑑定書|天地盤の全展開|四課の全展開|九宗門の判定根拠|三伝の時系列読み|神殺・年命行年")]
    [InlineData("compatibility", "相性", true, "相性鑑定書|相性鑑定の概要|共通課式盤|お二人の年命・行年|相性の読み")]
    public async Task ReadingReport_EditionFromTheShell_IsWrittenAndPreviewedPageForPage(string kind, string tag, bool preview, string headings)
    {
        // A fresh P-256 key for this run. Only its public half is given to the licence manager.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var token = Path.Combine(_root, "shell", "license.token");
        // This second provider lives over its own "shell" folder and replaces ILicenseManager with
        // one that checks the token file against this key.
        using var services = TestServices.Build(Path.Combine(_root, "shell"), s => s.AddSingleton<ILicenseManager>(sp =>
            new LicenseManager(sp.GetRequiredService<ILicenseService>(), key.ExportSubjectPublicKeyInfoPem(), token, null)));
        Directory.CreateDirectory(Path.GetDirectoryName(token)!);
        // The token is written before the shell is resolved. IsTrial is asserted false further
        // down.
        File.WriteAllText(token, new LicenseService().IssueToken("TEST-LICENSE", [], key, "test").Compact);
        var shell = services.GetRequiredService<ShellViewModel>();
        var dir = Out("report");
        // Turning off the folder prompt makes the export save straight into PdfSaveFolder.
        shell.AskPdfLocationEachTime = false;
        shell.PdfSaveFolder = dir;
        string[] values;
        if (kind == "compatibility")
        {
            // Select runs the creation as a side effect, and ToList forces it, so both customers
            // exist before they are assigned.
            var pair = new[] { (Name, "1985/06/15", "女"), ("山田 太郎", "1983/01/20", "男") }.Select(c =>
            {
                (shell.NewCustomerDisplayName, shell.NewCustomerBirthDateText, shell.NewCustomerGenderText) = c;
                shell.CreateCustomerCommand.Execute(null);
                return shell.SelectedCustomer;
            }).ToList();
            (shell.SelectedCustomer, shell.SelectedCompatibilityCustomerB) = (pair[0], pair[1]);
            shell.ExecuteCompatibilityCommand.Execute(null);
            // These values are written without the space before 様, which still matches because
            // squeezing removes spaces on both sides.
            values = [Name + "様", "山田 太郎様"];
        }
        else
        {
            shell.IntakeDisplayName = Name;
            shell.IntakeMomentDateText = "2026/09/01";
            shell.IntakeMomentTimeText = "02:12";
            await shell.ExecuteReadingCommand.ExecuteAsync(null);
            // The expected values come from the reading just made: the name, its 課体 and the first
            // purpose's level.
            values = [Name, shell.LastDocument!.Overview.Katai.Name, shell.LastDocument.Senteki[0].Level];
        }
        // This confirms the signed token was accepted before exporting, so the edition is not
        // printed as a trial.
        Assert.False(shell.IsTrial);

        await shell.ExportPdfReportCommand.ExecuteAsync(kind);
        // The saved path is the last line of the status message.
        var path = shell.PdfStatusMessage!.Split('\n')[^1];
        // The edition tag sits between underscores in the file name.
        Assert.Contains($"_六壬神課鑑定_{tag}_", path);
        if (preview)
        {
            await shell.RefreshPreviewCommand.ExecuteAsync(kind);
            // Each preview page must start with the PNG signature bytes 0x89 'P' 'N' 'G'.
            Assert.All(shell.PreviewPages, png => Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png[..4]));
        }

        // The page count is checked only for previewed editions, against the number of preview
        // pages.
        var text = ReadBack(path, dir, preview ? shell.PreviewPages.Count : null);
        Has(text, [.. values, .. headings.Split('|')]);
    }

    /// <summary>
    /// MemberData must be static, so each entry takes the test instance to reach Get and Out. Each
    /// entry pairs an expected message prefix with the call that should throw it.
    /// </summary>
    public static TheoryData<string, Func<PdfTests, object>> BadInputs => new()
    {
        { "家族の人数は2〜6名です。", t => t.Get<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest(
            "山田家", Moment, "", "", [new(Name, new DateOnly(1985, 6, 15), "丑", "申", 42)], [], t.Out("x"))) },
        { "Output directory is required.", t => t.Get<IPrepSheetPdfExporter>().Export(new PrepSheetPdfRequest(new DateOnly(2026, 9, 1), [], " ")) },
        { "Output directory is required.", t => t.Get<IReadingReportExporter>().ExportAsync(new ReportExportRequest(
            Name, "総合", "", "", [], "", ReportExportKind.Preview)).GetAwaiter().GetResult() },
        { "Customer name is required.", t => t.Get<IMonthlyDeepReportPdfExporter>().Export(new MonthlyDeepReportPdfRequest(
            " ", 2026, "", "", "", [], t.Out("x"))) },
        { "Draft body is required", t => t.Get<IMailReadingPdfExporter>().Export(new MailReadingPdfRequest(
            Name, "総合", 600, "", "", "", "", t.Out("x"))) },
    };

    [Theory]
    [MemberData(nameof(BadInputs))]
    public void Exporters_RefuseBadInputBeforeWriting(string message, Func<PdfTests, object> export)
    {
        // Assert.Throws requires exactly ArgumentException, so a derived type such as
        // ArgumentNullException would fail the test.
        var ex = Assert.Throws<ArgumentException>(() => export(this));
        // StartsWith is used so the " (Parameter '…')" suffix that ArgumentException adds when
        // given a parameter name does not matter.
        Assert.StartsWith(message, ex.Message);
        // The "x" folder must still be missing, which shows the refusal happened before anything
        // was written.
        Assert.False(Directory.Exists(Out("x")));
    }
}
