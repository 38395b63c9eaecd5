/*
 * Turns command-line options into premium document exports. Each public method first checks the
 * premium edition, then reads options through the arg callback and gathers data from services
 * resolved out of the provider, such as the customer and appointment stores, the chart composers
 * and the shared shell view model. It hands a request to an exporter and records the outcome as a
 * JSON file in the output folder. Reject, Fail and Finish reduce every outcome to a bool plus one
 * line on standard error. Stores are initialized before they are searched by blocking on their
 * tasks, and the mail and text exports drive the same ShellViewModel as the screen, so
 * ApplySubject must run before its draft or document is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using Microsoft.Extensions.DependencyInjection;
using FortuneKit.Application.Operations;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Presentation.ViewModels;
using RikujinPro.Rulesets;
using RikujinPro.Text;

namespace RikujinPro.Desktop.Cli;

/// <summary>
/// 鑑定文とは独立の「Office」書類出力（プレミアム版限定）。
/// </summary>
internal static class OfficeCli
{
    /// <summary>
    /// Printed by Reject whenever AppEdition.IsPremium is false, shared by every public export.
    /// </summary>
    private const string PremiumOnlyMessage = "この機能はプロプレミアム版限定です。プロプレミアム版でご利用ください。";

    /// <summary>ルールセット比較 PDF を書き出す。</summary>
    public static bool ExportRuleSet(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        // The edition check sits outside the try block, so a non-premium build returns false
        // before any service is resolved or any folder is touched.
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // With neither date nor time given this is the current moment; a date alone is taken
            // at 12:00, as traced in ParseMoment.
            var date = ParseMoment(arg("--moment-date"), arg("--moment-time"));
            // A blank purpose becomes 総合. SentekiIdOf maps that, and any label outside its table,
            // to general, while the raw label still goes into the PDF request.
            var purpose = string.IsNullOrWhiteSpace(arg("--purpose")) ? "総合" : arg("--purpose").Trim();
            // Only the name is used here; the birth date and gender that ResolveSubject also works
            // out are dropped.
            var name = ResolveName(provider, arg);

            var rows = provider.GetRequiredService<RikujinRuleSetComparisonBuilder>()
                .Build(name, date, SentekiIdOf(purpose));

            // Made absolute once so the exporter writes into the same folder where Finish later
            // places the result JSON.
            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IRuleSetComparisonPdfExporter>().Export(new RuleSetComparisonPdfRequest(
                name,
                date,
                purpose,
                rows,
                RikujinRuleSetComparisonBuilder.AxisNotes,
                directory,
                Practitioner(provider),
                false,
                arg("--theme")));

            // Finish serializes the whole exporter result only when OutputPath is non-empty;
            // otherwise the exporter's message goes to standard error and false is returned.
            return Finish(result.OutputPath, result.Message, directory, "ruleset-comparison-pdf-result.json", result);
        }
        catch (Exception ex)
        {
            // Any exception, including a missing service registration from GetRequiredService,
            // becomes one error line with ex.Message and a false result.
            return Fail(ex);
        }
    }

    /// <summary>家族相性一覧 PDF（顧客台帳の最近更新からメンバーを自動選出）。</summary>
    public static bool ExportFamily(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // A missing or non-numeric --family-count defaults to 6 before
            // FamilyMatrixLimits.Clamp bounds it.
            var count = FamilyMatrixLimits.Clamp(int.TryParse(arg("--family-count"), out var c) ? c : FamilyMatrixLimits.DefaultMembers);
            // LoadCustomers reads one page of at most 500 customers, so only those can be
            // selected.
            var customers = LoadCustomers(provider);
            var candidates = FamilyMemberSelector.SelectRecent(
                customers.Select(x => new FamilyMemberSelector.Candidate(x.CustomerId, x.DisplayName, x.BirthDate, x.Gender, x.UpdatedAt)),
                count);
            // One or zero candidates cannot form a pair, so the run stops with the current count
            // in the message and no PDF is written.
            if (candidates.Count < 2)
            {
                Console.Error.WriteLine($"家族相性には生年月日のある顧客が2名以上必要です（現在{candidates.Count}名）。");
                return false;
            }

            // Anything other than setsu or jp_setsu, including a missing option, selects the
            // standard preset.
            var profile = ResolveProfile(arg("--profile"));
            var date = ParseMoment(arg("--moment-date"), arg("--moment-time"));
            var family = provider.GetRequiredService<RikujinFamilyMatrixBuilder>().Build(
                candidates.Select(p => new RikujinFamilyMatrixBuilder.Person(p.DisplayName, p.CustomerId, p.BirthDate, p.Gender)).ToList(),
                date,
                profile);

            // A blank --family-name becomes ご家族 in the request.
            var familyName = string.IsNullOrWhiteSpace(arg("--family-name")) ? "ご家族" : arg("--family-name").Trim();
            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest(
                familyName,
                date,
                profile.DisplayName,
                family.SharedChartLine,
                family.Members,
                family.Pairs,
                directory,
                Practitioner(provider),
                false,
                arg("--theme")));

            return Finish(result.OutputPath, result.Message, directory, "family-matrix-pdf-result.json", result);
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>メール鑑定文面案（テキスト＋PDF）。画面と同一経路。</summary>
    public static bool ExportMailDraft(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // ApplySubject writes the command-line subject and moment into this shell and
            // recomputes its chart before the mail pack below is read.
            var shell = provider.GetRequiredService<ShellViewModel>();
            ApplySubject(shell, arg);

            var mail = shell.MailReadingPack;
            // Here --theme chooses the mail category through a loose match, while the other
            // exports pass --theme to their exporter unchanged.
            var category = MailDraftBuilder.ResolveCategoryFromLoose(arg("--theme"));
            mail.SelectedCategoryId = category.Id;
            // Target length is clamped to 300–6000; for example --chars 10000 gives 6000, --chars
            // 100 gives 300, and a missing or non-numeric value gives 1600.
            mail.TargetChars = int.TryParse(arg("--chars"), out var chars)
                ? Math.Clamp(chars, 300, 6000)
                : 1600;
            // The command runs synchronously; an empty DraftText afterwards is treated as failure,
            // and mail.Status is printed as the reason.
            mail.GenerateDraftCommand.Execute(null);
            if (string.IsNullOrWhiteSpace(mail.DraftText))
            {
                Console.Error.WriteLine(mail.Status);
                return false;
            }

            // A typed addressee takes priority over the intake display name for the placeholders
            // and for the PDF recipient.
            var name = string.IsNullOrWhiteSpace(mail.Addressee) ? shell.IntakeDisplayName : mail.Addressee.Trim();
            // Replaces exactly two placeholders with ordinal matching, so "{customerName}様"
            // becomes the addressee followed by 様; any other braces stay as typed.
            string Fill(string t) => t
                .Replace("{customerName}", name, StringComparison.Ordinal)
                .Replace("{category}", category.Label, StringComparison.Ordinal);

            var directory = Path.GetFullPath(outputDirectory);
            // Created here because the plain-text draft is written before the exporter runs.
            Directory.CreateDirectory(directory);
            var draftTextPath = Path.Combine(directory, "mail-draft.txt");
            // UTF8Encoding(true) writes a UTF-8 byte-order mark ahead of the draft text.
            File.WriteAllText(draftTextPath, mail.DraftText, new UTF8Encoding(true));

            var result = provider.GetRequiredService<IMailReadingPdfExporter>().Export(new MailReadingPdfRequest(
                name,
                category.Label,
                mail.TargetChars,
                mail.DraftText,
                Fill(mail.GreetingTemplate),
                Fill(mail.ClosingTemplate),
                Fill(mail.DisclaimerTemplate),
                directory,
                Practitioner(provider)));

            // Unlike the other exports, this result JSON embeds the full draft text and the
            // text-file path alongside the PDF details.
            return Finish(result.OutputPath, result.Message, directory, "mail-draft-result.json", new
            {
                Category = category.Label,
                mail.TargetChars,
                mail.CharCount,
                Addressee = name,
                DraftPath = draftTextPath,
                result.OutputPath,
                result.PageCount,
                result.Message,
                Draft = mail.DraftText
            });
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>講師キット教材 PDF。</summary>
    public static bool ExportLecturerKit(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // Accepts a null option; intermediate, chukyu or 中級 in any letter case give
            // Intermediate, and everything else, including empty, gives Beginner.
            var levelText = (arg("--level") ?? "").Trim().ToLowerInvariant();
            var level = levelText is "intermediate" or "chukyu" or "中級"
                ? LecturerKitLevel.Intermediate
                : LecturerKitLevel.Beginner;
            // With noonWhenMissing, a run with no date or time uses today at 12:00, so the moment
            // does not depend on the time of day the command runs.
            var date = ParseMoment(arg("--moment-date"), arg("--moment-time"), noonWhenMissing: true);
            var profile = ResolveProfile(arg("--profile"));
            // One general-purpose reading with no customer serves as the teaching example; the
            // steps, quiz and FAQ below are all derived from this single document.
            var doc = provider.GetRequiredService<RikujinReadingComposer>().Compose(new RikujinReadingRequest(
                DisplayName: "講師キット教材",
                CustomerId: null,
                MomentJst: date,
                Profile: profile,
                SentekiId: "general"));
            var repo = provider.GetRequiredService<RikujinTextRepository>();
            var steps = RikujinLecturerKitContentBuilder.BuildSteps(doc, level);
            var quiz = RikujinLecturerKitContentBuilder.BuildQuiz(repo, doc, level);
            var faq = RikujinLecturerKitContentBuilder.BuildFaq(repo, doc);

            var directory = Path.GetFullPath(outputDirectory);
            // A null DisplayName becomes an empty string for this request.
            var result = provider.GetRequiredService<ILecturerKitPdfExporter>().Export(new LecturerKitPdfRequest(
                profile.DisplayName ?? "",
                date,
                level,
                steps,
                faq,
                quiz,
                directory,
                Practitioner(provider),
                false,
                arg("--theme")));

            return Finish(result.OutputPath, result.Message, directory, "lecturer-kit-pdf-result.json", result);
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>再鑑定・フォローアップ PDF（期間内に転機のある顧客ごとの案内文付き）。</summary>
    public static bool ExportFollowUp(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // The window is kept to 1–3 months: --months 6 gives 3, 0 or a negative value gives 1,
            // and a missing or non-numeric value gives 3.
            var months = Math.Clamp(int.TryParse(arg("--months"), out var m) ? m : 3, 1, 3);
            // An unreadable --date falls back to today without any message.
            var target = ParseDate(arg("--date")) ?? DateOnly.FromDateTime(DateTime.Now);
            var windowEnd = target.AddMonths(months);
            var profile = ResolveProfile(arg("--profile"));
            // Both bounds are moved one day forward to midnight; for a target on the 10th with one
            // month, the search runs from midnight on the 11th to midnight on the 11th of the next
            // month. The switch list found here is shared by every customer.
            var switches = provider.GetRequiredService<RikujinProToolsBuilder>()
                .FindGetsushoSwitches(target.AddDays(1).ToDateTime(TimeOnly.MinValue), windowEnd.AddDays(1).ToDateTime(TimeOnly.MinValue), profile.Yuejiang);
            var customers = LoadCustomers(provider);
            var composer = provider.GetRequiredService<RikujinReadingComposer>();
            var cockpitBuilder = provider.GetRequiredService<RikujinCockpitSnapshotBuilder>();
            // Loaded once for all customers; greeting and closing are filled per customer below,
            // while the disclaimer is passed on unfilled.
            var template = provider.GetRequiredService<IMailTemplateStore>().Load();
            var practitioner = Practitioner(provider);

            var letters = new List<FollowUpLetterInput>();
            var customersWithoutName = new List<string>();
            foreach (var c in customers)
            {
                // A customer with a blank display name is recorded by ID in customersWithoutName
                // and gets no letter.
                if (string.IsNullOrWhiteSpace(c.DisplayName))
                {
                    customersWithoutName.Add(c.CustomerId);
                    continue;
                }

                // A default BirthDate counts as unknown and is passed on as null.
                var birth = c.BirthDate == default ? (DateOnly?)null : c.BirthDate;
                var events = RikujinFollowUpDetector.Detect(c.CustomerId, c.DisplayName, birth, target, months, switches);
                // Only customers with at least one detected event in the window receive a letter.
                if (events.Count == 0)
                {
                    continue;
                }

                string currentStatusLine;
                // A failure for one customer replaces that customer's summary with a fixed message
                // instead of aborting the whole export.
                try
                {
                    // The current chart is cast at 12:00 on the target date, for the general
                    // purpose, with the customer's birth date and gender.
                    var doc = composer.Compose(new RikujinReadingRequest(c.DisplayName, c.CustomerId, target.ToDateTime(new TimeOnly(12, 0)), profile, "general", null, birth, c.Gender));
                    var snap = cockpitBuilder.Build(doc, profile);
                    // Three snapshot lines joined with \n make up the current-chart summary in the
                    // letter.
                    currentStatusLine = $"{snap.GetsushoLine}\n{snap.KataiLine}\n{snap.NenmeiLine}";
                }
                catch
                {
                    currentStatusLine = "現在の課式を算出できませんでした。";
                }

                // For follow-up letters the category placeholder is always これからの転機.
                string Fill(string t) => t
                    .Replace("{customerName}", c.DisplayName, StringComparison.Ordinal)
                    .Replace("{category}", "これからの転機", StringComparison.Ordinal);
                letters.Add(new FollowUpLetterInput(c.CustomerId, c.DisplayName, currentStatusLine, events, Fill(template.Greeting), Fill(template.Closing)));
            }

            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IFollowUpCenterPdfExporter>().Export(new FollowUpCenterPdfRequest(
                target,
                windowEnd,
                months,
                customers.Count,
                letters,
                customersWithoutName,
                template.Disclaimer,
                directory,
                practitioner,
                false,
                arg("--theme")));

            return Finish(result.OutputPath, result.Message, directory, "followup-pdf-result.json", result);
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>指定日の予約ごとの鑑定準備シート PDF。</summary>
    public static bool ExportPrepSheet(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            var target = ParseDate(arg("--date")) ?? DateOnly.FromDateTime(DateTime.Now);
            var profile = ResolveProfile(arg("--profile"));
            var builder = provider.GetRequiredService<RikujinProToolsBuilder>();
            var composer = provider.GetRequiredService<RikujinReadingComposer>();
            var cockpitBuilder = provider.GetRequiredService<RikujinCockpitSnapshotBuilder>();
            var cockpitNotes = provider.GetRequiredService<ICockpitNoteStore>();

            // The practice store is initialized before appointments are listed, by blocking on the
            // task.
            provider.GetRequiredService<FortuneKit.Application.Practice.InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
            // Up to 5000 appointments are fetched, then only those whose local date equals the
            // target are kept, in time order.
            var appointments = provider.GetRequiredService<ListAppointmentsUseCase>()
                .ExecuteAsync(5000).GetAwaiter().GetResult()
                .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == target)
                .OrderBy(a => a.ScheduledAt)
                .ToList();

            var customers = LoadCustomers(provider);
            // The three-month window here matches the 3 passed to Detect below.
            var switches = builder.FindGetsushoSwitches(target.AddDays(1).ToDateTime(TimeOnly.MinValue), target.AddMonths(3).AddDays(1).ToDateTime(TimeOnly.MinValue), profile.Yuejiang);

            var inputs = new List<PrepSheetAppointmentInput>();
            foreach (var a in appointments)
            {
                // Appointments are linked to customers only by an exact, case-sensitive
                // display-name match.
                var matches = customers.Where(c => string.Equals(c.DisplayName, a.CustomerName, StringComparison.Ordinal)).ToList();
                // With no match, or with several customers of the same name, a sheet is still
                // produced without customer data, and ambiguous records the several-match case.
                if (matches.Count != 1)
                {
                    inputs.Add(PrepSheetContentBuilder.Build(a, null, null, Array.Empty<RikujinFollowUpEvent>(), null, null, isAmbiguousMatch: matches.Count > 1));
                    continue;
                }

                var c = matches[0];
                var birth = c.BirthDate == default ? (DateOnly?)null : c.BirthDate;
                RikujinCockpitSnapshot? snap = null;
                // If composing fails, snap stays null and the sheet is built without a chart; the
                // exception is discarded.
                try
                {
                    // The chart is cast at the appointment's local scheduled time, while the
                    // follow-up export uses noon.
                    var doc = composer.Compose(new RikujinReadingRequest(c.DisplayName, c.CustomerId, a.ScheduledAt.LocalDateTime, profile, "general", null, birth, c.Gender));
                    snap = cockpitBuilder.Build(doc, profile);
                }
                catch { }

                var events = RikujinFollowUpDetector.Detect(c.CustomerId, c.DisplayName, birth, target, 3, switches);

                // Asks for one session and takes the first, or null when the customer has none.
                var session = provider.GetRequiredService<ListReadingSessionsUseCase>().ExecuteAsync(c.CustomerId, 1).GetAwaiter().GetResult().FirstOrDefault();

                // The newest cockpit note by SavedAt, or null when there are none.
                var note = cockpitNotes.Load(c.CustomerId).OrderByDescending(n => n.SavedAt).FirstOrDefault();

                inputs.Add(PrepSheetContentBuilder.Build(a, new PrepSheetContentBuilder.CustomerLookup(c.CustomerId, c.DisplayName, birth, c.Gender), snap, events, session, note));
            }

            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IPrepSheetPdfExporter>().Export(new PrepSheetPdfRequest(
                target,
                inputs,
                directory,
                Practitioner(provider),
                false,
                arg("--theme")));

            return Finish(result.OutputPath, result.Message, directory, "prepsheet-result.json", result);
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>SNS 投稿用カード画像（1枚または1週間分）。</summary>
    public static bool ExportSns(IServiceProvider provider, string outputDirectory, Func<string, string> arg, bool week)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            var date = ParseDate(arg("--date")) ?? DateOnly.FromDateTime(DateTime.Now);
            // "2" or sanden gives TodaySanden, "3" or kijin gives TodayKijin, and anything else,
            // including "1" or a missing option, gives TodayKatai.
            var template = (arg("--template") ?? "1").Trim().ToLowerInvariant() switch
            {
                "2" or "sanden" => SnsCardTemplateKind.TodaySanden,
                "3" or "kijin" => SnsCardTemplateKind.TodayKijin,
                _ => SnsCardTemplateKind.TodayKatai
            };
            var sizeText = (arg("--size") ?? "square").Trim().ToLowerInvariant();
            // portrait, tate or 縦長 give Portrait; any other value gives Square.
            var size = sizeText is "portrait" or "tate" or "縦長"
                ? SnsCardSizeKind.Portrait
                : SnsCardSizeKind.Square;
            // navy, 紺 or 紺地 give Navy, kinari or 生成り give Kinari, and anything else gives White.
            var color = (arg("--color") ?? "white").Trim().ToLowerInvariant() switch
            {
                "navy" or "紺" or "紺地" => SnsCardColorThemeKind.Navy,
                "kinari" or "生成り" => SnsCardColorThemeKind.Kinari,
                _ => SnsCardColorThemeKind.White
            };
            var profile = ResolveProfile(arg("--profile"));
            var content = provider.GetRequiredService<RikujinSnsContentBuilder>()
                .Build(template, profile, date, week && template == SnsCardTemplateKind.TodayKijin);

            var directory = Path.GetFullPath(outputDirectory);
            var exporter = provider.GetRequiredService<ISnsCardImageExporter>();
            var request = new SnsCardExportRequest(template, content, date, size, color, Practitioner(provider), directory, week);
            // Single mode wraps its one result in an array so both modes go through the same check
            // below.
            IReadOnlyList<SnsCardExportResult> results = week
                ? exporter.ExportWeek(request)
                : new[] { exporter.Export(request) };

            // Success depends on the first result alone: an empty list, or a first result without
            // a path, returns false, printing that result's message when there is one.
            if (results.Count == 0 || string.IsNullOrEmpty(results[0].OutputPath))
            {
                if (results.Count > 0)
                {
                    Console.Error.WriteLine(results[0].Message);
                }

                return false;
            }

            // Written directly instead of through Finish so that every produced file is listed,
            // with Count equal to results.Count.
            File.WriteAllText(
                Path.Combine(directory, "sns-export-result.json"),
                JsonSerializer.Serialize(new { Mode = week ? "week" : "single", Count = results.Count, Files = results }, JsonOptions),
                Encoding.UTF8);
            return true;
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>年間の月別詳細レポート PDF。</summary>
    public static bool ExportMonthly(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // A missing or non-numeric --year defaults to the current year.
            var year = int.TryParse(arg("--year"), out var y) ? y : DateTime.Now.Year;
            var profile = ResolveProfile(arg("--profile"));
            var purpose = string.IsNullOrWhiteSpace(arg("--purpose")) ? "総合" : arg("--purpose").Trim();
            // Unlike the rule-set export, birth date and gender are kept here and passed on to the
            // monthly builder.
            var (name, birth, gender) = ResolveSubject(provider, arg);

            var months = provider.GetRequiredService<RikujinMonthlyDeepBuilder>()
                .Build(profile, year, name, SentekiIdOf(purpose), birth, gender);

            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IMonthlyDeepReportPdfExporter>().Export(new MonthlyDeepReportPdfRequest(
                name,
                year,
                profile.DisplayName,
                BoundaryLabel(profile),
                purpose,
                months,
                directory,
                Practitioner(provider),
                false,
                arg("--theme")));

            return Finish(result.OutputPath, result.Message, directory, "monthly-deep-pdf-result.json", result);
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>鑑定文のテキスト／RTF 書き出し（画面と同一経路）。</summary>
    public static bool ExportText(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        // The same premium gate applies to plain text and RTF output.
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            var formatText = (arg("--format") ?? "").Trim().ToLowerInvariant();
            // rtf or word give RTF; anything else, including a missing option, gives plain text.
            var format = formatText is "rtf" or "word"
                ? TextReportFormat.Rtf
                : TextReportFormat.Txt;

            var shell = provider.GetRequiredService<ShellViewModel>();
            // Must run before LastDocument is read, because RecomputeChart inside it produces the
            // document.
            ApplySubject(shell, arg);

            var doc = shell.LastDocument;
            // A null document means the shell could not settle a subject, so nothing is written.
            if (doc is null)
            {
                Console.Error.WriteLine("鑑定文を作成できませんでした（鑑定対象が未確定です）。");
                return false;
            }

            // The purpose label is the document's senteki entry whose ID matches the subject's, or
            // 総合 when none matches.
            var purpose = doc.Senteki.FirstOrDefault(s => s.SentekiId == doc.Subject.SentekiId)?.SentekiLabel ?? "総合";
            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<ITextReportExporter>().Export(new TextReportExportRequest(
                doc.Subject.DisplayName,
                purpose,
                shell.SelectedRuleSetName,
                shell.ReadingEditorText ?? shell.PreviewText ?? "",
                shell.BuildSummaryLinesForExport(doc),
                directory,
                format,
                Practitioner(provider)));

            return Finish(result.OutputPath, result.Message, directory, "text-export-result.json", new
            {
                Format = format.ToString(),
                result.OutputPath,
                result.BytesWritten,
                result.Message
            });
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>予約の iCalendar (.ics) 書き出し。</summary>
    public static bool ExportIcs(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            var from = ParseDate(arg("--from")) ?? DateOnly.FromDateTime(DateTime.Now);
            // A missing or non-numeric value gives 30 days, and anything below 1 is raised to 1;
            // for example --days 0 gives 1.
            var days = int.TryParse(arg("--days"), out var d) ? Math.Max(d, 1) : 30;

            provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
            // All fetched appointments are passed on unfiltered; the exporter receives from and
            // days as the window.
            var appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000).GetAwaiter().GetResult();

            var directory = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IIcsExporter>().Export(new IcsExportRequest(appointments, from, days, directory));

            return Finish(result.OutputPath, result.Message, directory, "ics-export-result.json", new
            {
                FromDate = from.ToString("yyyy-MM-dd"),
                Days = days,
                result.EventCount,
                result.OutputPath,
                result.Message
            });
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>顧客台帳からの一括量産。</summary>
    public static bool ExportBatch(IServiceProvider provider, string outputDirectory, Func<string, string> arg)
    {
        if (!AppEdition.IsPremium)
        {
            return Reject();
        }

        try
        {
            // The output kinds come from --kinds through PremiumBatchKinds.Parse.
            var kinds = PremiumBatchKinds.Parse(arg("--kinds"));
            var now = DateTime.Now;
            var year = int.TryParse(arg("--year"), out var y) ? y : now.Year;
            // Defaults to 30 days before now; either way the date is taken at 12:00.
            var from = (ParseDate(arg("--from")) ?? DateOnly.FromDateTime(now.AddDays(-30))).ToDateTime(new TimeOnly(12, 0));
            // A comma-separated ID list with entries trimmed and empty ones dropped; a blank
            // option passes null to SelectTargets.
            var ids = string.IsNullOrWhiteSpace(arg("--ids"))
                ? null
                : arg("--ids").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            var profile = ResolveProfile(arg("--profile"));
            var customers = LoadCustomers(provider);
            var selection = PremiumBatchPlanner.SelectTargets(
                customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.Gender)),
                ids);

            var directory = Path.GetFullPath(outputDirectory);
            // Created up front because the summary JSON below is written even when nothing was
            // generated.
            Directory.CreateDirectory(directory);
            var summary = provider.GetRequiredService<RikujinPremiumBatchRunner>().Run(
                selection.Targets,
                kinds,
                year,
                from,
                now,
                profile,
                Practitioner(provider),
                arg("--theme"),
                directory);

            // Always written, unlike Finish, and records the skipped names and the per-item errors
            // next to the generated files.
            File.WriteAllText(
                Path.Combine(directory, "batch-summary.json"),
                JsonSerializer.Serialize(new
                {
                    Year = year,
                    Kinds = kinds.Select(k => k.ToString()).ToList(),
                    CustomerCount = customers.Count,
                    TargetCount = selection.Targets.Count,
                    SkippedCount = selection.SkippedNames.Count,
                    selection.SkippedNames,
                    GeneratedCount = summary.Generated.Count,
                    ErrorCount = summary.Errors.Count,
                    summary.Generated,
                    summary.Errors
                }, JsonOptions),
                Encoding.UTF8);

            // Zero targets only prints a warning; the method still returns true.
            if (selection.Targets.Count == 0)
            {
                Console.Error.WriteLine("一括量産の対象0件です（氏名のある顧客が見つかりませんでした）。");
            }

            // Errors for individual customers are listed in the summary but do not make the run
            // return false.
            return true;
        }
        catch (Exception ex)
        {
            return Fail(ex);
        }
    }

    /// <summary>
    /// Used by every public export when the edition is not premium.
    /// </summary>
    private static bool Reject()
    {
        Console.Error.WriteLine(PremiumOnlyMessage);
        return false;
    }

    /// <summary>
    /// Catch-all reporter: prints only ex.Message, without a stack trace, and maps the exception to
    /// false.
    /// </summary>
    private static bool Fail(Exception ex)
    {
        Console.Error.WriteLine("出力に失敗しました: " + ex.Message);
        return false;
    }

    /// <summary>
    /// An empty output path is the failure signal every exporter result uses here, so a failed run
    /// prints the message and writes no result JSON.
    /// </summary>
    private static bool Finish(string outputPath, string message, string directory, string resultFileName, object result)
    {
        if (string.IsNullOrEmpty(outputPath))
        {
            Console.Error.WriteLine(message);
            return false;
        }

        File.WriteAllText(Path.Combine(directory, resultFileName), JsonSerializer.Serialize(result, JsonOptions), Encoding.UTF8);
        return true;
    }

    /// <summary>
    /// The practitioner profile is loaded from its store on every call.
    /// </summary>
    private static PractitionerProfile Practitioner(IServiceProvider provider)
        => provider.GetRequiredService<IPractitionerProfileStore>().Load();

    /// <summary>
    /// A null option is treated as empty, so it selects the standard preset.
    /// </summary>
    private static RikujinProfile ResolveProfile(string text)
    {
        var key = (text ?? "").Trim().ToLowerInvariant();
        return key is "setsu" or "jp_setsu"
            ? RikujinProfilePresets.Setsu
            : RikujinProfilePresets.Standard;
    }

    /// <summary>
    /// Chuki gives 中気基準; any other boundary value gives the 節基準 label.
    /// </summary>
    private static string BoundaryLabel(RikujinProfile p)
        => p.Yuejiang != YuejiangBoundary.Chuki ? "節基準（月建と六合）" : "中気基準";

    /// <summary>
    /// Uses the invariant culture; a null or unparseable value gives null.
    /// </summary>
    private static DateOnly? ParseDate(string text)
        => DateOnly.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>
    /// With neither part given: now, or today at 12:00 when noonWhenMissing is set. A date alone is
    /// taken at 12:00, and a time alone uses today's date; for example --moment-time 9:30 alone
    /// gives today at 09:30.
    /// </summary>
    private static DateTime ParseMoment(string dateText, string timeText, bool noonWhenMissing = false)
    {
        var date = ParseDate(dateText);
        TimeOnly? time = TimeOnly.TryParse(timeText, CultureInfo.InvariantCulture, out var t) ? t : null;
        if (date is null && time is null)
        {
            return noonWhenMissing ? DateTime.Today.AddHours(12) : DateTime.Now;
        }

        return (date ?? DateOnly.FromDateTime(DateTime.Now)).ToDateTime(time ?? new TimeOnly(12, 0));
    }

    /// <summary>
    /// Exact, case-sensitive match on the Japanese label; any other text, including 総合, maps to
    /// general.
    /// </summary>
    private static string SentekiIdOf(string label) => label switch
    {
        "求財" => "wealth",
        "疾病" => "illness",
        "失物" => "lost",
        "待人" => "waiting",
        "婚姻" => "marriage",
        "出行" => "travel",
        _ => "general"
    };

    /// <summary>
    /// Initializes the customer store, then searches with empty text for one page of up to 500
    /// customers starting at offset 0.
    /// </summary>
    private static List<CustomerListItemDto> LoadCustomers(IServiceProvider provider)
    {
        provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync().GetAwaiter().GetResult();
        return provider.GetRequiredService<SearchCustomersUseCase>()
            .ExecuteAsync(new CustomerSearchQuery("", 500, 0)).GetAwaiter().GetResult()
            .ToList();
    }

    private static string ResolveName(IServiceProvider provider, Func<string, string> arg)
        => ResolveSubject(provider, arg).Name;

    /// <summary>
    /// Subject priority: an explicit --name with --birth-date and --gender, then the shell's
    /// selected customer, then the shell's intake name.
    /// </summary>
    private static (string Name, DateOnly? BirthDate, Gender Gender) ResolveSubject(IServiceProvider provider, Func<string, string> arg)
    {
        var shell = provider.GetRequiredService<ShellViewModel>();
        var genderText = arg("--gender");
        if (!string.IsNullOrWhiteSpace(arg("--name")))
        {
            return (arg("--name").Trim(), ParseDate(arg("--birth-date")), ParseGender(genderText));
        }

        var selected = shell.SelectedCustomer;
        if (selected is not null)
        {
            // A default birth date counts as unknown.
            var birth = selected.BirthDate == default ? (DateOnly?)null : selected.BirthDate;
            // Any non-null --gender, even one that is empty or unrecognized, overrides the
            // selected customer's GenderLabel and then parses to Unknown.
            return (selected.DisplayName, birth, genderText != null ? ParseGender(genderText) : ParseGender(selected.GenderLabel));
        }

        // The intake name can be empty when nothing has been entered in the shell.
        return (shell.IntakeDisplayName, ParseDate(arg("--birth-date")), ParseGender(genderText));

        // Only the exact strings 男 and 女 are recognized; everything else, including null, gives
        // Unknown.
        static Gender ParseGender(string text) => text switch
        {
            "男" => Gender.Male,
            "女" => Gender.Female,
            _ => Gender.Unknown
        };
    }

    private static void ApplySubject(ShellViewModel shell, Func<string, string> arg)
    {
        // With --name, the selected customer is cleared and the intake fields are filled from the
        // options instead.
        if (!string.IsNullOrWhiteSpace(arg("--name")))
        {
            shell.SelectedCustomer = null;
            shell.IntakeBirthDateText = arg("--birth-date") ?? "";
            // A missing gender becomes 不明, and a missing birth date becomes an empty string.
            shell.IntakeGenderText = arg("--gender") ?? "不明";
            shell.IntakeDisplayName = arg("--name").Trim();
        }

        // The moment is reapplied even without --name. The / in yyyy/MM/dd is the current
        // culture's date separator.
        var moment = ParseMoment(arg("--moment-date"), arg("--moment-time"));
        shell.IntakeMomentDateText = moment.ToString("yyyy/MM/dd");
        shell.IntakeMomentTimeText = moment.ToString("HH:mm");
        if (!string.IsNullOrWhiteSpace(arg("--purpose")))
        {
            shell.SelectedPurposeLabel = arg("--purpose").Trim();
        }

        // Runs last so the recomputed chart sees every field set above.
        shell.RecomputeChart();
    }

    /// <summary>
    /// Indented JSON settings shared by Finish and by the SNS and batch summaries.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
}
