/*
 * Runs four report commands from the command line. Each command first checks the premium edition
 * and reads its options through the arg lookup. It then builds report data with
 * RikujinProToolsBuilder from the service provider and passes that data, with the loaded
 * practitioner profile, to a PDF exporter. Finally it writes the exporter's result as indented
 * JSON into the same directory. Reject, Fail and Finish give every command the same outcome: false
 * with a message on standard error, or true once the JSON file is written. Missing or unreadable
 * options fall back to defaults, except the diff report's past date.
 */
using System.Globalization;
using FortuneKit.Application.Operations;
using Microsoft.Extensions.DependencyInjection;
using RikujinPro.Application.Operations;
using RikujinPro.Presentation.Models;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Presentation.ViewModels;
using RikujinPro.Rulesets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace RikujinPro.Desktop.Cli;

/// <summary>
/// 六壬のプロ ツール（暦・択日ダイジェスト・手帳・比較）をコマンドラインから実行します。
/// いずれもプロプレミアム版限定です。
/// </summary>
internal static class ProToolsCli
{
    private const string PremiumOnlyMessage =
        "この機能はプロプレミアム版限定です。プロプレミアム版でご利用ください。";

    /// <summary>
    /// Shared by every Finish call, so each result file is written indented.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Exports one month's calendar. Returns true only when the exporter reports an output path and
    /// the result JSON has been written.
    /// </summary>
    public static bool ExportCalendar(IServiceProvider provider, string outputDirectory, Func<string, string?> arg)
    {
        if (!AppEdition.IsPremium) return Reject();

        var today = DateTime.Now;
        // A --year that is not an integer falls back to the current year. There is no range check,
        // so any integer reaches the builder.
        var year = int.TryParse(arg("--year"), out var y) ? y : today.Year;
        // A month outside 1 to 12, such as --month 13, is ignored rather than clamped, and the
        // current month is used.
        var month = int.TryParse(arg("--month"), out var m) && m is >= 1 and <= 12 ? m : today.Month;
        var profile = ResolveProfile(arg("--profile"));
        // Option parsing stays outside the try, so Fail reports only errors from building,
        // exporting and writing the JSON.
        try
        {
            var (days, switches) = provider.GetRequiredService<RikujinProToolsBuilder>()
                .BuildCalendar(profile, year, month);
            // The same full path goes to the exporter and to Finish, so the JSON lands beside the
            // PDF.
            var dir = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IRikujinCalendarPdfExporter>().Export(new RikujinCalendarPdfRequest(
                year, month, profile.DisplayName, days, switches, dir,
                provider.GetRequiredService<IPractitionerProfileStore>().Load()));
            return Finish(result.OutputPath, result.Message, dir, "calendar-pdf-result.json", result);
        }
        catch (Exception ex) { return Fail(ex); }
    }

    public static bool ExportTakujitsuDigest(IServiceProvider provider, string outputDirectory, Func<string, string?> arg)
    {
        if (!AppEdition.IsPremium) return Reject();

        var from = ParseDate(arg("--from")) ?? DateOnly.FromDateTime(DateTime.Now);
        // Defaults to 30 and is clamped to 1–366. For example, --days 0 becomes 1, --days 500
        // becomes 366, and an unparsable value gives 30.
        var days = Math.Clamp(int.TryParse(arg("--days"), out var d) ? d : 30, 1, 366);
        // A blank purpose becomes 総合. The label goes into the PDF request, while its id goes to
        // the builder.
        var purpose = string.IsNullOrWhiteSpace(arg("--purpose")) ? "総合" : arg("--purpose")!.Trim();
        var purposeId = SentekiIdOf(purpose);
        var profile = ResolveProfile(arg("--profile"));
        try
        {
            var rows = provider.GetRequiredService<RikujinProToolsBuilder>()
                .BuildDigest(profile, from, days, purposeId);
            var dir = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IRikujinTakujitsuDigestPdfExporter>()
                .Export(new RikujinTakujitsuDigestPdfRequest(
                    arg("--name"), from, days, profile.DisplayName, purpose, rows, dir,
                    provider.GetRequiredService<IPractitionerProfileStore>().Load()));
            return Finish(result.OutputPath, result.Message, dir, "takujitsu-pdf-result.json", result);
        }
        catch (Exception ex) { return Fail(ex); }
    }

    public static bool ExportTecho(IServiceProvider provider, string outputDirectory, Func<string, string?> arg)
    {
        if (!AppEdition.IsPremium) return Reject();

        var year = int.TryParse(arg("--year"), out var y) ? y : DateTime.Now.Year;
        var profile = ResolveProfile(arg("--profile"));
        try
        {
            var data = provider.GetRequiredService<RikujinProToolsBuilder>().BuildTecho(profile, year);
            var dir = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IRikujinTechoPdfExporter>()
                .Export(new RikujinTechoPdfRequest(
                    arg("--name"), data, dir,
                    provider.GetRequiredService<IPractitionerProfileStore>().Load()));
            return Finish(result.OutputPath, result.Message, dir, "techo-pdf-result.json", result);
        }
        catch (Exception ex) { return Fail(ex); }
    }

    public static bool ExportDiff(IServiceProvider provider, string outputDirectory, Func<string, string?> arg)
    {
        if (!AppEdition.IsPremium) return Reject();

        // This is the only option whose absence stops a command: without a readable past date it
        // returns false before any service is resolved.
        var fromDate = ParseDate(arg("--from"));
        if (fromDate is null)
        {
            Console.Error.WriteLine("--from に過去の鑑定日（yyyy-MM-dd）を指定してください。");
            return false;
        }
        // A missing or unreadable past time defaults to noon.
        var fromClock = TimeOnly.TryParse(arg("--from-time"), CultureInfo.InvariantCulture, out var fc)
            ? fc : new TimeOnly(12, 0);
        var from = fromDate.Value.ToDateTime(fromClock);

        var toDate = ParseDate(arg("--moment-date"));
        var toClock = TimeOnly.TryParse(arg("--moment-time"), CultureInfo.InvariantCulture, out var tc)
            ? tc : (TimeOnly?)null;
        // The current reading uses --moment-date at --moment-time, or at noon. Without a date the
        // time is ignored and DateTime.Now is used, time included.
        var to = toDate?.ToDateTime(toClock ?? new TimeOnly(12, 0)) ?? DateTime.Now;

        var purpose = string.IsNullOrWhiteSpace(arg("--purpose")) ? "総合" : arg("--purpose")!.Trim();
        var purposeId = SentekiIdOf(purpose);
        var profile = ResolveProfile(arg("--profile"));
        try
        {
            // The name, birth date and gender fall back to the customer selected in the shell view
            // model. The name falls back last to its intake display name.
            var shell = provider.GetRequiredService<ShellViewModel>();
            var customer = shell.SelectedCustomer;
            var name = string.IsNullOrWhiteSpace(arg("--name")) ? customer?.DisplayName ?? shell.IntakeDisplayName
                : arg("--name")!.Trim();
            var birthDate = ParseDate(arg("--birth-date")) ?? customer?.BirthDate;
            // A non-null --gender, even an empty one, replaces the customer's label. Only the
            // exact labels 男 or 女 choose a gender; anything else becomes Unknown.
            var genderText = arg("--gender") ?? customer?.GenderLabel;
            var gender = genderText == "男" ? FortuneKit.Domain.Gender.Male
                : genderText == "女" ? FortuneKit.Domain.Gender.Female
                : FortuneKit.Domain.Gender.Unknown;

            var data = provider.GetRequiredService<RikujinProToolsBuilder>()
                .BuildDiff(profile, name, from, to, purposeId, birthDate, gender);
            var dir = Path.GetFullPath(outputDirectory);
            var result = provider.GetRequiredService<IRikujinDiffReportPdfExporter>()
                .Export(new RikujinDiffReportPdfRequest(
                    name, purpose, profile.DisplayName, data, dir,
                    provider.GetRequiredService<IPractitionerProfileStore>().Load()));
            return Finish(result.OutputPath, result.Message, dir, "diff-pdf-result.json", result);
        }
        catch (Exception ex) { return Fail(ex); }
    }

    private static bool Reject()
    {
        Console.Error.WriteLine(PremiumOnlyMessage);
        return false;
    }

    /// <summary>
    /// Only the exception message is printed, not the stack trace.
    /// </summary>
    private static bool Fail(Exception ex)
    {
        Console.Error.WriteLine("PDFの作成に失敗しました: " + ex.Message);
        return false;
    }

    /// <summary>
    /// A null or empty output path counts as failure: the exporter's message is printed and no JSON
    /// is written. Otherwise the whole result object is serialized and replaces any earlier file of
    /// that name.
    /// </summary>
    private static bool Finish(string? outputPath, string message, string directory, string resultFileName, object result)
    {
        if (string.IsNullOrEmpty(outputPath))
        {
            Console.Error.WriteLine(message);
            return false;
        }
        File.WriteAllText(Path.Combine(directory, resultFileName), JsonSerializer.Serialize(result, JsonOptions), Encoding.UTF8);
        return true;
    }

    private static RikujinProfile ResolveProfile(string? text)
    {
        // Only setsu or jp_setsu, in any case and with surrounding spaces, select the Setsu
        // preset. Null, empty or other text gives Standard.
        return (text ?? "").Trim().ToLowerInvariant() is "setsu" or "jp_setsu"
            ? RikujinProfilePresets.Setsu
            : RikujinProfilePresets.Standard;
    }

    private static DateOnly? ParseDate(string? text)
    {
        // Parses with the invariant culture. Null or unreadable text gives null, which callers
        // replace with their own defaults or treat as missing.
        return DateOnly.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    }

    /// <summary>
    /// Maps a purpose label to the id passed to the builder. Unknown labels, including 総合, map to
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
}
