/*
 * Turns a ChartPresenter's prepared rows and text lines, or score, cycle and compatibility data,
 * into standalone SVG strings by appending markup to a StringBuilder. Each public method builds
 * one complete SVG with its own viewBox, which is either fixed or computed from how many rows and
 * wrapped lines it holds. ChartBanSvg hands its four regions to private Draw helpers that share
 * one builder and write at absolute coordinates, so their positions must be kept apart by hand.
 * Build and BuildPremium bundle the diagrams in a fixed order. Numbers pass through F, free text
 * through Esc, and long Japanese text is cut into fixed-length lines by WrapJapanese before any
 * height is computed.
 */
using RikujinPro.Application.Compatibility;
using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;
using RikujinPro.Core.Services;
using RikujinPro.Presentation.Models;

namespace RikujinPro.Presentation.ViewModels;

/// <summary>課式関連の図を SVG 文字列として組み立てる。</summary>
public static class RikujinChartSvgBuilder
{
    /// <summary>
    /// The palette shared by every diagram. The two empty-state placeholders write the same hex
    /// values as literals, so changing White or Sub here does not restyle them.
    /// </summary>
    private const string Ink = "#1A1410";
    private const string Sub = "#555555";
    private const string Line = "#CCCCCC";
    private const string Shade = "#EFEFEF";
    private const string Accent = "#1F2A30";
    private const string White = "#FFFFFF";

    /// <summary>SVG群：課式盤 / 立式ナビ / 占的別鑑定。</summary>
    public static IReadOnlyList<string> Build(ChartPresenter presenter)
    {
        // Callers can rely on this order: index 0 is the board, 1 the derivation guide, 2 the
        // score bars. The score diagram always gets the fixed title.
        return new[]
        {
            ChartBanSvg(presenter),
            RisshikiNavSvg(presenter),
            SentekiScoreSvg(presenter.Senteki, "占的別"),
        };
    }

    /// <summary>Build の SVG群に三伝フロー図を加えたもの。</summary>
    public static IReadOnlyList<string> BuildPremium(ChartPresenter presenter)
    {
        // The three base diagrams are copied first, so their indexes match Build. The flow diagram
        // is always appended last, at index 3.
        var baseSvg = Build(presenter);
        var all = new string[baseSvg.Count + 1];
        var i = 0;
        foreach (var s in baseSvg) { all[i] = s; i++; }
        all[i] = SandenFlowSvg(presenter);
        return all;
    }

    /// <summary>課式盤統合版 SVG。天地盤・概要・四課・三伝を一枚にまとめる。</summary>
    public static string ChartBanSvg(ChartPresenter p)
    {
        // The fixed canvas is sized to the helpers' hard-coded positions. For example, the lesson
        // table ends at 560 + 30 + 5×26 = 720, and the transmission table ends at 744 + 30 + 4×26
        // = 878, which is inside 902.
        const double width = 920;
        const double height = 902;
        var sb = new System.Text.StringBuilder();
        sb.Append(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ").Append(F(width)).Append(' ').Append(F(height)).Append(@"' font-family='sans-serif'>");
        sb.Append(@"<rect x='0' y='0' width='").Append(F(width)).Append("' height='").Append(F(height)).Append(@"' fill='").Append(White).Append(@"'/>");
        sb.Append(@"<text x='16' y='24' font-size='15' font-weight='bold' fill='").Append(Ink).Append(@"'>課式盤 ").Append(Esc(p.PillarsLine)).Append("</text>");

        // The circle is centred at (300,330) with cells on radius 165. Its rightmost cell spans x
        // 406–524, which stays left of the overview panel starting at x 560.
        DrawTenchibanCircle(sb, p, 300, 330, 165, 118, 50);
        DrawOverviewPanel(sb, p, 560, 40, 340, 480);
        DrawShikaTable(sb, p, 20, 560, 96, 196, 30, 26);
        DrawSandenTable(sb, p, 20, 744, 96, 260, 30, 26);
        sb.Append(@"</svg>");
        return sb.ToString();
    }

    private static void DrawTenchibanCircle(System.Text.StringBuilder sb, ChartPresenter p, double cx, double cy, double radius, double cellW, double cellH)
    {
        // The guide ring is drawn at radius − cellH/2, which is 140 for the board, so the ring
        // passes under the inner half of each cell.
        sb.Append(@"<circle cx='").Append(F(cx)).Append(@"' cy='").Append(F(cy)).Append(@"' r='").Append(F(radius - cellH / 2)).Append(@"' fill='none' stroke='").Append(Line).Append(@"' stroke-width='1'/>");
        for (var i = 0; i < p.TenchibanRows.Count; i++)
        {
            var row = p.TenchibanRows[i];
            // Each row moves 30° further around, so twelve rows go once around the circle. Sin
            // drives x and −cos drives y, so row 0 sits at the top and the rows go clockwise. For
            // example, row 3 is at 90°: its centre is (300+165, 330) = (465,330).
            var angle = i * 30.0 * Math.PI / 180.0;
            var acx = cx + radius * Math.Sin(angle);
            var acy = cy - radius * Math.Cos(angle);
            var cellX = acx - cellW / 2;
            var cellY = acy - cellH / 2;
            // A cell is shaded when either its earth or heaven side is flagged KuBo. IsKijin only
            // changes the border, which becomes Accent and 2.2 wide.
            var cellFill = row.IsEarthKuBo || row.IsHeavenKuBo ? Shade : White;
            var stroke = row.IsKijin ? Accent : Line;
            var strokeW = row.IsKijin ? 2.2 : 1.0;

            sb.Append(@"<rect x='").Append(F(cellX)).Append(@"' y='").Append(F(cellY)).Append(@"' width='").Append(F(cellW)).Append(@"' height='").Append(F(cellH)).Append(@"' fill='").Append(cellFill).Append(@"' stroke='").Append(stroke).Append(@"' stroke-width='").Append(F(strokeW)).Append(@"'/>");
            sb.Append(@"<text x='").Append(F(acx)).Append(@"' y='").Append(F(cellY + 18)).Append(@"' text-anchor='middle' font-size='12' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(row.EarthKanji)).Append('-').Append(Esc(row.HeavenKanji)).Append("</text>");
            sb.Append(@"<text x='").Append(F(acx)).Append(@"' y='").Append(F(cellY + 33)).Append(@"' text-anchor='middle' font-size='10.5' fill='").Append(Sub).Append(@"'>").Append(Esc(row.TenshouKanji)).Append("</text>");

            // The 空 mark, when present, always comes before the ShinsatsuMarks. They are joined
            // with '-' on a third line, and that line is written only when at least one mark
            // exists, so unmarked cells show two lines.
            var marks = new List<string>();
            if (row.IsEarthKuBo || row.IsHeavenKuBo)
            {
                marks.Add("空");
            }
            marks.AddRange(row.ShinsatsuMarks);
            if (marks.Count > 0)
            {
                sb.Append(@"<text x='").Append(F(acx)).Append(@"' y='").Append(F(cellY + 46)).Append(@"' text-anchor='middle' font-size='9' fill='").Append(Accent).Append(@"'>").Append(Esc(string.Join("-", marks))).Append("</text>");
            }
        }
        sb.Append(@"<text x='").Append(F(cx)).Append(@"' y='").Append(F(cy + 4)).Append(@"' text-anchor='middle' font-size='10' fill='").Append(Sub).Append(@"'>天地盤</text>");
    }

    /// <summary>
    /// Text lines are written top-down at a 19px pitch inside a bordered box. Lines that do not fit
    /// are dropped without any indication.
    /// </summary>
    private static void DrawOverviewPanel(System.Text.StringBuilder sb, ChartPresenter p, double x, double y, double w, double h)
    {
        sb.Append(@"<rect x='").Append(F(x)).Append(@"' y='").Append(F(y)).Append(@"' width='").Append(F(w)).Append(@"' height='").Append(F(h)).Append(@"' fill='").Append(White).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");
        var lines = new List<string>
        {
            p.GetsushoLine,
            p.SenjiLine,
            p.KiguLine,
            p.KijinLine,
            p.SomonLine,
        };
        // The reason and meaning texts are wrapped at 20 characters. The other entries are single
        // lines and are never wrapped, so a long one can run past the panel's right edge.
        lines.AddRange(WrapJapanese(p.SomonReasonText, 20));
        lines.Add(p.KataiLine);
        lines.AddRange(WrapJapanese(p.KataiMeaningText, 20));
        lines.Add(p.KuBoLine);

        var cy = y + 20;
        foreach (var line in lines)
        {
            // The cut-off is y + h − 8. For the board's panel (y 40, h 480) that is 512, and
            // baselines run 60, 79, … so at most 24 lines appear.
            if (cy > y + h - 8)
            {
                break;
            }
            sb.Append(@"<text x='").Append(F(x + 12)).Append(@"' y='").Append(F(cy)).Append(@"' font-size='11' fill='").Append(Ink).Append(@"'>").Append(Esc(line)).Append("</text>");
            cy += 19;
        }
    }

    /// <summary>
    /// The table is a header row plus five labelled rows, over a label column and four lesson
    /// columns. Grid lines are drawn separately from the text.
    /// </summary>
    private static void DrawShikaTable(System.Text.StringBuilder sb, ChartPresenter p, double x, double y, double labelW, double colW, double headerH, double rowH)
    {
        var labels = new[] { "上神", "下神", "天将", "旬遁干", "剋" };
        var totalW = labelW + colW * 4;
        var totalH = headerH + rowH * labels.Length;

        sb.Append(@"<text x='").Append(F(x)).Append(@"' y='").Append(F(y - 8)).Append(@"' font-size='13' font-weight='bold' fill='").Append(Ink).Append(@"'>四課</text>");
        sb.Append(@"<rect x='").Append(F(x)).Append(@"' y='").Append(F(y)).Append(@"' width='").Append(F(totalW)).Append(@"' height='").Append(F(totalH)).Append(@"' fill='").Append(White).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");

        for (var col = 0; col < 4; col++)
        {
            var xx = x + labelW + col * colW;
            sb.Append(@"<line x1='").Append(F(xx)).Append(@"' y1='").Append(F(y)).Append(@"' x2='").Append(F(xx)).Append(@"' y2='").Append(F(y + totalH)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.7'/>");
            // A header is written for all four columns even when Shika has fewer entries. A
            // missing column gets its ordinal from its position, and an existing one takes it from
            // the entry's own Index.
            var header = col < p.Shika.Count ? "第" + ChartLabels.KanjiOrdinal(p.Shika[col].Index) + "課" : "第" + ChartLabels.KanjiOrdinal(col + 1) + "課";
            sb.Append(@"<text x='").Append(F(xx + colW / 2)).Append(@"' y='").Append(F(y + headerH - 9)).Append(@"' text-anchor='middle' font-size='12' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(header)).Append("</text>");
        }
        sb.Append(@"<line x1='").Append(F(x)).Append(@"' y1='").Append(F(y + headerH)).Append(@"' x2='").Append(F(x + totalW)).Append(@"' y2='").Append(F(y + headerH)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.9'/>");
        sb.Append(@"<line x1='").Append(F(x + labelW)).Append(@"' y1='").Append(F(y)).Append(@"' x2='").Append(F(x + labelW)).Append(@"' y2='").Append(F(y + totalH)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.9'/>");

        for (var r = 0; r < labels.Length; r++)
        {
            var ry = y + headerH + r * rowH;
            sb.Append(@"<text x='").Append(F(x + 8)).Append(@"' y='").Append(F(ry + rowH - 8)).Append(@"' font-size='11' fill='").Append(Sub).Append(@"'>").Append(Esc(labels[r])).Append("</text>");
            // Row 0 is not given a separator because the heavier header line drawn above already
            // sits at that y.
            if (r > 0)
            {
                sb.Append(@"<line x1='").Append(F(x)).Append(@"' y1='").Append(F(ry)).Append(@"' x2='").Append(F(x + totalW)).Append(@"' y2='").Append(F(ry)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.5'/>");
            }
            // Cells are filled only for columns that have a Shika entry, so missing lessons leave
            // empty cells under their headers.
            for (var col = 0; col < 4 && col < p.Shika.Count; col++)
            {
                var row = p.Shika[col];
                var xx = x + labelW + col * colW;
                var text = r switch
                {
                    0 => row.UpperKanji,
                    1 => row.LowerKanji,
                    2 => row.TenshouName,
                    3 => (row.TonkanUpperKanji ?? "無") + "-" + (row.TonkanLowerKanji ?? "無"),
                    _ => ShortKoku(row.KokuLabel),
                };
                sb.Append(@"<text x='").Append(F(xx + colW / 2)).Append(@"' y='").Append(F(ry + rowH - 8)).Append(@"' text-anchor='middle' font-size='11' fill='").Append(Ink).Append(@"'>").Append(Esc(text)).Append("</text>");
            }
        }
    }

    /// <summary>
    /// The layout mirrors DrawShikaTable, but with three wider columns and four rows. Its headers
    /// fall back to "-" instead of an ordinal when an entry is missing.
    /// </summary>
    private static void DrawSandenTable(System.Text.StringBuilder sb, ChartPresenter p, double x, double y, double labelW, double colW, double headerH, double rowH)
    {
        var labels = new[] { "支", "天将", "六親", "旬空" };
        var totalW = labelW + colW * 3;
        var totalH = headerH + rowH * labels.Length;

        sb.Append(@"<text x='").Append(F(x)).Append(@"' y='").Append(F(y - 8)).Append(@"' font-size='13' font-weight='bold' fill='").Append(Ink).Append(@"'>三伝</text>");
        sb.Append(@"<rect x='").Append(F(x)).Append(@"' y='").Append(F(y)).Append(@"' width='").Append(F(totalW)).Append(@"' height='").Append(F(totalH)).Append(@"' fill='").Append(White).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");

        for (var col = 0; col < 3; col++)
        {
            var xx = x + labelW + col * colW;
            sb.Append(@"<line x1='").Append(F(xx)).Append(@"' y1='").Append(F(y)).Append(@"' x2='").Append(F(xx)).Append(@"' y2='").Append(F(y + totalH)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.7'/>");
            var header = col < p.Sanden.Count ? p.Sanden[col].PositionLabel : "-";
            sb.Append(@"<text x='").Append(F(xx + colW / 2)).Append(@"' y='").Append(F(y + headerH - 9)).Append(@"' text-anchor='middle' font-size='12' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(header)).Append("</text>");
        }
        sb.Append(@"<line x1='").Append(F(x)).Append(@"' y1='").Append(F(y + headerH)).Append(@"' x2='").Append(F(x + totalW)).Append(@"' y2='").Append(F(y + headerH)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.9'/>");
        sb.Append(@"<line x1='").Append(F(x + labelW)).Append(@"' y1='").Append(F(y)).Append(@"' x2='").Append(F(x + labelW)).Append(@"' y2='").Append(F(y + totalH)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.9'/>");

        for (var r = 0; r < labels.Length; r++)
        {
            var ry = y + headerH + r * rowH;
            sb.Append(@"<text x='").Append(F(x + 8)).Append(@"' y='").Append(F(ry + rowH - 8)).Append(@"' font-size='11' fill='").Append(Sub).Append(@"'>").Append(Esc(labels[r])).Append("</text>");
            if (r > 0)
            {
                sb.Append(@"<line x1='").Append(F(x)).Append(@"' y1='").Append(F(ry)).Append(@"' x2='").Append(F(x + totalW)).Append(@"' y2='").Append(F(ry)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='0.5'/>");
            }
            for (var col = 0; col < 3 && col < p.Sanden.Count; col++)
            {
                var row = p.Sanden[col];
                var xx = x + labelW + col * colW;
                var text = r switch
                {
                    0 => row.BranchKanji,
                    1 => row.TenshouName,
                    2 => row.RokushinLabel,
                    _ => row.IsKuBo ? "該当" : "-",
                };
                sb.Append(@"<text x='").Append(F(xx + colW / 2)).Append(@"' y='").Append(F(ry + rowH - 8)).Append(@"' text-anchor='middle' font-size='11' fill='").Append(Ink).Append(@"'>").Append(Esc(text)).Append("</text>");
            }
        }
    }

    /// <summary>
    /// Keeps only the text before the first full-width opening parenthesis, so "AB（CD）" becomes
    /// "AB". A label without one is returned whole.
    /// </summary>
    private static string ShortKoku(string kokuLabel)
    {
        return kokuLabel.Split('（')[0];
    }

    /// <summary>
    /// A convenience overload that takes the steps and the guide text from the presenter.
    /// </summary>
    public static string RisshikiNavSvg(ChartPresenter presenter)
    {
        return RisshikiNavSvg(presenter.RisshikiSteps, presenter.PositionGuideText);
    }

    /// <summary>立式ナビ：月将から三伝までの手順を縦の流れで示す。</summary>
    public static string RisshikiNavSvg(
        IReadOnlyList<RisshikiStep> steps,
        string positionGuideText)
    {
        // With no steps, a fixed placeholder is returned, and the guide text is not drawn even if
        // it is present.
        if (steps.Count == 0)
        {
            return EmptyRisshikiSvg();
        }
        // Every box's lines and height are measured before any drawing, because the viewBox height
        // has to be known when the opening svg tag is written.
        var rows = new List<(double H, List<string> Lines)>();
        // Steps are drawn by Order, not by list position. OrderBy is stable, so steps with equal
        // Order keep their input order.
        foreach (var s in steps.OrderBy(s => s.Order))
        {
            var head = "第" + ChartLabels.KanjiOrdinal(s.Order) + "段 " + s.Title;
            var detail = WrapJapanese(s.Detail, 34).ToList();
            var all = new List<string> { head };
            all.AddRange(detail);
            // The height is 34 for the heading area, plus 17 per wrapped detail line, plus 12 of
            // padding. For example, a 70-character detail wraps into 34+34+2, so the box is 34 +
            // 51 + 12 = 97.
            var h = 34 + detail.Count * 17 + 12;
            rows.Add((H: h, Lines: all));
        }
        var guide = WrapJapanese(positionGuideText, 34).ToList();
        // The guide box height is 36 + 17 per line, and 0 when the guide text is empty or null.
        var guideH = guide.Count == 0 ? 0 : 8 + 16 + guide.Count * 17 + 12;

        // Each box is counted with its 18px gap, including the last box, whose gap separates it
        // from the guide. With boxes starting at y 38, the drawing ends 2px above the canvas
        // bottom.
        var totalH = 20 + rows.Sum(r => r.H + 18) + guideH + 20;
        var width = 760;
        var sb = new System.Text.StringBuilder();
        sb.Append(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ").Append(F(width)).Append(' ').Append(F(totalH)).Append(@"' font-family='sans-serif'>");
        sb.Append(@"<rect x='0' y='0' width='").Append(F(width)).Append("' height='").Append(F(totalH)).Append(@"' fill='").Append(White).Append(@"'/>");
        sb.Append(@"<text x='16' y='").Append(F(20)).Append(@"' font-size='14' font-weight='bold' fill='").Append(Ink).Append(@"'>立式ナビ（月将から三伝までの手順）</text>");

        var y = 38.0;
        for (var i = 0; i < rows.Count; i++)
        {
            var sec = rows[i];
            var height = sec.H;
            var lines = sec.Lines;
            sb.Append(@"<rect x='").Append(F(30)).Append(@"' y='").Append(F(y)).Append(@"' width='").Append(F(700)).Append(@"' height='").Append(F(height)).Append(@"' fill='").Append(White).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");
            // The heading baseline is 20 below the box top, and the detail lines start 20 below
            // that.
            var cy = y + 20;
            sb.Append(@"<text x='").Append(F(42)).Append(@"' y='").Append(F(cy)).Append(@"' font-size='12.5' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(lines[0])).Append("</text>");
            cy += 20;
            for (var k = 1; k < lines.Count; k++)
            {
                sb.Append(@"<text x='").Append(F(42)).Append(@"' y='").Append(F(cy)).Append(@"' font-size='10.5' fill='").Append(Sub).Append(@"'>").Append(Esc(lines[k])).Append("</text>");
                cy += 17;
            }
            // An arrow is drawn only between boxes. It fills the 18px gap at x 380, the middle of
            // the 30–730 box span, and ends in an open chevron 7px tall.
            if (i < rows.Count - 1)
            {
                var arrowX = 380.0;
                var arrowStart = y + height;
                var arrowEnd = arrowStart + 18;
                sb.Append(@"<line x1='").Append(F(arrowX)).Append(@"' y1='").Append(F(arrowStart)).Append(@"' x2='").Append(F(arrowX)).Append(@"' y2='").Append(F(arrowEnd)).Append(@"' stroke='").Append(Accent).Append(@"' stroke-width='1.6'/>");
                sb.Append(@"<path d='M ").Append(F(arrowX - 5)).Append(' ').Append(F(arrowEnd - 7)).Append(@" L ").Append(F(arrowX)).Append(' ').Append(F(arrowEnd)).Append(@" L ").Append(F(arrowX + 5)).Append(' ').Append(F(arrowEnd - 7)).Append(@"' fill='none' stroke='").Append(Accent).Append(@"' stroke-width='1.6'/>");
            }
            y += height + 18;
        }

        // The guide box is shaded, and it sits right after the last step's trailing gap, where y
        // already points.
        if (guide.Count > 0)
        {
            sb.Append(@"<rect x='").Append(F(30)).Append(@"' y='").Append(F(y)).Append(@"' width='").Append(F(700)).Append(@"' height='").Append(F(guideH)).Append(@"' fill='").Append(Shade).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");
            var cy0 = y + 20;
            sb.Append(@"<text x='").Append(F(42)).Append(@"' y='").Append(F(cy0)).Append(@"' font-size='11.5' font-weight='bold' fill='").Append(Ink).Append(@"'>読み解きの要点</text>");
            cy0 += 19;
            foreach (var line in guide)
            {
                sb.Append(@"<text x='").Append(F(42)).Append(@"' y='").Append(F(cy0)).Append(@"' font-size='10.5' fill='").Append(Ink).Append(@"'>").Append(Esc(line)).Append("</text>");
                cy0 += 17;
            }
        }
        sb.Append(@"</svg>");
        return sb.ToString();
    }

    private static string EmptyRisshikiSvg()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 760 80' font-family='sans-serif'>");
        sb.Append("<rect x='0' y='0' width='760' height='80' fill='#FFFFFF'/>");
        sb.Append("<text x='16' y='40' font-size='12' fill='#555555'>立式ナビの手順がありません。</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>三伝フロー図。初伝→中伝→末伝の流れと、天地盤上の三伝の位置を矢印で示す。</summary>
    public static string SandenFlowSvg(ChartPresenter p)
    {
        // The upper half holds three 200-wide cards at x 10, 260 and 510 joined by arrows. The
        // lower half repeats the board on a smaller circle and marks where each transmission sits.
        const int width = 720;
        const int height = 700;

        var labels = new[] { "発用（発端）", "経過", "結末" };
        var sb = new System.Text.StringBuilder();
        sb.Append(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ").Append(F(width)).Append(' ').Append(F(height)).Append(@"' font-family='sans-serif'>");
        sb.Append(@"<rect x='0' y='0' width='").Append(F(width)).Append("' height='").Append(F(height)).Append(@"' fill='").Append(White).Append(@"'/>");
        sb.Append(@"<text x='16' y='24' font-size='15' font-weight='bold' fill='").Append(Ink).Append(@"'>三伝フロー図 ").Append(Esc(p.PillarsLine)).Append("</text>");

        // At most three cards are drawn, and fewer if Sanden is shorter. labels[i] pairs each card
        // with its stage name by position.
        for (var i = 0; i < 3 && i < p.Sanden.Count; i++)
        {
            var row = p.Sanden[i];
            var x = 10 + i * 250;
            var centerX = x + 100;

            var fill = row.IsKuBo ? Shade : White;
            // The first card is set apart by a thicker Accent border. A KuBo card gets the Shade
            // fill, and its last line is switched to Accent.
            var sw = i == 0 ? 2.4 : 1.2;
            var stroke = i == 0 ? Accent : Line;
            sb.Append(@"<rect x='").Append(F(x)).Append(@"' y='").Append(F(46)).Append(@"' width='").Append(F(200)).Append(@"' height='").Append(F(172)).Append(@"' fill='").Append(fill).Append(@"' stroke='").Append(stroke).Append(@"' stroke-width='").Append(F(sw)).Append(@"'/>");

            sb.Append(@"<rect x='").Append(F(x)).Append(@"' y='").Append(F(46)).Append(@"' width='").Append(F(200)).Append(@"' height='").Append(F(28)).Append(@"' fill='").Append(Accent).Append(@"'/>");
            sb.Append(@"<text x='").Append(F(centerX)).Append(@"' y='").Append(F(65)).Append(@"' text-anchor='middle' font-size='13' font-weight='bold' fill='").Append(White).Append(@"'>").Append(Esc(row.PositionLabel)).Append(' ').Append(Esc(labels[i])).Append("</text>");
            sb.Append(@"<text x='").Append(F(centerX)).Append(@"' y='").Append(F(122)).Append(@"' text-anchor='middle' font-size='42' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(row.BranchKanji)).Append("</text>");
            sb.Append(@"<text x='").Append(F(centerX)).Append(@"' y='").Append(F(148)).Append(@"' text-anchor='middle' font-size='16' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(row.TenshouName)).Append("</text>");
            sb.Append(@"<text x='").Append(F(centerX)).Append(@"' y='").Append(F(170)).Append(@"' text-anchor='middle' font-size='12' fill='").Append(Sub).Append(@"'>六親 ").Append(Esc(row.RokushinLabel)).Append("</text>");
            sb.Append(@"<text x='").Append(F(centerX)).Append(@"' y='").Append(F(189)).Append(@"' text-anchor='middle' font-size='12' fill='").Append(Sub).Append(@"'>旬遁干 ").Append(Esc(row.TonkanKanji ?? "無")).Append("</text>");
            sb.Append(@"<text x='").Append(F(centerX)).Append(@"' y='").Append(F(208)).Append(@"' text-anchor='middle' font-size='12' fill='").Append(row.IsKuBo ? Accent : Sub).Append(@"'>").Append(row.IsKuBo ? "旬空にあたる" : "旬空ではない").Append("</text>");

            if (i < 2)
            {
                // The arrows run at y 132, the card's vertical middle, across the 50px gap between
                // cards with 6px clearance on each side. For example, between card 0 and card 1
                // the arrow runs from x 216 to x 254.
                var arrowY = 46 + 86;
                var arrowStart = x + 200 + 6;
                var arrowEnd = x + 200 + 50 - 6;
                sb.Append(@"<line x1='").Append(F(arrowStart)).Append(@"' y1='").Append(F(arrowY)).Append(@"' x2='").Append(F(arrowEnd)).Append(@"' y2='").Append(F(arrowY)).Append(@"' stroke='").Append(Accent).Append(@"' stroke-width='2'/>");
                sb.Append(@"<path d='M ").Append(F(arrowEnd - 8)).Append(' ').Append(F(arrowY - 6)).Append(@" L ").Append(F(arrowEnd)).Append(' ').Append(F(arrowY)).Append(@" L ").Append(F(arrowEnd - 8)).Append(' ').Append(F(arrowY + 6)).Append(@"' fill='none' stroke='").Append(Accent).Append(@"' stroke-width='2'/>");
            }
        }

        sb.Append(@"<text x='16' y='").Append(F(258)).Append(@"' font-size='13' font-weight='bold' fill='").Append(Ink).Append(@"'>天地盤と三伝の位置</text>");
        var boardCx = 360.0;
        var boardCy = 462.0;
        // The ring has radius 140, and the cells are centred on radius 168, so they sit outside
        // the ring. The top cell's upper edge is at 462 − 168 − 22 = 272, just below the heading
        // at 258.
        var outerR = 140.0;
        sb.Append(@"<circle cx='").Append(F(boardCx)).Append(@"' cy='").Append(F(boardCy)).Append(@"' r='").Append(F(outerR)).Append(@"' fill='none' stroke='").Append(Line).Append(@"' stroke-width='1'/>");

        // This maps a transmission's position in Sanden to the centre of the cell where it was
        // found, and the arrow pass below uses it. If several rows share a heaven branch, the
        // later row overwrites the earlier one.
        var sandenPositions = new Dictionary<int, (double cx, double cy)>();
        for (var i = 0; i < p.TenchibanRows.Count; i++)
        {
            var row = p.TenchibanRows[i];
            var angle = i * 30.0 * Math.PI / 180.0;
            var cellCx = boardCx + 168 * Math.Sin(angle);
            var cellCy = boardCy - 168 * Math.Cos(angle);

            // Collects the Sanden positions whose board branch, looked up through
            // TenchibanHeavenOf, equals this row's heaven branch. A single cell can therefore
            // collect more than one transmission.
            var posTags = p.Sanden
                .Select((d, idx) => (d, idx))
                .Where(t => TenchibanHeavenOf(p, t.d) == row.HeavenBranch)
                .Select(t => t.idx)
                .ToList();

            var holdsSanden = posTags.Count > 0;
            foreach (var idx in posTags)
            {
                sandenPositions[idx] = (cellCx, cellCy);
            }

            var cellW = 80.0;
            var cellH = 44.0;
            var cellX = cellCx - cellW / 2;
            var cellY = cellCy - cellH / 2;

            // The fill follows the same KuBo rule as the main board. The border is emphasised only
            // when the cell holds a transmission.
            var fill = row.IsEarthKuBo || row.IsHeavenKuBo ? Shade : White;
            var stroke = holdsSanden ? Accent : Line;
            var strokeW = holdsSanden ? 2.6 : 1.0;
            sb.Append(@"<rect x='").Append(F(cellX)).Append(@"' y='").Append(F(cellY)).Append(@"' width='").Append(F(cellW)).Append(@"' height='").Append(F(cellH)).Append(@"' fill='").Append(fill).Append(@"' stroke='").Append(stroke).Append(@"' stroke-width='").Append(F(strokeW)).Append(@"'/>");
            sb.Append(@"<text x='").Append(F(cellCx)).Append(@"' y='").Append(F(cellY + 18)).Append(@"' text-anchor='middle' font-size='12' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(row.EarthKanji)).Append('-').Append(Esc(row.HeavenKanji)).Append("</text>");
            sb.Append(@"<text x='").Append(F(cellCx)).Append(@"' y='").Append(F(cellY + 34)).Append(@"' text-anchor='middle' font-size='10.5' fill='").Append(Sub).Append(@"'>").Append(Esc(row.TenshouKanji)).Append("</text>");

            var badgeLabels = new[] { "初", "中", "末" };
            for (var j = 0; j < posTags.Count; j++)
            {
                // The badges sit across the cell's top edge. The first one is 8 in from the right
                // corner, and each later badge is 18px further left.
                var rx = cellX + cellW - 8 - j * 18;
                var ry = cellY - 2;
                sb.Append(@"<circle cx='").Append(F(rx)).Append(@"' cy='").Append(F(ry)).Append(@"' r='8.5' fill='").Append(Accent).Append(@"'/>");
                sb.Append(@"<text x='").Append(F(rx)).Append(@"' y='").Append(F(ry + 4)).Append(@"' text-anchor='middle' font-size='11' font-weight='bold' fill='").Append(White).Append(@"'>").Append(badgeLabels[posTags[j]]).Append("</text>");
            }
        }

        // Only the two links 0→1 and 1→2 are drawn. A link is skipped when either end was never
        // placed on the board.
        for (var i = 0; i < 2; i++)
        {
            if (!sandenPositions.TryGetValue(i, out var start) || !sandenPositions.TryGetValue(i + 1, out var end))
            {
                continue;
            }
            var dx = end.cx - start.cx;
            var dy = end.cy - start.cy;
            var len = Math.Sqrt(dx * dx + dy * dy);
            // If the two centres are under 1px apart, both transmissions share a cell, so there is
            // no direction to draw.
            if (len < 1)
            {
                continue;
            }
            var ux = dx / len;
            var uy = dy / len;
            // This is the distance along the direction at which the line leaves a 40×22 half-size
            // box around the cell centre, plus 5. Horizontally it is 40+5 = 45, vertically 22+5 =
            // 27, and at 45° it is min(56.6, 31.1) + 5 ≈ 36.1. The tiny floor prevents division by
            // zero.
            var insetX = Math.Min(40.0 / Math.Max(Math.Abs(ux), 0.000001), 22.0 / Math.Max(Math.Abs(uy), 0.000001)) + 5;
            // Neighbouring cells are too close for a visible line. For example, rows 0 and 1 are
            // ≈86.96 apart, and their inset is ≈46.4, so 2×46.4 + 4 = 96.8 exceeds the distance
            // and the arrow is dropped.
            if (len <= insetX * 2 + 4)
            {
                continue;
            }
            var sx = start.cx + ux * insetX;
            var sy = start.cy + uy * insetX;
            var ex = end.cx - ux * insetX;
            var ey = end.cy - uy * insetX;
            sb.Append(@"<line x1='").Append(F(sx)).Append(@"' y1='").Append(F(sy)).Append(@"' x2='").Append(F(ex)).Append(@"' y2='").Append(F(ey)).Append(@"' stroke='").Append(Accent).Append(@"' stroke-width='1.8'/>");
            // (nx,ny) is the unit normal. The arrowhead's arms start 9 back along the line and 6
            // out to each side, and meet at the inset end point.
            var nx = -uy;
            var ny = ux;
            sb.Append(@"<path d='M ").Append(F(ex - ux * 9 + nx * 6)).Append(' ').Append(F(ey - uy * 9 + ny * 6)).Append(@" L ").Append(F(ex)).Append(' ').Append(F(ey)).Append(@" L ").Append(F(ex - ux * 9 - nx * 6)).Append(' ').Append(F(ey - uy * 9 - ny * 6)).Append(@"' fill='none' stroke='").Append(Accent).Append(@"' stroke-width='1.8'/>");
        }

        // The centre label is placed 4 below the circle centre at (360,462) so it sits roughly
        // mid-height.
        sb.Append(@"<text x='").Append(F(360)).Append(@"' y='").Append(F(466)).Append(@"' text-anchor='middle' font-size='11' fill='").Append(Sub).Append(@"'>天地盤</text>");
        sb.Append(@"<text x='16' y='").Append(F(686)).Append(@"' font-size='10.5' fill='").Append(Sub).Append(@"'>太枠と初・中・末の丸印が三伝の位置、網掛けは旬空、矢印は初伝から末伝への流れです。</text>");
        sb.Append(@"</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Finds the chart's transmission with the same Order and returns its Branch. First throws if
    /// no entry matches, so every presenter row's Order must exist in Chart.SanDen.
    /// </summary>
    private static Branch TenchibanHeavenOf(ChartPresenter p, RikujinDenRow den)
    {
        return p.Document.Chart.SanDen.First(r => r.Order == den.Order).Branch;
    }

    /// <summary>占的別鑑定 SVG。スコアを中央線から左右に伸びる棒で示す。</summary>
    public static string SentekiScoreSvg(IReadOnlyList<RikujinSentekiSection> sections, string title)
    {
        // With no sections, a fixed placeholder is returned instead of an empty axis.
        if (sections.Count == 0)
        {
            return EmptySentekiSvg();
        }
        // The height is 44 of heading plus 34 per section plus a 16 margin. For example, three
        // sections give 44 + 102 + 16 = 162.
        var h = 44 + sections.Count * 34 + 16;
        // Bars are scaled against the largest magnitude, but never against less than 1. This
        // avoids division by zero when every score is 0, and it stops tiny scores from filling the
        // full bar.
        var max = Math.Max(1.0, sections.Max(s => Math.Abs(s.Score)));
        var sb = new System.Text.StringBuilder();
        sb.Append(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ").Append(F(560)).Append(' ').Append(F(h)).Append(@"' font-family='sans-serif'>");
        sb.Append(@"<rect x='0' y='0' width='").Append(F(560)).Append("' height='").Append(F(h)).Append(@"' fill='").Append(White).Append(@"'/>");
        sb.Append(@"<text x='16' y='22' font-size='14' font-weight='bold' fill='").Append(Ink).Append(@"'>占的別鑑定 ").Append(Esc(title)).Append("</text>");
        sb.Append(@"<line x1='").Append(F(320)).Append(@"' y1='").Append(F(36)).Append(@"' x2='").Append(F(320)).Append(@"' y2='").Append(F(h - 8)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");

        for (var i = 0; i < sections.Count; i++)
        {
            var sec = sections[i];
            var y = 44 + i * 34;
            sb.Append(@"<text x='").Append(F(16)).Append(@"' y='").Append(F(y + 16)).Append(@"' font-size='11' fill='").Append(Ink).Append(@"'>").Append(Esc(sec.SentekiLabel)).Append('-').Append(Esc(sec.Level)).Append("</text>");

            // The bar length is 200 × |score| / max, and the clamp never changes it because max is
            // at least every magnitude. For example, with scores 3 and −1.5, max is 3, so the −1.5
            // bar is 100 wide and runs from x 220 to 320.
            var barW = 200.0 * Math.Clamp(Math.Abs(sec.Score), 0, max) / max;
            // A zero score counts as positive, so it gives a zero-width bar with "0.0" just right
            // of the centre line at x 320.
            var barFill = sec.Score >= 0 ? Accent : "#999999";
            var barX = sec.Score >= 0 ? 320.0 : 320.0 - barW;
            sb.Append(@"<rect x='").Append(F(barX)).Append(@"' y='").Append(F(y + 2)).Append(@"' width='").Append(F(barW)).Append(@"' height='14' fill='").Append(barFill).Append(@"'/>");

            var valStr = sec.Score.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            // The value is placed 8px beyond the bar's free end, anchored away from the centre, so
            // negative values read leftwards. In the −1.5 example it ends at x 212.
            var valX = sec.Score >= 0 ? 320.0 + barW + 8 : 320.0 - barW - 8;
            var anchor = sec.Score >= 0 ? "start" : "end";
            sb.Append(@"<text x='").Append(F(valX)).Append(@"' y='").Append(F(y + 14)).Append(@"' text-anchor='").Append(anchor).Append(@"' font-size='11' fill='").Append(Sub).Append(@"'>").Append(valStr).Append("</text>");
        }
        sb.Append(@"</svg>");
        return sb.ToString();
    }

    private static string EmptySentekiSvg()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 560 80' font-family='sans-serif'>");
        sb.Append("<rect x='0' y='0' width='560' height='80' fill='#FFFFFF'/>");
        sb.Append("<text x='16' y='40' font-size='12' fill='#555555'>占的別鑑定の算出結果がありません。</text>");
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>運勢サイクル図 SVG。スコアの推移を折れ線で示す。</summary>
    public static string FortuneCycleSvg(IReadOnlyList<FortuneCycleRow> rows, string title)
    {
        var sb = new System.Text.StringBuilder();
        const int width = 640;
        const int height = 234;
        sb.Append(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ").Append(F(width)).Append(' ').Append(F(height)).Append(@"' font-family='sans-serif'>");
        sb.Append(@"<rect x='0' y='0' width='").Append(F(width)).Append("' height='").Append(F(height)).Append(@"' fill='").Append(White).Append(@"'/>");
        sb.Append(@"<text x='").Append(F(44)).Append(@"' y='18' font-size='13' fill='").Append(Ink).Append(@"'>").Append(Esc(title)).Append("</text>");
        // This horizontal line is at y 150, which the Y mapping uses for the lowest score, not for
        // zero.
        sb.Append(@"<line x1='").Append(F(44)).Append(@"' y1='").Append(F(150)).Append(@"' x2='").Append(F(624)).Append(@"' y2='").Append(F(150)).Append(@"' stroke='").Append(Line).Append(@"' stroke-width='1'/>");

        // With no rows, the title, the axis line and a message are still drawn, so the diagram
        // keeps its size.
        if (rows.Count == 0)
        {
            sb.Append(@"<text x='").Append(F(44)).Append(@"' y='").Append(F(130)).Append(@"' font-size='11' fill='").Append(Sub).Append(@"'>データがありません。</text>");
            sb.Append("</svg>");
            return sb.ToString();
        }

        // The vertical scale is ±maxAbs, but never narrower than ±4, so small swings are not
        // stretched to the full height.
        var maxAbs = Math.Max(4.0, rows.Max(r => Math.Abs(r.Score)));
        var spanX = 566.0;
        // Points are spread evenly across 566px starting at x 44. With a single row the divisor is
        // kept at 1, so the point sits at x 44. For example, twelve rows are 566/11 ≈ 51.45 apart.
        var step = spanX / Math.Max(1, rows.Count - 1);

        // ラインのポイント列
        double Y(double score) => 150 - 120 * (Math.Clamp(score, -maxAbs, maxAbs) + maxAbs) / (2 * maxAbs);
        var pts = new System.Text.StringBuilder();
        for (var i = 0; i < rows.Count; i++)
        {
            var x = 44 + i * step;
            var y = Y(rows[i].Score);
            // The first point starts the path with M, and each later one extends it with L, giving
            // one continuous polyline.
            pts.Append(i == 0 ? "M" + F(x) + "," + F(y) : " L" + F(x) + "," + F(y));
        }
        sb.Append(@"<path d='").Append(pts).Append(@"' fill='none' stroke='").Append(Accent).Append(@"' stroke-width='2'/>");

        // Dots and labels go in a second pass after the path so the dots are drawn on top of the
        // line. The current row gets a larger dot in its own fill.
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var x = 44 + i * step;
            var y = Y(row.Score);
            var dotFill = row.IsCurrent ? "#8A2433" : Accent;
            sb.Append(@"<circle cx='").Append(F(x)).Append(@"' cy='").Append(F(y)).Append(@"' r='").Append(row.IsCurrent ? 5 : 3).Append(@"' fill='").Append(dotFill).Append(@"'/>");
            // The tick shows only the label's leading digits, via TickOf, and the GanZhi text goes
            // on a smaller second line.
            sb.Append(@"<text x='").Append(F(x)).Append(@"' y='").Append(F(166)).Append(@"' text-anchor='middle' font-size='9' fill='").Append(Ink).Append(@"'>").Append(Esc(TickOf(row.Label))).Append("</text>");
            sb.Append(@"<text x='").Append(F(x)).Append(@"' y='").Append(F(178)).Append(@"' text-anchor='middle' font-size='8' fill='").Append(Sub).Append(@"'>").Append(Esc(row.GanZhiKanji)).Append("</text>");
        }
        sb.Append(@"</svg>");
        return sb.ToString();
    }

    /// <summary>相性鑑定 SVG。二人の年命の関係と所見を並べる。</summary>
    public static string CompatibilitySvg(
        string nameA,
        string nameB,
        RikujinCompatibilityDocument doc)
    {
        // Every note is wrapped at 30 characters and flattened into one list, so the canvas height
        // can follow the total line count.
        var notes = doc.RelationshipNotes.SelectMany(n => WrapJapanese(n, 30)).ToList();
        // The height is 60 for the heading plus 20 per note line plus 20. With the first note
        // baseline at y 60, the last baseline leaves 40px below it.
        var bodyH = 60 + notes.Count * 20 + 20;
        var sb = new System.Text.StringBuilder();
        sb.Append(@"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 ").Append(F(480)).Append(' ').Append(F(bodyH)).Append(@"' font-family='sans-serif'>");
        sb.Append(@"<rect x='0' y='0' width='").Append(F(480)).Append("' height='").Append(F(bodyH)).Append(@"' fill='").Append(White).Append(@"'/>");
        // Each name is cut to 8 characters, with an ellipsis added only when something was cut.
        // For example, a 10-character name shows its first 8 plus "…".
        sb.Append(@"<text x='16' y='24' font-size='14' font-weight='bold' fill='").Append(Ink).Append(@"'>").Append(Esc(Trunc(nameA, 8))).Append('-').Append(Esc(Trunc(nameB, 8))).Append(" 相性</text>");
        // Both year branches go through ChartLabels.ToKanji. The two flags are always written as
        // あり or なし, so this line has the same shape for every pair.
        sb.Append(@"<text x='16' y='42' font-size='11' fill='").Append(Sub).Append(@"'>年命 ").Append(Esc(ChartLabels.ToKanji(doc.PersonANenmei.NenmeiBranch))).Append('-').Append(Esc(ChartLabels.ToKanji(doc.PersonBNenmei.NenmeiBranch))).Append(" 六合").Append(doc.IsNenmeiLiuHe ? "あり" : "なし").Append("-対冲").Append(doc.IsNenmeiChong ? "あり" : "なし").Append("</text>");
        var y = 60.0;
        foreach (var line in notes)
        {
            sb.Append(@"<text x='16' y='").Append(F(y)).Append(@"' font-size='10.5' fill='").Append(Ink).Append(@"'>").Append(Esc(line)).Append("</text>");
            y += 20;
        }
        sb.Append(@"</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Returns the run of leading digits, so "12月" gives "12". A label that does not start with a
    /// digit is returned whole. char.IsDigit also accepts full-width digits.
    /// </summary>
    private static string TickOf(string label)
    {
        var i = 0;
        while (i < label.Length && char.IsDigit(label[i]))
        {
            i++;
        }
        return i > 0 ? label[..i] : label;
    }

    /// <summary>
    /// Cuts the text into pieces of maxChars UTF-16 characters without regard to words or
    /// punctuation. For example, 45 characters at 20 give pieces of 20, 20 and 5. Null or empty
    /// text gives no lines.
    /// </summary>
    private static IEnumerable<string> WrapJapanese(string text, int maxChars)
    {
        if (string.IsNullOrEmpty(text))
        {
            yield break;
        }
        for (var i = 0; i < text.Length; i += maxChars)
        {
            yield return text.Substring(i, Math.Min(maxChars, text.Length - i));
        }
    }

    /// <summary>
    /// Uses the invariant culture so decimals are always written with a dot, which SVG number
    /// parsing needs. It keeps at most two decimals and no trailing zeros, so 330 becomes "330",
    /// 12.5 stays "12.5" and 1/3 becomes "0.33".
    /// </summary>
    private static string F(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Null becomes an empty string. '&amp;' is replaced first so the entities produced by the
    /// later replacements are not escaped a second time.
    /// </summary>
    private static string Esc(string s) => (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    /// <summary>
    /// Cuts by UTF-16 character count and adds a single ellipsis only when the string is longer
    /// than max.
    /// </summary>
    private static string Trunc(string s, int max) => s.Length <= max ? s : s[..max] + "…";
}
