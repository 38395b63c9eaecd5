/*
 * Turns a ReportExportRequest into a QuestPDF Document, then either writes it to a PDF file or
 * rasterises it into PNG page images for preview. Both public entry points validate the request,
 * build one PdfReportContext (font registration, practitioner profile, design theme, trial flag),
 * load saved layout settings where allowed, and dispatch on the request kind to one of five
 * document builders. The standard and complete builders describe their chapters as keyed
 * descriptors, reorder and filter them through ApplyChapterLayout, then add an optional custom
 * message page and a closing page. The other editions use a fixed page order. Pages take table
 * rows from SummaryLines by Group, narrative sections from ReadingText by heading, and diagrams
 * from ChartPanbanSvgs by position: 0 board, 1 walkthrough, 2 score figure, 3 sanden flow.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// Serves both export and preview through the same BuildDocument path, so a preview shows exactly
/// the pages the PDF would contain.
/// </summary>
public sealed class RikujinPdfReportExporter
    : IReadingReportExporter,
      IReadingReportPreviewer
{
    /// <summary>
    /// Family name under which BuildContext registers the bundled font files; every page reaches it
    /// through the context.
    /// </summary>
    private const string FontName = "RikujinMincho";
    /// <summary>
    /// Section headings passed to AddClosingPage to choose which ReadingText section supplies the
    /// closing summary paragraph; compatibility reports use the second one.
    /// </summary>
    private const string PersonalSummaryHeading = "総合所見";
    private const string CompatibilitySummaryHeading = "相性の総合所見";
    /// <summary>
    /// Group constants are compared exactly and ordinally against ReadingLineDto.Group, so a line
    /// whose Group differs by even one character appears in no table.
    /// </summary>
    private const string GroupOverview = "課式概要";
    private const string GroupShika = "四課";
    private const string GroupSanden = "三伝";
    private const string GroupKataiDetail = "課体詳細";
    private const string GroupSenteki = "占的別";
    private const string GroupShinsatsu = "神殺";
    private const string GroupNenmei = "年命行年";
    private const string GroupTenchi = "天地盤";
    private const string GroupRisshikiNav = "立式ナビ";
    private const string GroupCompatFacts = "相性";
    private const string GroupCompatNenmei = "相性年命";
    /// <summary>
    /// Label that marks the single walkthrough row shown as a separate guide box instead of as a
    /// numbered step.
    /// </summary>
    private const string RisshikiGuideLabel = "読み方の指針";

    /// <summary>
    /// Looked up in resources/fonts under the application base directory and registered together
    /// under FontName.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    };

    /// <summary>
    /// Used whenever the request carries no practitioner profile; its Disclaimer is then what the
    /// closing page prints.
    /// </summary>
    private static readonly PractitionerProfile FallbackProfile = new(
        Brand: "六壬神課プロ鑑定ソフト",
        LogoText: "",
        LogoImagePath: "",
        BrandColor: "#8A2433",
        StampText: "壬",
        Disclaimer: "本書は大六壬（六壬神課）に基づく鑑定の参考資料です。結果や吉凶の的中を保証するものではなく、医療・法律・投資等の専門的判断の代わりとして利用しないでください。");

    /// <summary>
    /// Gates three things: the complete edition, loading of saved layout settings, and the sanden
    /// flow page. While it is true, all three are active.
    /// </summary>
    private static readonly bool IsPremiumBuild = true;

    /// <summary>
    /// Optional. When it is null, LoadLayoutSettings yields null, and every edition keeps its
    /// built-in chapter order with no custom chapter.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    public RikujinPdfReportExporter(IReportLayoutStore? layoutStore = null)
    {
        _layoutStore = layoutStore;
    }

    /// <summary>
    /// The complete edition has no kind of its own. It is a Risshiki request whose SummaryLines
    /// hold at least one row grouped as 完全鑑定書, so a Risshiki request with null or empty lines is
    /// always the plain walkthrough.
    /// </summary>
    private static bool IsCompleteRequest(ReportExportRequest request) =>
        request.Kind == ReportExportKind.RisshikiGuide &&
        request.SummaryLines is { Count: > 0 } lines &&
        lines.Any(l => l.Group == RikujinPro.Application.Readings.RikujinCompleteReportBuilder.KindMarkerGroup);

    /// <summary>
    /// Does all work synchronously and returns an already completed task; the token is checked
    /// once, before the directory or file is touched.
    /// </summary>
    public Task<ReportExportResultDto> ExportAsync(
        ReportExportRequest request,
        CancellationToken cancellationToken = default)
    {
        // Throws ArgumentException for a blank customer name or output directory before anything
        // is created on disk.
        Validate(request);
        cancellationToken.ThrowIfCancellationRequested();

        // 完全鑑定書（立式解説サブ種別）はプロのみ。非プロビルドは生成を拒否。
        if (IsCompleteRequest(request) && !IsPremiumBuild)
        {
            // An empty path with zero length tells the caller no file was written; the message
            // carries the reason.
            return Task.FromResult(new ReportExportResultDto(
                "", 0, DateTimeOffset.Now,
                "完全鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。"));
        }

        // Creates the directory with any missing parents, and does nothing when it already exists.
        Directory.CreateDirectory(request.OutputDirectory);

        // A complete request overrides the kind-based pair: a Risshiki request with a 完全鑑定書 row is
        // tagged 完全版 rather than 立式解説.
        var (label, tag) = IsCompleteRequest(request) ? ("完全鑑定書", "完全版") : LabelOf(request.Kind);
        // First SafeFileNamePart drops spaces and 様 from the name, then MakeSafeFileName processes
        // the whole name. Example: "A 様" with the standard kind gives A_六壬神課鑑定_標準_<local
        // yyyyMMdd_HHmmss>.pdf. Two exports of the same name and kind within one second get the
        // same file name.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{SafeFileNamePart(request.CustomerName)}_六壬神課鑑定_{tag}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);

        // Must run before BuildDocument, because it registers the font family that every page's
        // text refers to.
        var ctx = BuildContext(request);
        var layoutSettings = LoadLayoutSettings();
        var document = BuildDocument(request, ctx, layoutSettings);
        // Layout and rendering both happen inside this call, which writes the finished PDF to
        // path.
        document.GeneratePdf(path);

        // The size is read back from the file just written, so it is the actual byte length on
        // disk.
        var info = new FileInfo(path);
        return Task.FromResult(new ReportExportResultDto(
            path, info.Length, DateTimeOffset.Now, $"{label}（PDF）を作成しました。"));
    }

    /// <summary>プレミアム版のみ保存済みの枠組みを読み、それ以外は未保存扱いにする。</summary>
    private ReportLayoutSettings? LoadLayoutSettings() =>
        IsPremiumBuild ? _layoutStore?.Load() : null;

    /// <summary>
    /// 保存済み並び順設定（使用する章だけ・指定順）に章定義を並べ替える。
    /// 設定なし／章未登録の定義はそのまま末尾へ（後方互換）。
    /// </summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(
        List<ChapterDescriptor> all,
        IReadOnlyList<ReportChapterSetting>? settings)
    {
        // With null or empty settings, the built list is returned unchanged, in its original order
        // and with every chapter enabled.
        if (settings is null || settings.Count == 0)
        {
            return all;
        }

        // ToDictionary throws on a duplicate key, so every descriptor list built in this file must
        // keep each Key unique.
        var byKey = all.ToDictionary(d => d.Key);
        // Holds keys already decided, whether placed or switched off. Recording disabled keys here
        // stops the second loop from adding them back.
        var used = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();
        foreach (var setting in settings)
        {
            // used.Add runs first, so when a key appears twice in the settings only its first
            // entry counts. Enabled keys this edition does not know are skipped. Example: settings
            // [board on, overview off, board off] over descriptors overview, board, glossary give
            // board first and then glossary, and overview is left out.
            if (used.Add(setting.Key) && setting.Enabled && byKey.TryGetValue(setting.Key, out var descriptor))
            {
                ordered.Add(descriptor);
            }
        }

        // Chapters the settings never mention are kept and placed after the listed ones, in their
        // built order.
        foreach (var descriptor in all)
        {
            if (used.Add(descriptor.Key))
            {
                ordered.Add(descriptor);
            }
        }

        return ordered;
    }

    /// <summary>
    /// 保存済みの独自章（タイトル+本文）があれば、最後にページを1つ追加する。
    /// 非プロビルドは設定が読まれないため常に何もしない。
    /// </summary>
    private static void AppendCustomChapterIfPresent(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        ReportLayoutSettings? layoutSettings)
    {
        // Null when settings are not loaded (non-premium build or no store) or the store has
        // nothing saved.
        if (layoutSettings is null)
        {
            return;
        }

        // Both title and body must be non-blank after trimming; if either is empty, no page is
        // added.
        var title = (layoutSettings.CustomChapterTitle ?? "").Trim();
        var bodyText = (layoutSettings.CustomChapterBody ?? "").Trim();
        if (title.Length == 0 || bodyText.Length == 0)
        {
            return;
        }

        AddCustomChapterPage(container, ctx, customerName, title, bodyText);
    }

    private static void AddCustomChapterPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        string title,
        string body)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, "鑑定士からのメッセージ");
                // Normalises CRLF to LF, then splits and drops blank or whitespace-only lines.
                // Each remaining line becomes its own paragraph with 14pt spacing, so blank lines
                // in the saved body add no extra gap.
                var lines = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (lines.Length == 0)
                {
                    column.Item().PaddingTop(14).Text(body)
                        .FontSize(10.5f).LineHeight(1.65f).FontColor(p.Ink);
                    return;
                }

                foreach (var line in lines)
                {
                    column.Item().PaddingTop(14).Text(line)
                        .FontSize(10.5f).LineHeight(1.65f).FontColor(p.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds the same document as ExportAsync without writing a file and returns one PNG per page
    /// at 150 DPI; no output directory is needed.
    /// </summary>
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(
        ReportExportRequest request,
        CancellationToken cancellationToken = default)
    {
        Validate(request, requireOutputDirectory: false);
        cancellationToken.ThrowIfCancellationRequested();
        if (IsCompleteRequest(request) && !IsPremiumBuild)
        {
            // An empty page list stands for a blocked complete edition; unlike ExportAsync, no
            // message is returned.
            return Task.FromResult<IReadOnlyList<byte[]>>(Array.Empty<byte[]>());
        }
        var ctx = BuildContext(request);
        var document = BuildDocument(request, ctx, LoadLayoutSettings());
        var settings = new ImageGenerationSettings
        {
            RasterDpi = 150,
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High
        };
        // ToList makes every page render before the task is handed back.
        IReadOnlyList<byte[]> pages = document.GenerateImages(settings).ToList();
        return Task.FromResult(pages);
    }

    /// <summary>
    /// Checks presence only: null, empty and whitespace-only strings all count as missing. Previews
    /// skip the directory check.
    /// </summary>
    private static void Validate(ReportExportRequest request, bool requireOutputDirectory = true)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (requireOutputDirectory && string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }
    }

    private static PdfReportContext BuildContext(ReportExportRequest request)
    {
        // Registers the bundled fonts before any layout uses FontName, reading them from
        // resources/fonts under the application base directory.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        var profile = request.Profile ?? FallbackProfile;
        // The theme is resolved from the request's DesignThemeId, and the palette that pages read
        // through ctx.Palette comes from the context built here.
        var theme = RikujinPremiumDesignThemes.Resolve(request.DesignThemeId);
        // The last two strings are the trial marking texts handed to the context together with
        // request.IsTrial.
        return new PdfReportContext(profile, request.IsTrial, FontName, theme, "体験版　SAMPLE", "【体験版・SAMPLE】 ");
    }

    /// <summary>
    /// Maps each kind to a display label for the result message and a short tag for the file name.
    /// Any kind not listed here falls back to the standard pair.
    /// </summary>
    private static (string Label, string Tag) LabelOf(ReportExportKind kind) => kind switch
    {
        ReportExportKind.FortuneOnly => ("要約鑑定書", "要約"),
        ReportExportKind.RisshikiGuide => ("立式解説鑑定書", "立式解説"),
        ReportExportKind.Compatibility => ("相性鑑定書", GroupCompatFacts),
        _ => ("標準鑑定書", "標準")
    };

    /// <summary>
    /// ファイル名用に空白と敬称を除き、相性用の「＆」を「_」に置き換える。
    /// </summary>
    private static string SafeFileNamePart(string displayName) => displayName
        .Replace("　", "").Replace(" ", "").Replace("様", "")
        .Replace("＆", "_").Replace("&", "_");

    /// <summary>
    /// Instance method only because the builders reached through it are chosen per request; the
    /// layout settings arrive already loaded.
    /// </summary>
    private Document BuildDocument(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Only the standard and complete editions receive layoutSettings. The summary, walkthrough
        // and compatibility editions ignore saved chapter order and the custom chapter.
        return request.Kind switch
        {
            ReportExportKind.FortuneOnly => BuildSummary(request, ctx),
            // 立式解説鑑定書: 「完全鑑定書」の行があれば完全鑑定書、それ以外は立式解説
            ReportExportKind.RisshikiGuide =>
                IsCompleteRequest(request)
                    ? BuildComplete(request, ctx, layoutSettings)
                    : BuildRisshiki(request, ctx),
            ReportExportKind.Compatibility => BuildCompatibility(request, ctx),
            _ => BuildStandard(request, ctx, layoutSettings)
        };
    }

    /// <summary>
    /// Each descriptor pairs the key that saved layout settings refer to with a deferred render
    /// action, and nothing is drawn until Render runs inside Document.Create. Keys must stay unique
    /// and unchanged. A chapter may produce no page at all: the board needs chart 0, the flow page
    /// needs chart 3, and narrative pages need a matching section.
    /// </summary>
    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(
        ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        var name = request.CustomerName;
        return new List<ChapterDescriptor>
        {
            new("basic-info", c => AddBasicInfoPage(c, request, ctx)),
            new("overview", c => AddTablePage(c, ctx, name,
                "課式の概要", "四柱・月将・占時・寄宮・貴人・宗門・課体・旬空・採用流派", lines,
                GroupOverview)),
            new("board", c => AddBoardPage(c, request, ctx, name,
                "課式盤", "天地盤・四課・三伝を1枚にまとめた盤面",
                "※ 図は鑑定結果から自動生成した実際の盤面です。天地盤の対応、四課、三伝の位置をご確認いただけます。")),
            new("sanden-flow", c => AddSandenFlowPage(c, request, ctx, name)),
            new("shika-sanden", c => AddTablePage(c, ctx, name,
                "四課・三伝", "四課（第一課〜第四課）と三伝（初伝・中伝・末伝）の一覧", lines, GroupShika, GroupSanden)),
            new("shika-sanden-reading", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "四課三伝の読み", "四課三伝が示す発端・経過・結末の読み解き", new[] { GroupShika, GroupSanden })),
            new("katai", c => AddTablePage(c, ctx, name,
                "課体・特殊格", "成立した課式の型（課体）と特殊格の一覧", lines, GroupKataiDetail)),
            new("katai-reading", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "課体・特殊格の読み", "課式の成り立ちが示す全体傾向", new[] { "課体・特殊格" })),
            new("senteki", c => AddSentekiTablePage(c, request, ctx, name,
                "占的別鑑定", "総合・求財・疾病・失物・待人・婚姻・出行の7占的の吉凶")),
            new("senteki-reading", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "占的別の詳しい鑑定", "占的ごとに見た用神と、吉凶にいたる読みの詳細", new[] { "占的別鑑定" })),
            new("shinsatsu-nenmei", c => AddTablePage(c, ctx, name,
                "神殺・年命行年", "成立した神殺と、年命・行年の算出結果", lines, GroupShinsatsu, GroupNenmei)),
            new("shinsatsu-nenmei-reading", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "神殺・年命の読み", "神殺が示す注意点と、年命・行年から見る巡り合わせ", new[] { "神殺", "年命" })),
            new("complete-guide", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "完全ガイド（十二天将・課体・星）",
                "十二天将12将・課体12種の完全ガイドと、今回成立した星の深掘り", V2CompleteGuideHeadings)),
            new("domain-reading", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "領域リーディング",
                "課に現れた十二天将を、総合・恋愛・仕事・金運・健康の5領域ごとに読む", V2DomainHeadings)),
            new("deep-reading", c => AddNarrativePage(c, ctx, name, request.ReadingText,
                "深読み解説（解説文庫）",
                "課式に現れた天将・六親・課体・三伝の支を、さらに深く読み解く", DeepReadingHeadings)),
            new("glossary", c => AddGlossaryPages(c, ctx, name))
        };
    }

    /// <summary>
    /// Fixed frame around the reorderable chapters: cover first, then the chapters, the optional
    /// custom message, and the closing page. The layout settings cannot move or disable the cover
    /// or the closing page.
    /// </summary>
    private static Document BuildStandard(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var name = request.CustomerName;
        // Uses the standard list from the settings; the complete edition has its own separate
        // list, so the two orders are saved independently.
        var ordered = ApplyChapterLayout(BuildStandardChapterDescriptors(request, ctx), layoutSettings?.StandardChapters);

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "標準版　総合鑑定");
            foreach (var descriptor in ordered)
            {
                descriptor.Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, name, layoutSettings);
            AddClosingPage(container, ctx, name, request.ReadingText, PersonalSummaryHeading);
        });
    }

    /// <summary>
    /// Several keys here render a table page followed by a narrative page, so disabling or moving
    /// one key in the layout affects both pages together.
    /// </summary>
    private static List<ChapterDescriptor> BuildCompleteChapterDescriptors(
        ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        var name = request.CustomerName;
        var text = request.ReadingText;
        return new List<ChapterDescriptor>
        {
            new("overview", c => AddTablePage(c, ctx, name,
                "課式の概要", "四柱・月将・占時・寄宮・貴人・宗門・課体・旬空・採用流派", lines, GroupOverview)),
            new("board", c => AddBoardPage(c, request, ctx, name,
                "課式盤", "天地盤・四課・三伝を1枚にまとめた盤面",
                "※ 図は鑑定結果から自動生成した実際の盤面です。以降の章で、この盤を1枚ずつ分解して読み解きます。")),
            new("sanden-flow", c => AddSandenFlowPage(c, request, ctx, name)),
            new("tenchi-pan", c => AddTablePage(c, ctx, name,
                "天地盤の全展開", "十二の地盤それぞれの上に載る天盤の支と十二天将", lines, GroupTenchi)),
            new("shika-full", c =>
            {
                // The table page always renders, showing a placeholder row when the group is
                // empty, while the narrative after it disappears when no section heading matches.
                AddTablePage(c, ctx, name, "四課の全展開",
                    "第一課〜第四課の上神・下神・天将・旬遁干・剋の関係", lines, GroupShika);
                AddNarrativePage(c, ctx, name, text, "四課の読み", "四課を1課ずつたどる", new[] { "四課の全展開" });
            }),
            new("tenshou-guide", c => AddNarrativePage(c, ctx, name, text,
                "課に現れた十二天将",
                "四課三伝に現れた天将それぞれの象意と場面別のひと言", new[] { "課に現れた十二天将" })),
            new("somon-basis", c => AddRisshikiNavPages(c, request, ctx, name,
                "九宗門の判定根拠",
                "月将→天地盤→寄宮→四課→宗門判定→三伝の全手順を、根拠つきでたどります")),
            new("katai-full", c =>
            {
                AddTablePage(c, ctx, name, "課体・特殊格",
                    "成立した課式の型（課体）と特殊格の一覧", lines, GroupKataiDetail);
                AddNarrativePage(c, ctx, name, text,
                    "課体・特殊格の全解説", "採用した宗門と課式の成り立ちが示す全体傾向", new[] { "課体・特殊格の全解説" });
            }),
            new("senteki-guide", c =>
            {
                AddSentekiTablePage(c, request, ctx, name,
                    "占的別の用神ガイド", "総合・求財・疾病・失物・待人・婚姻・出行の7占的の吉凶");
                AddNarrativePage(c, ctx, name, text,
                    "占的別の用神の見方", "占的ごとに着目する用神と、今回の吉凶にいたる読み", new[] { "占的別の用神ガイド" });
            }),
            new("sanden-timeline", c =>
            {
                AddTablePage(c, ctx, name, "三伝の時系列", "初伝（発端）・中伝（経過）・末伝（結末）の一覧", lines, GroupSanden);
                // Takes sections whose headings match either key, in the order they appear in
                // ReadingText, not in the order the keys are listed.
                AddNarrativePage(c, ctx, name, text, "三伝の時系列読み",
                    "初伝＝発端、中伝＝経過、末伝＝結末を、天将・六親・旬空とともに順に読む", new[] { "三伝の時系列読み", "三伝の読み方の指針" });
            }),
            new("shinsatsu-nenmei-full", c =>
            {
                AddTablePage(c, ctx, name, "神殺・年命行年",
                    "成立した神殺と、年命・行年の算出結果", lines, GroupShinsatsu, GroupNenmei);
                AddNarrativePage(c, ctx, name, text, "神殺・年命の全解説",
                    "神殺が示す注意点と、年命・行年から見る巡り合わせ", new[] { "神殺の全解説", "年命・行年の読み" });
            }),
            new("complete-guide", c => AddNarrativePage(c, ctx, name, text,
                "完全ガイド（十二天将・課体・星）",
                "十二天将12将・課体12種の完全ガイドと、今回成立した星の深掘り", V2CompleteGuideHeadings)),
            new("domain-reading", c => AddNarrativePage(c, ctx, name, text,
                "領域リーディング",
                "課に現れた十二天将を、総合・恋愛・仕事・金運・健康の5領域ごとに読む", V2DomainHeadings)),
            new("deep-reading", c => AddNarrativePage(c, ctx, name, text,
                "深読み解説（解説文庫）",
                "天将×六親・課体×占的・三伝の支×位置・六親×占的を、さらに深く読み解く", DeepReadingHeadings)),
            new("glossary", c => AddGlossaryPages(c, ctx, name))
        };
    }

    /// <summary>
    /// Same frame as BuildStandard, but the chapter order comes from CompleteChapters.
    /// </summary>
    private static Document BuildComplete(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var name = request.CustomerName;
        var ordered = ApplyChapterLayout(BuildCompleteChapterDescriptors(request, ctx), layoutSettings?.CompleteChapters);

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "完全版　完全鑑定書");
            foreach (var descriptor in ordered)
            {
                descriptor.Render(container);
            }
            AppendCustomChapterIfPresent(container, ctx, name, layoutSettings);
            AddClosingPage(container, ctx, name, request.ReadingText, PersonalSummaryHeading);
        });
    }

    /// <summary>
    /// Fixed five-page order; the overview page combines the table and the board so this short
    /// edition needs no separate board page.
    /// </summary>
    private static Document BuildSummary(ReportExportRequest request, PdfReportContext ctx)
    {
        var name = request.CustomerName;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "要約版　鑑定書");
            AddOverviewAndBoardPage(container, request, ctx, name);
            AddSentekiTablePage(container, request, ctx, name,
                "占的別の要点", "総合・求財・疾病・失物・待人・婚姻・出行の吉凶一覧");
            AddNarrativePage(container, ctx, name, request.ReadingText,
                "占いの要点", "総合的に見て、いま大切にしたい視点", new[] { "占的別鑑定（総合）" });
            AddClosingPage(container, ctx, name, request.ReadingText, PersonalSummaryHeading);
        });
    }

    /// <summary>
    /// The board page is skipped when chart 0 is missing, leaving the walkthrough directly after
    /// the cover.
    /// </summary>
    private static Document BuildRisshiki(ReportExportRequest request, PdfReportContext ctx)
    {
        var name = request.CustomerName;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "立式解説版　読み解きナビ");
            AddBoardPage(container, request, ctx, name,
                "課式盤", "立式ナビで手順をたどる基準となる盤面",
                "※ この盤面をもとに、次のページで四課三伝が導かれる手順を1つずつたどります。");
            AddRisshikiNavPages(container, request, ctx, name);
            AddGlossaryPages(container, ctx, name);
            AddClosingPage(container, ctx, name, request.ReadingText, PersonalSummaryHeading);
        });
    }

    /// <summary>
    /// Reads the same SummaryLines and ReadingText as the personal editions but through the
    /// compatibility groups and headings, and closes with CompatibilitySummaryHeading instead of
    /// the personal one.
    /// </summary>
    private static Document BuildCompatibility(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;
        var name = request.CustomerName;
        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "相性鑑定書");
            AddTablePage(container, ctx, name, "相性鑑定の概要", "お二人のお名前・共通の基準日時・採用流派", lines, GroupCompatFacts);
            AddBoardPage(container, request, ctx, name, "共通課式盤",
                "お二人に共通する基準日時から立てた盤面", "※ お二人の年命・行年は、この1枚の盤に重ねて読み解きます。");
            AddTablePage(container, ctx, name, "お二人の年命・行年",
                "年命・行年の算出結果と、年命同士の関係（六合・対冲）", lines, GroupCompatNenmei);
            AddNarrativePage(container, ctx, name, request.ReadingText,
                "相性の読み", "断定を避けた、関係性の傾向としての読み解き", new[] { "相性の傾向" });
            AddNarrativePage(container, ctx, name, request.ReadingText,
                "共通課式の深読み（解説文庫）",
                "お二人に共通する課式に現れた天将・六親・三伝の支と、年命支に乗る天将の関係を、さらに深く読み解く",
                RikujinPro.Application.Readings.RikujinDeepReadingHeadings.Compatibility.ToArray());
            AddClosingPage(container, ctx, name, request.ReadingText, CompatibilitySummaryHeading);
        });
    }

    /// <summary>
    /// The cover texts are fixed for every edition; only the subtitle varies. Customer name, theme
    /// and rule set come from the request.
    /// </summary>
    private static void AddCoverPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string subtitle)
    {
        PdfReportComponents.AddClassicCoverPage(
            container,
            ctx,
            request.CustomerName,
            request.Theme,
            request.RuleSetName,
            new PdfReportComponents.ClassicCoverContent(
                "六　壬　神　課　鑑　定　書",
                "―　四課三伝に立ち現れる、事の発端と結末　―",
                "壬",
                subtitle,
                "本書は大六壬（六壬神課）に基づく鑑定の参考資料です。"),
            null);
    }

    /// <summary>
    /// Every inner page gets this header: the honorific name on the left and the profile's brand on
    /// the right, both in small sub-ink type.
    /// </summary>
    private static void AddCustomerNameHeader(
        PageDescriptor page,
        PdfReportContext ctx,
        string customerName)
    {
        page.Header().PaddingBottom(8).Row(row =>
        {
            row.RelativeItem().Text(FormatHonorificName(customerName))
                .FontSize(8.5f).FontColor(ctx.Palette.SubInk);
            row.RelativeItem().AlignRight().Text(ctx.Profile.Brand)
                .FontSize(8.5f).FontColor(ctx.Palette.SubInk);
        });
    }

    /// <summary>
    /// Adds " 様" unless the name, ignoring trailing whitespace, already ends with 様. Example: "A"
    /// becomes "A 様", and "A様 " is returned as given, trailing space included.
    /// </summary>
    private static string FormatHonorificName(string customerName)
    {
        return customerName.TrimEnd().EndsWith('様') ? customerName : customerName + " 様";
    }

    private static void AddBasicInfoPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, request.CustomerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "基本情報と計算条件");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", FormatHonorificName(request.CustomerName));
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ",
                        string.IsNullOrWhiteSpace(request.Theme) ? "（未設定）" : request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    // The creation date is the local date at the moment of rendering, so a preview
                    // and a later export can show different dates.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日",
                        DateTime.Now.ToString("yyyy年M月d日"));
                });
                // ShowEntire keeps the explanatory box whole on one page, moving it to the next
                // page if it does not fit.
                column.Item().PaddingTop(20).ShowEntire().Background(p.Washi).Border(1).BorderColor(p.Line)
                    .Padding(12)
                    .Text("大六壬（六壬神課）は、占う瞬間の月将・占時から天地盤を組み、日干の寄宮を起点に四課を立て、九宗門と呼ばれる作法によって三伝（初伝・中伝・末伝）を導く伝統技法です。三伝に配された十二天将・六親・神殺の組み合わせから、占う事柄の発端・経過・結末を読み解きます。六壬には流派差があり、本書は表紙および奥付に記載した流派の計算条件に基づいています。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 指定グループのデータ一覧ページを追加する（データ未生成時は空表+警告文の状態）。
    /// </summary>
    private static void AddTablePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        string title,
        string subtitle,
        IReadOnlyList<ReadingLineDto>? lines,
        params string[] groups)
    {
        // Keeps rows whose Group is one of the given groups, in SummaryLines order, not in the
        // order of groups. With groups 四課 and 三伝 and interleaved source lines, the rows stay
        // interleaved.
        var rows = lines is { Count: > 0 }
            ? lines.Where(l => groups.Contains(l.Group)).ToList()
            : new List<ReadingLineDto>();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, subtitle);
                column.Item().PaddingTop(12).Element(e => AddFactTable(e, ctx, rows));
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Four columns: fixed 70pt for group and 120pt for label, with the remaining width split
    /// equally between value and note.
    /// </summary>
    private static void AddFactTable(IContainer container, PdfReportContext ctx, IReadOnlyList<ReadingLineDto> rows)
    {
        var p = ctx.Palette;
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(70);
                columns.ConstantColumn(120);
                columns.RelativeColumn();
                columns.RelativeColumn();
            });
            // Header cells belong to the table header, so QuestPDF repeats them on each page the
            // table spans.
            table.Header(header =>
            {
                foreach (var title in new[] { "区分", "項目", "結果", "補足" })
                {
                    header.Cell().Background(p.Navy).Padding(5).Text(title)
                        .FontSize(9.5f).FontColor("#FFFFFF").SemiBold();
                }
            });

            // An empty row set renders a single placeholder cell spanning all four columns,
            // instead of an empty table body.
            if (rows.Count == 0)
            {
                table.Cell().ColumnSpan(4).BorderBottom(1).BorderColor(p.Line).Padding(6)
                    .Text("該当データなし（鑑定実行後に出力されます）")
                    .FontSize(9.5f);
                return;
            }

            var index = 0;
            foreach (var line in rows)
            {
                // Striping appears only when the context has PremiumInnerPages. Rows with index 1,
                // 3, 5 get the washi tone and the others stay white, so five rows alternate white,
                // washi, white, washi, white.
                var background = ctx.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5)
                    .Text(line.Group).FontSize(9.5f);
                table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5)
                    .Text(line.Label).FontSize(9.5f).SemiBold();
                table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5)
                    .Text(line.Value).FontSize(9.5f);
                table.Cell().Background(background).BorderBottom(1).BorderColor(p.Line).Padding(5)
                    .Text(line.Note).FontSize(9f).FontColor(p.Navy);
                index++;
            }
        });
    }

    /// <summary>
    /// 占的別鑑定の一覧ページ。スコア図のSVGがあれば表の下に添え、なければ表のみ。
    /// </summary>
    private static void AddSentekiTablePage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string customerName,
        string title,
        string subtitle)
    {
        var lines = request.SummaryLines;
        var rows = lines is { Count: > 0 }
            ? lines.Where(l => l.Group == GroupSenteki).ToList()
            : new List<ReadingLineDto>();

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, subtitle);
                column.Item().PaddingTop(12).Element(e => AddFactTable(e, ctx, rows));

                // Chart 2 is the score figure; without it, the page shows the table alone.
                if (TryGetSvg(request, 2, out var scoreSvg))
                {
                    // ShowEntire keeps the figure caption and the SVG together on one page.
                    column.Item().PaddingTop(16).ShowEntire().Column(inner =>
                    {
                        inner.Item().Text("占的別スコア図").FontSize(11).SemiBold().FontColor(p.Navy);
                        inner.Item().PaddingTop(6)
                            .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8)
                            .AlignCenter()
                            .Width(360)
                            .Svg(scoreSvg);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// SplitReadingTextOrdered yields heading and body pairs in text order. Sections with blank
    /// bodies are dropped before any heading filter.
    /// </summary>
    private static void AddNarrativePage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        string readingText,
        string pageTitle,
        string subtitle,
        string[]? onlyHeadings = null)
    {
        var sections = PdfReportComponents.SplitReadingTextOrdered(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // A null or empty filter keeps every section. Otherwise the match is an ordinal substring
        // test, since Contains already covers StartsWith. Example: the key 神殺 matches both 神殺 and
        // 神殺の全解説, and 年命 matches 年命・行年の読み.
        if (onlyHeadings is { Length: > 0 })
        {
            sections = sections
                .Where(s => onlyHeadings.Any(k => s.Heading.StartsWith(k, StringComparison.Ordinal) || s.Heading.Contains(k, StringComparison.Ordinal)))
                .ToList();
        }

        // No matching section means no page is added, so the page count of an edition varies with
        // the reading text.
        if (sections.Count == 0)
        {
            return;
        }

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, pageTitle, subtitle);
                foreach (var (heading, body) in sections)
                {
                    // Each section gets its own subheading followed by the body in 11pt type with
                    // 1.78 line height.
                    column.Item().PaddingTop(15).Element(e => PdfReportComponents.SectionHeading(e, ctx, heading));
                    column.Item().PaddingTop(6).Text(body)
                        .FontSize(11).LineHeight(1.78f).FontColor(ctx.Palette.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Always uses chart 0. Without it, the whole page, heading and caption included, is left out.
    /// </summary>
    private static void AddBoardPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string customerName,
        string heading,
        string subtitle,
        string caption)
    {
        if (!TryGetSvg(request, 0, out var svg))
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, heading, subtitle);
                column.Item().PaddingTop(10).ShowEntire()
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .AlignCenter()
                    .Width(420)
                    .Svg(svg);
                column.Item().PaddingTop(10)
                    .Text(caption)
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddSandenFlowPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string customerName)
    {
        // Needs a premium build and chart 3; otherwise the chapter adds no page.
        if (!IsPremiumBuild || !TryGetSvg(request, 3, out var svg))
        {
            return;
        }
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "三伝フロー図", "発用（初伝）→中伝→末伝の流れを、天将・六親つきで横に流し、天地盤の円環に重ねた図");
                column.Item().PaddingTop(10).ShowEntire()
                    .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .AlignCenter()
                    .Width(480)
                    .Svg(svg);
                column.Item().PaddingTop(10)
                    .Text("※ 上段は三伝を初伝（発端）・中伝（経過）・末伝（結末）の順に並べた流れ、下段は同じ三伝を天地盤の円環に重ねた図です。太枠が三伝の位置、網掛けが旬空にあたります。")
                    .FontSize(9).FontColor(p.Navy);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Unlike AddBoardPage, the table renders even without chart 0. The board is drawn at 340pt
    /// wide so it fits under the table.
    /// </summary>
    private static void AddOverviewAndBoardPage(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string customerName)
    {
        var p = ctx.Palette;
        var lines = request.SummaryLines;
        var rows = lines is { Count: > 0 }
            ? lines.Where(l => l.Group == GroupOverview).ToList()
            : new List<ReadingLineDto>();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "課式の概要と課式盤", "四柱・月将・占時・宗門・課体・旬空・採用流派");
                column.Item().PaddingTop(10).Element(e => AddFactTable(e, ctx, rows));
                if (TryGetSvg(request, 0, out var svg))
                {
                    column.Item().PaddingTop(14)
                        .ShowEntire()
                        .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                        .AlignCenter()
                        .Width(340)
                        .Svg(svg);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 立式解説鑑定書の中核章「立式ナビ」。
    /// 立式の6手順（月将→天地盤→寄宮→四課→宗門判定→三伝）と読み方の指針を、判定根拠つきで1ページにまとめる。
    /// </summary>
    private static void AddRisshikiNavPages(
        IDocumentContainer container,
        ReportExportRequest request,
        PdfReportContext ctx,
        string customerName,
        string title = "立式ナビ",
        string subtitle = "四課三伝 自動立式の全手順を、根拠つきでたどります")
    {
        // The default title and subtitle serve the walkthrough edition; the complete edition's
        // somon-basis chapter passes its own.
        var p = ctx.Palette;
        var lines = request.SummaryLines;
        var rows = lines is { Count: > 0 }
            ? lines.Where(l => l.Group == GroupRisshikiNav).ToList()
            : new List<ReadingLineDto>();
        // Only the first row carrying the guide label is shown in the guide box. All rows with
        // that label are excluded from the steps, so any later duplicates appear nowhere.
        var guideRow = rows.FirstOrDefault(r => r.Label == RisshikiGuideLabel);
        var stepRows = rows.Where(r => r.Label != RisshikiGuideLabel).ToList();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title, subtitle);
                if (TryGetSvg(request, 1, out var svg))
                {
                    column.Item().PaddingTop(10).ShowEntire()
                        .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                        .AlignCenter()
                        .Width(420)
                        .Svg(svg);
                }

                // The placeholder replaces the steps only; the chart and the guide box can still
                // appear around it.
                if (stepRows.Count == 0)
                {
                    column.Item().PaddingTop(14).Text("該当データなし（鑑定実行後に出力されます）")
                        .FontSize(10).FontColor(p.SubInk);
                }

                // Step numbers come from row position, not from the data: five step rows are
                // labelled 手順1 to 手順5 in SummaryLines order.
                var stepNumber = 1;
                foreach (var row in stepRows)
                {
                    column.Item().PaddingTop(16).ShowEntire().Column(inner =>
                    {
                        inner.Item().Row(r =>
                        {
                            // The 58pt badge plus the 10pt spacer is 68pt, which matches the value
                            // text's PaddingLeft(68), so the body lines up under the label.
                            r.ConstantItem(58).Height(22).Background(p.Navy).AlignMiddle().AlignCenter()
                                .Text($"手順{stepNumber}").FontSize(9.5f).FontColor("#FFFFFF").SemiBold();
                            r.ConstantItem(10);
                            r.RelativeItem().AlignMiddle().Text(row.Label)
                                .FontSize(12.5f).Bold().FontColor(p.Enji);
                        });
                        inner.Item().PaddingTop(5).PaddingLeft(68).Text(row.Value)
                            .FontSize(10.5f).LineHeight(1.65f).FontColor(p.Ink);
                    });
                    stepNumber += 1;
                }

                if (guideRow is not null)
                {
                    // The guide box follows all steps and, like them, is kept whole on one page.
                    column.Item().PaddingTop(20).ShowEntire().Background(p.Washi).Border(1).BorderColor(p.Line)
                        .Padding(12).Column(inner =>
                        {
                            inner.Item().Text(RisshikiGuideLabel).FontSize(11).SemiBold().FontColor(p.Navy);
                            inner.Item().PaddingTop(6).Text(guideRow.Value)
                                .FontSize(10.5f).LineHeight(1.6f).FontColor(p.Ink);
                        });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 用語解説の章。本書で使う六壬用語の短い意味一覧を1ページにまとめて添える。
    /// </summary>
    private static void AddGlossaryPages(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName)
    {
        // Entries render in RikujinPdfGlossary.Entries order. A long list flows onto further pages
        // that repeat the header and footer.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "用語解説", "本書で使う六壬用語の意味");
                foreach (var entry in RikujinPdfGlossary.Entries)
                {
                    column.Item().PaddingTop(12).Text(entry.Term)
                        .FontSize(11.5f).SemiBold().FontColor(p.Enji);
                    column.Item().PaddingTop(3).Text(entry.Meaning)
                        .FontSize(9.8f).LineHeight(1.55f).FontColor(p.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddClosingPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        string readingText,
        string summaryHeading)
    {
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddCustomerNameHeader(page, ctx, customerName);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "総合所見・ご利用にあたって");
                // Shows the first paragraph of the ReadingText section named by summaryHeading,
                // chosen per edition.
                column.Item().PaddingTop(12).ShowEntire()
                    .Background(ctx.Palette.Washi).Border(1).BorderColor(ctx.Palette.Line).Padding(14)
                    .Text(PdfReportComponents.FirstParagraph(readingText, summaryHeading))
                    .FontSize(10.5f).LineHeight(1.6f);
                column.Item().PaddingTop(16).Text("鑑定士メモ")
                    .FontSize(11).SemiBold().FontColor(ctx.Palette.Navy);
                // A fixed 120pt bordered box left empty for the practitioner's notes.
                column.Item().PaddingTop(4).Border(1).BorderColor(ctx.Palette.Line).Height(120).Padding(8).Text("")
                    .FontSize(10);
                column.Item().PaddingTop(18).Text("免責事項")
                    .FontSize(11).SemiBold().FontColor(ctx.Palette.Enji);
                // The profile's disclaimer, or the fallback one when the request has no profile,
                // followed by a fixed reproduction notice on a new line.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Returns false with an empty string when ChartPanbanSvgs is null or empty, the index is past its
    /// end, or the entry is blank. Positions are fixed by convention: 0 board, 1 walkthrough, 2
    /// score figure, 3 sanden flow.
    /// </summary>
    private static bool TryGetSvg(ReportExportRequest request, int index, out string svg)
    {
        if (request.ChartPanbanSvgs is { Count: > 0 } svgs && index < svgs.Count && !string.IsNullOrWhiteSpace(svgs[index]))
        {
            svg = svgs[index];
            return true;
        }

        svg = string.Empty;
        return false;
    }

    /// <summary>
    /// These heading lists are copied into arrays once, when the type is initialised, and then
    /// shared by every report.
    /// </summary>
    private static readonly string[] V2CompleteGuideHeadings = RikujinPro.Application.Readings.RikujinV2Headings.CompleteGuide.ToArray();
    private static readonly string[] V2DomainHeadings = RikujinPro.Application.Readings.RikujinV2Headings.Domain.ToArray();
    private static readonly string[] DeepReadingHeadings = RikujinPro.Application.Readings.RikujinDeepReadingHeadings.Personal.ToArray();

    /// <summary>
    /// A key from saved layout settings, paired with the action that appends the chapter's pages to
    /// the document container.
    /// </summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer> Render);
}
