/*
 * Builds every display string and the twelve-row heaven/earth plate for one reading document once,
 * in the constructor, so the view only copies finished text. Lines are formatted from the
 * document's overview and chart. The remaining lists and sections are read from Document on each
 * access. Nothing is recomputed afterwards, so a changed document needs a new presenter.
 */
using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;
using RikujinPro.Core.Services;
using RikujinPro.Presentation.Models;

namespace RikujinPro.Presentation.ViewModels
{
    // ============================================================
    // 占盤（チャート）：純ロジック。View はこのオブジェクトの表示文字列を写経する。
    // ============================================================
    public sealed class ChartPresenter
    {
        public ChartPresenter(RikujinReadingDocument document)
        {
            Document = document;
            var chart = document.Chart;
            var ov    = document.Overview;
            HeaderLine   = $"{ov.ProfileDisplayName} - {chart.Moment:yyyy/MM/dd HH:mm}（{ov.SolarTermName}）";
            PillarsLine  = $"{ov.YearPillarKanji}年 {ov.MonthPillarKanji}月 {ov.DayPillarKanji}日 {ov.HourPillarKanji}時";
            GetsushoLine = $"月将 {ov.GetsushoName}（{ov.GetsushoBranchKanji}）";
            SenjiLine    = $"占時 {ov.SenJiKanji}（回転量 {ov.Offset}）";
            KiguLine     = $"日干の寄宮 {ov.KiguBranchKanji}";
            KijinLine    = $"貴人 {ov.KijinBranchKanji}（{ov.DayNightLabel}・{ov.JunpuGyakuFuLabel}）";
            SomonLine    = ov.SomonMethodName;
            SomonReasonText = ov.SomonReason;
            KataiLine    = $"課体 {ov.Katai.Name}（{ov.Katai.Method}）";
            KataiMeaningText = ov.Katai.Meaning;
            // An empty KuBoKanji list yields the fixed text 旬空 なし; otherwise the branches are
            // joined with hyphens, so 戌 and 亥 give 旬空 戌-亥.
            KuBoLine     = ov.KuBoKanji.Count == 0 ? "旬空 なし" : "旬空 " + string.Join("-", ov.KuBoKanji);
            IsFubi       = ov.IsFubi;
            TenchibanRows = BuildTenchibanRows(chart, document);
        }

        public RikujinReadingDocument Document { get; }
        public string HeaderLine { get; }
        public string PillarsLine { get; }
        public string GetsushoLine { get; }
        public string SenjiLine { get; }
        public string KiguLine { get; }
        public string KijinLine { get; }
        public string SomonLine { get; }
        public string SomonReasonText { get; }
        public string KataiLine { get; }
        public string KataiMeaningText { get; }
        public string KuBoLine { get; }
        public bool IsFubi { get; }
        public IReadOnlyList<TenchibanRow> TenchibanRows { get; }
        public IReadOnlyList<RikujinShikaRow> Shika => Document.Shika;
        public IReadOnlyList<RikujinDenRow> Sanden => Document.Sanden;
        public IReadOnlyList<RisshikiStep> RisshikiSteps => Document.RisshikiNav.Steps;
        public string PositionGuideText => Document.RisshikiNav.PositionGuideText;
        public RikujinKataiSection KataiSection => Document.KataiSection;
        public IReadOnlyList<RikujinSentekiSection> Senteki => Document.Senteki;
        public RikujinShinsatsuSection ShinsatsuSection => Document.Shinsatsu;
        public RikujinNenmeiSection Nenmei => Document.Nenmei;
        /// <summary>
        /// Nenmei can be null, so callers should test this flag before reading Nenmei.
        /// </summary>
        public bool HasNenmei => Document.Nenmei is not null;

        /// <summary>
        /// Yields one row per Branch value, in the enum's declaration order, pairing each earth
        /// branch with the sky branch and general above it. Each row also flags whether either
        /// branch is in the chart's KuBo set and whether the general is Tenshou.Kijin.
        /// </summary>
        private static IReadOnlyList<TenchibanRow> BuildTenchibanRows(RikujinChart chart, RikujinReadingDocument document)
        {
            var kuBoSet = chart.KuBo.ToHashSet();
            // Groups shinsatsu hits by branch into name lists, so a branch hit by two entries
            // carries both names in one row.
            var shinsatsuByBranch = document.Shinsatsu.Hits.GroupBy(h => h.Branch)
                .ToDictionary(g => g.Key, g => (IReadOnlyList<string>)g.Select(h => h.Name).ToList());
            return Enum.GetValues<Branch>().Select(earth =>
            {
                var sky = chart.TenPan[earth];
                var tenshou = chart.TenshouByEarth[earth];
                // A branch with no hit leaves names null, and the row then gets an empty list.
                shinsatsuByBranch.TryGetValue(earth, out var names);
                return new TenchibanRow(
                    earth, ChartLabels.ToKanji(earth), kuBoSet.Contains(earth),
                    sky, ChartLabels.ToKanji(sky), kuBoSet.Contains(sky),
                    tenshou, ChartLabels.ToKanji(tenshou), tenshou == Tenshou.Kijin, names ?? []);
            }).ToList();
        }
    }
}
