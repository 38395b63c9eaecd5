/*
 * Writes each client's premium PDF reports in one batch, and also groups the premium office
 * services and the list of premium themes. Run walks every target and, for each target, every
 * requested kind. It builds the report data from the shared profile plus the target's details,
 * then hands that data to the matching exporter along with the target's own folder. Record turns
 * an exporter result into a generated item, or throws when no output path came back, so that case
 * lands in the same per-item error list as a thrown exception. Failures never stop the loop, and
 * the caller gets both lists in one Summary.
 */
using FortuneKit.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Rulesets;

namespace RikujinPro.Application.Operations;

/// <summary>
/// プレミアム機能の事務ハブ:メールテンプレ・送信記録・PDF/テキスト・ICS・一括生成を 1 か所へ集める(ライセンスゲートは App 層)。
/// </summary>
public sealed record RikujinPremiumOfficeServices(
    IMailTemplateStore MailTemplates,
    IMailReadingPdfExporter MailPdf,
    ITextReportExporter TextExporter,
    IIcsExporter IcsExporter,
    RikujinPremiumBatchRunner BatchRunner)
{
}

/// <summary>
/// 顧客ごとに鑑定(手帳・差分比較・月間総合の 3 点セット)を一括で書き出す
/// (ライセンス検証は App 層で行う前提)。
/// </summary>
public sealed class RikujinPremiumBatchRunner
{
    private readonly IRikujinTechoPdfExporter techo;
    private readonly IRikujinDiffReportPdfExporter diff;
    private readonly IMonthlyDeepReportPdfExporter monthly;
    private readonly RikujinProToolsBuilder tools;
    private readonly RikujinMonthlyDeepBuilder monthlyBuilder;

    public RikujinPremiumBatchRunner(
        IRikujinTechoPdfExporter techo,
        IRikujinDiffReportPdfExporter diff,
        IMonthlyDeepReportPdfExporter monthly,
        RikujinProToolsBuilder tools,
        RikujinMonthlyDeepBuilder monthlyBuilder)
    {
        this.techo = techo;
        this.diff = diff;
        this.monthly = monthly;
        this.tools = tools;
        this.monthlyBuilder = monthlyBuilder;
    }

    /// <summary>
    /// 一括出力。顧客ごとにフォルダを切り、種別ごとに失敗を隔離する
    /// (1 件の失敗で全体を止めず、摘要へ積む)。
    /// </summary>
    public Summary Run(
        IReadOnlyList<PremiumBatchTarget> targets,
        IReadOnlyList<PremiumBatchKind> kinds,
        int year,
        DateTime diffPast,
        DateTime now,
        RikujinProfile profile,
        FortuneKit.Application.Operations.PractitionerProfile practitioner,
        string designThemeId,
        string outputRoot)
    {
        var generated = new List<Item>();
        var errors = new List<ErrorItem>();
        // This folder is created outside the try, so a failure here goes to the caller instead of
        // being recorded; with empty targets or kinds, only this folder is made and an empty
        // Summary is returned.
        Directory.CreateDirectory(outputRoot);
        foreach (var t in targets)
        {
            var folder = Path.Combine(outputRoot, PremiumBatchPlanner.CustomerFolderName(t));
            foreach (var kind in kinds)
            {
                try
                {
                    // The folder is created inside the try, so a folder that cannot be made is
                    // recorded as an error for that kind, and the next kind tries again.
                    Directory.CreateDirectory(folder);
                    // A kind outside these three cases adds neither an item nor an error.
                    switch (kind)
                    {
                        case PremiumBatchKind.Techo:
                        {
                            // The planner data comes from the profile and year alone, so only the
                            // display name and folder differ between clients.
                            var data = tools.BuildTecho(profile, year);
                            var r = techo.Export(new RikujinTechoPdfRequest(
                                t.DisplayName, data, folder, practitioner, false, designThemeId));
                            Record(generated, t, "techo", r.OutputPath, r.PageCount, r.Message);
                            break;
                        }
                        case PremiumBatchKind.Diff:
                        {
                            var data = tools.BuildDiff(profile, t.DisplayName, diffPast, now, RikujinSentekiIds.General, t.BirthDate, t.Gender);
                            var r = diff.Export(new RikujinDiffReportPdfRequest(
                                t.DisplayName, "総合", profile.DisplayName, data, folder, practitioner, false, designThemeId));
                            Record(generated, t, "diff", r.OutputPath, r.PageCount, r.Message);
                            break;
                        }
                        case PremiumBatchKind.Monthly:
                        {
                            var months = monthlyBuilder.Build(profile, year, t.DisplayName, RikujinSentekiIds.General, t.BirthDate, t.Gender);
                            // Only the Chuki boundary picks the first label; every other value
                            // gets the second.
                            var basis = profile.Yuejiang == YuejiangBoundary.Chuki ? "中気基準" : "節基準（月建と六合）";
                            var r = monthly.Export(new MonthlyDeepReportPdfRequest(
                                t.DisplayName, year, profile.DisplayName, basis, "総合", months,
                                folder, practitioner, false, designThemeId));
                            Record(generated, t, "monthly", r.OutputPath, r.PageCount, r.Message);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors carry the enum name (for example Techo), while generated items carry
                    // the lowercase strings passed to Record.
                    errors.Add(new ErrorItem(t.CustomerId, t.DisplayName, kind.ToString(), ex.Message));
                }
            }
        }
        return new Summary(generated, errors);
    }

    /// <summary>
    /// Record runs inside Run's try, so the exception raised on an empty path becomes an ErrorItem
    /// holding the exporter's message.
    /// </summary>
    private static void Record(List<Item> generated, PremiumBatchTarget t, string kind, string path, int pages, string message)
    {
        // 出力先が得られなければ失敗扱いとして摘要へ積む。
        if (string.IsNullOrEmpty(path)) throw new InvalidOperationException(message);
        generated.Add(new Item(t.CustomerId, t.DisplayName, kind, path, pages));
    }

    public sealed record Item(string CustomerId, string DisplayName, string Kind, string OutputPath, int PageCount);

    public sealed record ErrorItem(string CustomerId, string DisplayName, string Kind, string Error);

    public sealed record Summary(IReadOnlyList<Item> Generated, IReadOnlyList<ErrorItem> Errors);
}

/// <summary>プレミアム一覧に並ぶテーマ(Free では Core 既定テーマのみ・入出力枠には出ない)。</summary>
public static class RikujinPremiumDesignThemeCatalog
{
    public const string GenseiId = "gensei-ink";
    public const string GenseiDisplayName = "玄青（墨青×銀・プレミアム限定）";
    public const string ShusaGoldId = "shusa-gold";
    public const string ShusaGoldDisplayName = "朱砂金（朱×金・プレミアム限定）";

    /// <summary>
    /// Lists the two premium themes in a fixed order, as Id and display-name pairs built from the
    /// constants above.
    /// </summary>
    public static readonly IReadOnlyList<(string Id, string DisplayName)> All =
    [
        (GenseiId, GenseiDisplayName),
        (ShusaGoldId, ShusaGoldDisplayName),
    ];
}
