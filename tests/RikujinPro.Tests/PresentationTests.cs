/*
 * Tests of the Presentation part (004) through the ShellViewModel, resolved from a provider
 * registered the way App.ConfigureServices registers it (TestServices), for the screens no
 * command-line mode reaches. Each shell gets its own temp folder for the user files; HOME points
 * into it too, because the shell's text, .ics and batch exports go under Documents. Changing HOME
 * is process-wide, so these tests run in a collection that is not run in parallel with others.
 * Activated shells carry a token signed by this class's own key, checked by a licence manager
 * built with that key's public half.
 */
using System.Security.Cryptography;
using FortuneKit.Licensing;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Operations;
using RikujinPro.Presentation.Models;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Presentation.ViewModels;
using UglyToad.PdfPig;
using Xunit;

namespace RikujinPro.Tests;

/// <summary>Runs the presentation tests alone (they point HOME at their temp folder).</summary>
[CollectionDefinition(nameof(PresentationCollection), DisableParallelization = true)]
public sealed class PresentationCollection;

/// <summary>The shell's screen jobs and the licence rules they rest on.</summary>
[Collection(nameof(PresentationCollection))]
public sealed class PresentationTests
{
    /// <summary>
    /// A single key shared by every test in the class. Tokens from SignedToken verify only against
    /// this key's public half.
    /// </summary>
    private static readonly ECDsa TestKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);

    /// <summary>
    /// Each call issues a new token signed with TestKey.
    /// </summary>
    private static string SignedToken() => new LicenseService().IssueToken("TEST-LICENSE", [], TestKey, "test").Compact;

    /// <summary>A shell over its own temp folder (or a given one, to reopen the same data).</summary>
    private sealed class ShellEnv : IDisposable
    {
        /// <summary>
        /// HOME is captured before the constructor changes it, and Dispose puts it back.
        /// </summary>
        private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
        /// <summary>
        /// Only an env that created its own folder deletes it, so a reopened env over another env's
        /// root leaves the data in place.
        /// </summary>
        private readonly bool _ownsRoot;

        public ShellEnv(bool activated = true, bool testKey = true, string? root = null)
        {
            _ownsRoot = root is null;
            Root = root ?? Directory.CreateTempSubdirectory("rikujin-presentation-").FullName;
            // Documents is created up front because the shell's exports go under HOME/Documents.
            Directory.CreateDirectory(Path.Combine(Root, "Documents"));
            // HOME is set before the provider and shell are built, so the paths they use point
            // into Root.
            Environment.SetEnvironmentVariable("HOME", Root);
            // With testKey false, nothing is overridden and the app's own licence registration is
            // used.
            Provider = TestServices.Build(Root, testKey
                ? s => s.AddSingleton<ILicenseManager>(sp => new LicenseManager(
                    sp.GetRequiredService<ILicenseService>(), TestKey.ExportSubjectPublicKeyInfoPem(), TokenPath, null))
                : null);
            if (activated)
            {
                // The token is written before the shell is resolved, so the shell starts out
                // activated.
                File.WriteAllText(TokenPath, SignedToken());
            }
            Shell = Provider.GetRequiredService<ShellViewModel>();
        }

        public string Root { get; }

        public string TokenPath => Path.Combine(Root, "license.token");

        public string Exports => Path.Combine(Root, "Documents", "RikujinPro", "Exports");

        public ServiceProvider Provider { get; }

        public ShellViewModel Shell { get; }

        /// <summary>
        /// The cast throws if the registered dialog is not a TestConfirmationDialog.
        /// </summary>
        public TestConfirmationDialog Dialog => (TestConfirmationDialog)Provider.GetRequiredService<FortuneKit.Presentation.Services.IConfirmationDialog>();

        public void Dispose()
        {
            // The provider is disposed first, then HOME is restored, then the folder is deleted.
            Provider.Dispose();
            Environment.SetEnvironmentVariable("HOME", _home);
            if (_ownsRoot)
            {
                Directory.Delete(Root, recursive: true);
            }
        }
    }

    /// <summary>
    /// Same intake moment as PdfTests: 2026/09/01 02:12.
    /// </summary>
    private static async Task ReadAsync(ShellViewModel shell, string name = "試験 太郎")
    {
        shell.IntakeDisplayName = name;
        shell.IntakeMomentDateText = "2026/09/01";
        shell.IntakeMomentTimeText = "02:12";
        await shell.ExecuteReadingCommand.ExecuteAsync(null);
    }

    private static CustomerListItem AddCustomer(ShellViewModel shell, string name, string birth, string gender = "男")
    {
        shell.NewCustomerDisplayName = name;
        shell.NewCustomerBirthDateText = birth;
        shell.NewCustomerGenderText = gender;
        shell.CreateCustomerCommand.Execute(null);
        // Right after creation, SelectedCustomer is the new customer, which is what the helper
        // returns.
        return shell.SelectedCustomer!;
    }

    [Fact]
    public async Task Intake_GivesChartDetailsAndFortuneCalendars()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        // The birth date is set before the reading, so the chart carries a 年命.
        shell.IntakeBirthDateText = "1985/06/15";
        await ReadAsync(shell);

        // 2026-09-01 02:12, standard school: single 賊 → 重審課, 三伝 酉 丑 巳 (see CoreTests).
        Assert.Equal(AppScreen.Chart, shell.SelectedScreen);
        var presenter = shell.Presenter!;
        Assert.Equal(12, presenter.TenchibanRows.Count);
        Assert.Equal(["酉", "丑", "巳"], presenter.Sanden.Select(d => d.BranchKanji));
        Assert.StartsWith("【課式の概要】", shell.PreviewText);
        Assert.Equal(shell.PreviewText, shell.ReadingEditorText);
        // Details: seven purposes and the 年命 from the birth date.
        Assert.Equal(7, presenter.Senteki.Count);
        Assert.True(presenter.HasNenmei);
        // Fortune: 16 years, 12 months, and one row per day of the chosen month.
        Assert.Equal((16, 12), (shell.YearlyFortunes.Count, shell.MonthlyFortunes.Count));
        shell.FortuneYear = 2028;
        shell.FortuneMonth = 2;
        // February 2028 is a leap month, so it has 29 daily rows.
        Assert.Equal(29, shell.DailyFortunes.Count);
    }

    [Fact]
    public async Task RuleSets_CompareSchools_AndSavedUserRuleSetJoinsComparison()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        await ReadAsync(shell);
        Assert.Equal(["標準（中気基準）", "節基準（月建の六合）"], shell.RuleSetComparisonRows.Select(r => r.DisplayName));

        // A user school on the 節 boundary, otherwise standard.
        shell.UserYuejiang = shell.UserYuejiangOptions[1];
        shell.SelectedRuleSetId = "USER_DEFINED";
        shell.SaveUserRuleSetCommand.Execute(null);

        Assert.Contains("ユーザー定義", shell.Presenter!.HeaderLine);
        var rows = shell.RuleSetComparisonRows;
        Assert.Equal(3, rows.Count);
        // The user school and the 節基準 school share the same boundary, so their getsusho summaries
        // must be equal.
        Assert.Equal(rows[1].GetsushoSummary, rows[2].GetsushoSummary);
        Assert.Equal(shell.UserYuejiangOptions[1], rows[2].DifferenceMemo);
        Assert.Contains(shell.MasterRows, r => r.Label == "月将基準" && r.Value == shell.UserYuejiangOptions[1]);
    }

    [Fact]
    public async Task Customers_CreateSearchSelectWithHistory_DeleteOnlyAfterConfirmation()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        var a = AddCustomer(shell, "相談 一郎", "1984/06/15");
        AddCustomer(shell, "相談 花子", "1985/06/15", "女");
        Assert.Equal("相談 一郎", a.DisplayName);

        // A reading for the selected customer lands in that customer's history.
        shell.SelectedCustomer = a;
        Assert.Equal("相談 一郎", shell.IntakeDisplayName);
        await ReadAsync(shell, a.DisplayName);
        // Clearing and reselecting the customer reloads the history that is checked next.
        shell.SelectedCustomer = null;
        shell.SelectedCustomer = a;
        Assert.Equal("総合", Assert.Single(shell.ReadingHistory).Theme);

        // A second shell over the same database lists both through the customer search.
        using (var reopened = new ShellEnv(root: env.Root))
        {
            // The names are sorted with ordinal comparison, so the listing order does not matter.
            Assert.Equal(["相談 一郎", "相談 花子"], reopened.Shell.Customers.Select(c => c.DisplayName).Order(StringComparer.Ordinal));
        }

        // A declined confirmation must leave both customers in place. Both attempts show the same
        // dialog title.
        env.Dialog.Answer = false;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Equal(2, shell.Customers.Count);
        env.Dialog.Answer = true;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Equal(["相談 花子"], shell.Customers.Select(c => c.DisplayName));
        Assert.Equal(["顧客の削除", "顧客の削除"], env.Dialog.Titles);
    }

    [Fact]
    public void Compatibility_OfTwoCustomers_AndOfAGroup()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        // 年命 = birth-year branch: 1984 子, 1985 丑, 1990 午. 子丑 六合 → 82, 子午 対冲 → 28, 丑午 → 55.
        var a = AddCustomer(shell, "甲 子男", "1984/06/15");
        var b = AddCustomer(shell, "乙 丑子", "1985/06/15", "女");
        AddCustomer(shell, "庚 午男", "1990/06/15");

        shell.SelectedCustomer = a;
        shell.SelectedCompatibilityCustomerB = b;
        shell.ExecuteCompatibilityCommand.Execute(null);
        Assert.Equal(AppScreen.Compatibility, shell.SelectedScreen);
        Assert.True(shell.LastCompatibility!.IsNenmeiLiuHe);

        foreach (var member in shell.GroupMembers)
        {
            member.IsSelected = true;
        }
        shell.ComputeGroupCompatibilityCommand.Execute(null);
        Assert.Equal(
            ["庚 午男-乙 丑子 55 普通", "庚 午男-甲 子男 28 要配慮", "乙 丑子-甲 子男 82 非常に良い"],
            shell.GroupPairs.Select(p => $"{p.NameA}-{p.NameB} {p.Score} {p.Label}"));
        // The average score is (55 + 28 + 82) / 3 = 165 / 3 = 55.
        Assert.StartsWith("3名-3組の相性を計算しました（平均スコア55）", shell.GroupSummary);
    }

    [Fact]
    public async Task Editor_PolishesOfflineWhenNoAiAnswers_AndExportsTextAndRtf()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        await ReadAsync(shell);
        // The input ends with trailing spaces and three newlines.
        shell.ReadingEditorText = "【総合所見】\n落ち着いて進めてください。   \n\n\n";
        await shell.PolishReadingTextCommand.ExecuteAsync(null);
        // Trailing spaces are removed and the run of three newlines ends up as one blank line,
        // followed by the disclaimer.
        Assert.Equal("【総合所見】\n落ち着いて進めてください。\n\n" + TestServices.PolishDisclaimer, shell.ReadingEditorText);
        Assert.Contains("AI未使用", shell.StatusMessage);

        shell.ExportOfficeTextCommand.Execute("rtf");
        shell.ExportOfficeTextCommand.Execute("txt");
        var files = Directory.GetFiles(env.Exports);
        Assert.StartsWith(@"{\rtf", File.ReadAllText(Assert.Single(files, f => f.EndsWith(".rtf"))));
        Assert.Contains("落ち着いて進めてください。", File.ReadAllText(Assert.Single(files, f => f.EndsWith(".txt"))));
    }

    [Fact]
    public async Task Practice_BooksWithNoThemeChosen_CountsRevenue_ExportsIcs_AndRunsTheBatch()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        // Three days from today at 10:00, so the booking falls inside the 30-day .ics window that
        // starts today.
        var when = DateTime.Today.AddDays(3).AddHours(10);
        shell.NewAppointmentName = "予約 花子";
        shell.NewAppointmentDate = when.ToString("yyyy/MM/dd HH:mm");
        shell.NewAppointmentFee = "8000";
        shell.AddAppointmentCommand.Execute(null);

        var booked = Assert.Single(shell.Appointments);
        Assert.Equal(("予約 花子", ""), (booked.CustomerName, booked.Theme));
        // The amount is formatted with the test's current culture.
        Assert.Contains($"通算 1 件 / {8000:N0} 円", shell.RevenueSummaryText);

        shell.IcsFromDateText = DateTime.Today.ToString("yyyy/MM/dd");
        shell.IcsDaysText = "30";
        shell.ExportAppointmentsIcsCommand.Execute(null);
        var ics = File.ReadAllText(Assert.Single(Directory.GetFiles(env.Exports, "*.ics")));
        Assert.Contains("BEGIN:VEVENT", ics);
        Assert.Contains("予約 花子", ics);

        // The premium batch writes the chosen kind for every stored customer.
        AddCustomer(shell, "一括 太郎", "1984/06/15");
        shell.PremiumBatchKindsText = "techo";
        shell.PremiumBatchYearText = "2026";
        await shell.RunPremiumBatchCommand.ExecuteAsync(null);
        Assert.StartsWith("生成1件・エラー0件・スキップ0件（対象1名）", shell.PremiumBatchStatus);
        // Searched with AllDirectories because the batch writes into subfolders.
        Assert.Single(Directory.GetFiles(Path.Combine(env.Root, "Documents", "RikujinPro", "PremiumBatch"), "*.pdf", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task LiveCockpit_ShowsSnapshot_RunsTimer_SavesAndEditsNotes()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        var customer = AddCustomer(shell, "対面 太郎", "1984/06/15");
        await ReadAsync(shell, customer.DisplayName);
        var cockpit = shell.LiveCockpit;
        Assert.StartsWith("対面 太郎 様", cockpit.SummaryLine);

        cockpit.StartTimerCommand.Execute(null);
        Assert.True(cockpit.IsTimerRunning);
        cockpit.StopTimerCommand.Execute(null);
        Assert.False(cockpit.IsTimerRunning);

        cockpit.NoteText = "仕事の相談";
        cockpit.SaveNoteToHistoryCommand.Execute(null);
        cockpit.SelectedNote = Assert.Single(cockpit.NoteHistory);
        cockpit.BeginEditSelectedNoteCommand.Execute(null);
        cockpit.NoteText = "仕事の相談（転職）";
        cockpit.UpdateSelectedNoteCommand.Execute(null);

        // The note store file is read directly to show the edit was saved, not only shown on
        // screen.
        var stored = new JsonCockpitNoteStore(Path.Combine(env.Root, "cockpit-notes.json")).Load(customer.CustomerId);
        Assert.Equal("仕事の相談（転職）", Assert.Single(stored).Text);
        Assert.Equal("仕事の相談（転職）", Assert.Single(cockpit.NoteHistory).Text);
    }

    [Fact]
    public async Task MailReadingPack_DraftsFromTheReading_SavesTemplates_AndWritesThePdf()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        await ReadAsync(shell);
        var pack = shell.MailReadingPack;
        pack.GenerateDraftCommand.Execute(null);
        Assert.NotEmpty(pack.DraftText);
        Assert.Equal(pack.DraftText.Length, pack.CharCount);
        Assert.Equal("試験 太郎", pack.Addressee);

        pack.GreetingTemplate = "{customerName}様、{category}のご依頼ありがとうございます。";
        pack.SaveTemplatesCommand.Execute(null);
        Assert.Equal(pack.GreetingTemplate, new JsonMailTemplateStore(Path.Combine(env.Root, "mail-templates.json")).Load().Greeting);

        // A category picked after the draft was built does not relabel that draft.
        pack.SelectedCategoryId = pack.Categories[1].Id;
        pack.ExportPdfCommand.Execute(null);
        var pdf = pack.Status.Split('\n')[^1];
        Assert.Equal(Path.Combine(env.Exports, "メール鑑定パック"), Path.GetDirectoryName(pdf));
        using var read = PdfDocument.Open(pdf);
        // The greeting carries the first category's label, the one the draft was built with, not
        // the category picked later.
        Assert.Contains($"試験 太郎様、{pack.Categories[0].Label}のご依頼ありがとうございます。", string.Concat(read.GetPages().Select(p => p.Text)));
    }

    [Fact]
    public async Task PresentationMode_BuildsChapters_FollowsCourse_RunsTimer_AndGoesBack()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        await ReadAsync(shell);
        var mode = shell.PresentationMode;
        // Four chapters totalling 60 minutes by default. A 30-minute course scales the total to
        // 30.
        Assert.Equal(4, mode.ScriptChapters.Count);
        Assert.Equal(60, mode.ScriptChapters.Sum(c => c.MinutesBudget));
        mode.SetCourseMinutesCommand.Execute(30);
        Assert.Equal(30, mode.ScriptChapters.Sum(c => c.MinutesBudget));
        mode.SelectChapterCommand.Execute(2);
        Assert.Equal(2, mode.SelectedChapterIndex);
        mode.StartTimerCommand.Execute(null);
        Assert.True(mode.IsTimerRunning);

        mode.BackCommand.Execute(null);
        // Going back from presentation mode lands on the live cockpit.
        Assert.Equal(AppScreen.LiveCockpit, shell.SelectedScreen);
    }

    [Fact]
    public async Task LibraryViewer_FiltersByCategory_Keyword_AndRelatedEntries()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        await ReadAsync(shell);
        var library = shell.LibraryViewer;
        var category = library.Categories[1];
        library.SelectedCategory = category;
        // The hit count must equal the count shown on the category.
        Assert.Equal(category.Count, library.HitCount);
        Assert.All(library.Entries, e => Assert.Equal(category.Name, e.Category));

        library.SelectedCategory = library.Categories[0];
        var word = library.Entries[0].Title;
        library.SearchText = word;
        // A keyword matches if it appears in either the title or the body.
        Assert.All(library.Entries, e => Assert.True(e.Title.Contains(word) || e.Body.Contains(word)));

        library.SearchText = "";
        library.RelatedOnly = true;
        Assert.True(library.RelatedCount > 0);
        Assert.Equal(library.RelatedCount, library.HitCount);
    }

    [Fact]
    public void ReportStudio_SavesChapterOrderAndCustomChapter_AndResets()
    {
        using var env = new ShellEnv();
        var studio = env.Shell.ReportStudio;
        var store = new JsonReportLayoutStore(Path.Combine(env.Root, "report-layout.json"));
        var first = studio.StandardChapters[0];
        // Moving the first chapter down puts it at index 1, which is what the saved layout is
        // checked for.
        studio.MoveDownCommand.Execute(first);
        studio.StandardChapters[2].IsEnabled = false;
        studio.CustomChapterTitle = "鑑定士より";
        studio.CustomChapterBody = "ご相談ありがとうございました。";
        studio.SaveCommand.Execute(null);

        var saved = store.Load()!;
        Assert.Equal(first.Key, saved.StandardChapters[1].Key);
        Assert.False(saved.StandardChapters[2].Enabled);
        Assert.Equal(("鑑定士より", "ご相談ありがとうございました。"), (saved.CustomChapterTitle, saved.CustomChapterBody));

        studio.ResetCommand.Execute(null);
        var reset = store.Load()!;
        var defaults = ReportLayoutCatalog.CreateDefault();
        // Reset saves the default chapters and clears the custom chapter.
        Assert.Equal(defaults.StandardChapters, reset.StandardChapters);
        Assert.Equal("", reset.CustomChapterTitle);
    }

    [Fact]
    public async Task PdfPreview_RendersPages_AndTheWalkthroughPdfPrintsItsSteps()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        await ReadAsync(shell);
        await shell.RefreshPreviewCommand.ExecuteAsync("risshiki");
        Assert.NotEmpty(shell.PreviewPages);
        Assert.All(shell.PreviewPages, page => Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], page[..4]));
        Assert.StartsWith($"全{shell.PreviewPages.Count}ページ", shell.PreviewStatus);

        // The walkthrough rows carry each step's text where the exporter prints it, and the guide
        // under the label it looks for. The folder comes from the picker (asked each time).
        await shell.ExportPdfReportCommand.ExecuteAsync("risshiki");
        var path = shell.PdfStatusMessage!.Split('\n')[^1];
        // The folder comes from the test picker: "picked" under Root.
        Assert.Equal(Path.Combine(env.Root, "picked"), Path.GetDirectoryName(path));
        using var pdf = PdfDocument.Open(path);
        Assert.Equal(shell.PreviewPages.Count, pdf.NumberOfPages);
        // Only plain spaces are removed here, unlike the whitespace squeeze in PdfTests.
        var text = string.Concat(pdf.GetPages().Select(p => p.Text)).Replace(" ", "");
        var nav = shell.Presenter!.Document.RisshikiNav;
        var first = nav.Steps.OrderBy(s => s.Order).First();
        // The first step by Order must be printed as 手順1 followed by its title and the first 12
        // characters of its detail.
        Assert.Contains("手順1" + first.Title + first.Detail[..12], text);
        Assert.Contains("読み方の指針" + nav.PositionGuideText[..12], text);
    }

    [Fact]
    public async Task Licence_TrialAtStart_LimitsMenuSchoolsCustomersTextAndAssistant()
    {
        using var env = new ShellEnv(activated: false);
        var shell = env.Shell;
        Assert.True(shell.IsTrial);
        Assert.Equal(AppScreen.FirstRun, shell.SelectedScreen);
        Assert.Contains("体験版", shell.ProductName);
        // The trial menu shows just four screens and a single school.
        Assert.Equal([AppScreen.Intake, AppScreen.Chart, AppScreen.Editor, AppScreen.Settings], shell.NavItems.Select(n => n.Screen));
        Assert.Equal(["JP_STANDARD_CHUKI"], shell.RuleSets.Select(r => r.RuleSetId));

        await ReadAsync(shell);
        Assert.Contains("※体験版では", shell.PreviewText);

        // One more customer than the limit is attempted, and the last one is refused.
        for (var i = 1; i <= ShellViewModel.TrialCustomerLimit + 1; i++)
        {
            AddCustomer(shell, $"体験 {i}", "1990/01/01");
        }
        Assert.Equal(ShellViewModel.TrialCustomerLimit, shell.Customers.Count);
        Assert.Contains("5件まで", shell.StatusMessage);

        shell.ChatInput = "昴星課って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        // In the trial, the assistant answers with a pointer to the full product instead of an
        // answer.
        Assert.Contains("製品版", shell.ChatMessages[^1].Text);
    }

    [Fact]
    public void Licence_TokenTheAppKeyDidNotSignIsRefused_OneItsOwnKeySignedIsAccepted()
    {
        // The program's key: the test's token is refused and nothing is stored.
        using (var appKey = new ShellEnv(activated: false, testKey: false))
        {
            // This env keeps the app's own licence registration, so a token signed with TestKey is
            // refused.
            appKey.Shell.ActivationKeyInput = SignedToken();
            appKey.Shell.ActivateLicenseCommand.Execute(null);
            Assert.False(appKey.Shell.IsActivated);
            Assert.StartsWith("ライセンス認証できませんでした", appKey.Shell.StatusMessage);
            // A refused token is not stored, and the menu stays at its four trial screens.
            Assert.False(File.Exists(appKey.TokenPath));
            Assert.Equal(4, appKey.Shell.NavItems.Count);
        }

        // A manager carrying the signer's key accepts it, stores it and widens the menu.
        using var ownKey = new ShellEnv(activated: false);
        // This env's manager carries TestKey's public half, so the same kind of token is accepted.
        ownKey.Shell.ActivationKeyInput = SignedToken();
        ownKey.Shell.ActivateLicenseCommand.Execute(null);
        Assert.True(ownKey.Shell.IsActivated);
        Assert.True(File.Exists(ownKey.TokenPath));
        Assert.Equal(AppScreen.Dashboard, ownKey.Shell.SelectedScreen);
        Assert.Contains(ownKey.Shell.NavItems, n => n.Screen == AppScreen.LiveCockpit);
    }

    [Fact]
    public async Task AiChat_GivesTheFixedReply_WhenNoAiAnswers()
    {
        using var env = new ShellEnv();
        var shell = env.Shell;
        Assert.True(shell.ChatMessages[0].IsWelcome);
        shell.ChatInput = "昴星課って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        // Skip(1) passes over the welcome message, leaving the question and the fixed reply.
        Assert.Equal(["昴星課って何？", TestServices.AiUnavailableReply], shell.ChatMessages.Skip(1).Select(m => m.Text));
    }
}
