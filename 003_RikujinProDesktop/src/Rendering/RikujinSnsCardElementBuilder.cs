/*
 * Builds one fixed-size WPF visual tree for a social-media card. The tree is a two-row grid: the
 * top row holds a template-specific panel, scaled down to fit, and the bottom row holds a brand
 * footer. Build picks the theme brushes and chooses one of three panel builders by template, but
 * only when the matching content part is present; otherwise it shows a placeholder text. Every
 * panel builder sizes its fonts and margins as fractions of the content width and the card height.
 * All text goes through one helper that enforces a minimum font size. The element is returned
 * unrendered, and the exporter measures, arranges and rasterises it.
 */
using FortuneKit.Application.Operations;
using RikujinPro.Application.Operations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RikujinPro.Desktop.Rendering;

/// <summary>
/// SNS投稿素材の1枚（FrameworkElement）を、指定サイズ（px）前提で組み立てる。
/// PNG保存（RikujinSnsCardImageExporter）で使うレイアウトの共通部品。
/// プロパティ設定済みの要素を返すのみで、レイアウトはここが持つ。
/// </summary>
public static class RikujinSnsCardElementBuilder
{
    /// <summary>
    /// Comma-separated fallback list: for each character, WPF uses the first family in the list
    /// that has a glyph for it.
    /// </summary>
    private static readonly FontFamily CardFont = new("Yu Mincho, Yu Gothic UI, Meiryo, MS Gothic");

    /// <summary>指定サイズ（px）の1枚分のFrameworkElementを組み立てる。</summary>
    public static FrameworkElement Build(
        SnsCardTemplateKind template,
        SnsCardContent content,
        SnsCardColorThemeKind theme,
        PractitionerProfile profile,
        double width,
        double height)
    {
        var (background, fg, muted, accent) = ThemeColors(theme);
        // Padding is 7% of the width on each side. For a 1080 px card that is 75.6 px, so
        // contentWidth becomes 1080 − 151.2 = 928.8.
        var pad = width * 0.07;
        var root = new Grid { Width = width, Height = height, Background = background };
        // The star row gets whatever height the Auto footer row leaves, so the footer always keeps
        // its natural height at the bottom.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The font family is an inherited attached property, so every TextBlock below picks up the
        // card font without setting it itself.
        TextElement.SetFontFamily(root, CardFont);

        var contentWidth = width - pad * 2;
        // A template matches only when its content part is non-null. A template that does not fit
        // the content falls through to the placeholder text instead of throwing.
        FrameworkElement card = template switch
        {
            SnsCardTemplateKind.TodayKatai when content.Katai is not null => BuildKatai(content.Katai, fg, muted, accent, contentWidth, height),
            SnsCardTemplateKind.TodaySanden when content.Sanden is not null => BuildSanden(content.Sanden, fg, muted, accent, contentWidth, height),
            SnsCardTemplateKind.TodayKijin when content.Kijin is not null => BuildKijin(content.Kijin, fg, muted, accent, contentWidth, height),
            _ => new TextBlock { Text = "素材の内容がありません。" },
        };
        // Fixing the width makes wrapping lines break at the content width, while the height stays
        // free so the panel's natural height can be measured.
        card.Width = contentWidth;
        // DownOnly shrinks a panel that is taller than its row uniformly but never enlarges a
        // short one, so the computed font sizes hold unless the content overflows.
        var body = new Viewbox
        {
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(pad, pad, pad, pad * 0.4),
            Child = card,
        };
        Grid.SetRow(body, 0);
        root.Children.Add(body);

        var footer = BuildFooter(profile, fg, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// Returns the background, main text, secondary text and highlight brushes. Any theme other
    /// than Navy or Kinari gets the light default.
    /// </summary>
    private static (Brush Background, Brush Foreground, Brush Muted, Brush Accent) ThemeColors(SnsCardColorThemeKind theme)
        => theme switch
        {
            SnsCardColorThemeKind.Navy => (Brush(31, 42, 48), Brushes.White, Brush(185, 196, 203), Brush(224, 184, 106)),
            SnsCardColorThemeKind.Kinari => (Brush(243, 235, 221), Brush(42, 32, 19), Brush(124, 115, 99), Brush(138, 36, 51)),
            _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128), Brush(138, 36, 51)),
        };

    private static SolidColorBrush Brush(byte r, byte g, byte b) => new(Color.FromRgb(r, g, b));

    private static FrameworkElement BuildKatai(SnsKataiCard c, Brush fg, Brush muted, Brush accent, double w, double h)
    {
        var panel = new StackPanel();
        // Here w is the content width, so at 928.8 px the date line is about 46 px high and the
        // name (0.17) about 158 px.
        panel.Children.Add(Text($"{c.Date:yyyy年M月d日}　今日の課体", w * 0.05, muted, TextAlignment.Center));
        panel.Children.Add(Text(c.KataiName, w * 0.17, accent, TextAlignment.Center, bold: true, margin: new Thickness(0, h * 0.03, 0, 0)));
        panel.Children.Add(Text($"{c.SomonName}　／　{c.GetsushoLine}", w * 0.045, fg, TextAlignment.Center, margin: new Thickness(0, h * 0.015, 0, 0)));
        panel.Children.Add(Text(c.Meaning, w * 0.042, fg, TextAlignment.Left, wrap: true, margin: new Thickness(0, h * 0.04, 0, 0)));
        // The extra note line is added only on days where IsFubi is set.
        if (c.IsFubi)
        {
            panel.Children.Add(Text("※ 四課は不備（三課化）の日です。", w * 0.034, muted, TextAlignment.Center, margin: new Thickness(0, h * 0.02, 0, 0)));
        }
        panel.Children.Add(Text($"日柱 {c.DayPillar}　正午に立てた課式（占時は午）の目安です。", w * 0.03, muted, TextAlignment.Center, margin: new Thickness(0, h * 0.03, 0, 0)));
        return panel;
    }

    private static FrameworkElement BuildSanden(SnsSandenCard c, Brush fg, Brush muted, Brush accent, double w, double h)
    {
        var panel = new StackPanel();
        panel.Children.Add(Text($"{c.Date:yyyy年M月d日}　今日の三伝", w * 0.05, muted, TextAlignment.Center));
        panel.Children.Add(Text($"課体 {c.KataiName}　日柱 {c.DayPillar}", w * 0.04, fg, TextAlignment.Center, margin: new Thickness(0, h * 0.01, 0, h * 0.02)));
        foreach (var row in c.Rows)
        {
            // Each row adds three lines: position with branch in large accent text, then Tenshou
            // and Rokushin with a suffix added only when IsKuBo is set, then the wrapped reading.
            panel.Children.Add(Text($"{row.Position}　{row.Branch}", w * 0.09, accent, TextAlignment.Left, bold: true, margin: new Thickness(0, h * 0.02, 0, 0)));
            panel.Children.Add(Text($"{row.Tenshou}・{row.Rokushin}{(row.IsKuBo ? "・旬空" : "")}", w * 0.04, fg, TextAlignment.Left, bold: true));
            panel.Children.Add(Text(row.Reading, w * 0.034, muted, TextAlignment.Left, wrap: true, margin: new Thickness(0, h * 0.004, 0, 0)));
        }
        panel.Children.Add(Text("初伝＝発端・中伝＝経過・末伝＝結末。正午に立てた課式の目安です。", w * 0.028, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, h * 0.03, 0, 0)));
        return panel;
    }

    private static FrameworkElement BuildKijin(SnsKijinCard c, Brush fg, Brush muted, Brush accent, double w, double h)
    {
        var panel = new StackPanel();
        // An empty Week selects the single-day layout built from Today. Any non-empty Week
        // switches to the table, and Today is not read there.
        if (c.Week.Count == 0)
        {
            var day = c.Today;
            panel.Children.Add(Text($"{day.Date:yyyy年M月d日}（{day.Weekday}）　今日の貴人", w * 0.05, muted, TextAlignment.Center));
            panel.Children.Add(Text($"日柱 {day.DayPillar}　月将 {day.GetsushoLine}", w * 0.045, fg, TextAlignment.Center, margin: new Thickness(0, h * 0.015, 0, 0)));
            var two = new Grid { Margin = new Thickness(0, h * 0.05, 0, 0) };
            two.ColumnDefinitions.Add(new ColumnDefinition());
            two.ColumnDefinitions.Add(new ColumnDefinition());
            AddBig(two, 0, "昼貴人", day.DayKijin, fg, muted, accent, w);
            AddBig(two, 1, "夜貴人", day.NightKijin, fg, muted, accent, w);
            panel.Children.Add(two);
            if (!string.IsNullOrWhiteSpace(day.Note))
            {
                panel.Children.Add(Text(day.Note, w * 0.034, fg, TextAlignment.Center, wrap: true, margin: new Thickness(0, h * 0.03, 0, 0)));
            }
        }
        else
        {
            panel.Children.Add(Text("今週の貴人", w * 0.07, fg, TextAlignment.Center, bold: true));
            // The range shows the dates of the first and last Week entries, taking the list order
            // as given.
            panel.Children.Add(Text($"{c.Week[0].Date:yyyy年M月d日}〜{c.Week[^1].Date:M月d日}", w * 0.04, muted, TextAlignment.Center, margin: new Thickness(0, h * 0.008, 0, h * 0.025)));
            var grid = new Grid();
            // The star widths sum to 5.7, so the date and month-general columns each get 1.5/5.7 ≈
            // 26% of the width and the other three about 16% each.
            double[] widths = [1.5, 0.9, 1.5, 0.9, 0.9];
            foreach (var col in widths)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(col, GridUnitType.Star) });
            }
            var header = new[] { "日付", "日柱", "月将", "昼貴人", "夜貴人" };
            // The headers occupy row 0, so day i goes in row i + 1.
            for (var col = 0; col < header.Length; col++)
            {
                AddCell(grid, 0, col, header[col], w * 0.03, muted, TextAlignment.Center);
            }
            for (var i = 0; i < c.Week.Count; i++)
            {
                var day = c.Week[i];
                AddCell(grid, i + 1, 0, $"{day.Date:M/d}（{day.Weekday}）", w * 0.036, fg, TextAlignment.Left);
                AddCell(grid, i + 1, 1, day.DayPillar, w * 0.04, fg, TextAlignment.Center, bold: true);
                AddCell(grid, i + 1, 2, day.GetsushoLine, w * 0.034, fg, TextAlignment.Center);
                AddCell(grid, i + 1, 3, day.DayKijin, w * 0.045, accent, TextAlignment.Center, bold: true);
                AddCell(grid, i + 1, 4, day.NightKijin, w * 0.045, accent, TextAlignment.Center, bold: true);
            }
            // Eight Auto rows cover the header plus seven day rows. Adding them after the cells
            // works because Grid resolves row indices at layout time.
            for (var r = 0; r < 8; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            panel.Children.Add(grid);
        }
        // RuleNote is shown under both the single-day and the weekly layout.
        panel.Children.Add(Text(c.RuleNote, w * 0.027, muted, TextAlignment.Center, wrap: true, margin: new Thickness(0, h * 0.03, 0, 0)));
        return panel;
    }

    /// <summary>
    /// Places a small label above a large branch text in the given column of the two-column grid.
    /// </summary>
    private static void AddBig(Grid grid, int col, string label, string branch, Brush fg, Brush muted, Brush accent, double w)
    {
        var panel = new StackPanel();
        panel.Children.Add(Text(label, w * 0.04, muted, TextAlignment.Center));
        panel.Children.Add(Text(branch, w * 0.2, accent, TextAlignment.Center, bold: true));
        Grid.SetColumn(panel, col);
        grid.Children.Add(panel);
    }

    /// <summary>
    /// Vertical margins scale with the font: a 33.4 px cell gets about 11.7 px above and below.
    /// Each day row also gets a Border in the same cell with only a bottom edge, drawn as a faint
    /// divider; the header row gets none.
    /// </summary>
    private static void AddCell(Grid table, int row, int col, string text, double size, Brush fg, TextAlignment align, bool bold = false)
    {
        var cell = Text(text, size, fg, align, bold: bold, margin: new Thickness(0, size * 0.35, 0, size * 0.35));
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, col);
        table.Children.Add(cell);
        if (row > 0)
        {
            var line = new Border { BorderBrush = fg, BorderThickness = new Thickness(0, 0, 0, 1), Opacity = 0.2 };
            Grid.SetRow(line, row);
            Grid.SetColumn(line, col);
            table.Children.Add(line);
        }
    }

    /// <summary>
    /// The footer font is a fixed 22 px rather than a fraction of the width. When the practitioner
    /// name is blank, the label is the brand alone.
    /// </summary>
    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var panel = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        // A childless Border with only a 1 px top edge draws a horizontal rule above the name.
        panel.Children.Add(new Border { BorderBrush = muted, BorderThickness = new Thickness(0, 1, 0, 0), Opacity = 0.4, Margin = new Thickness(0, 0, 0, 10) });
        var label = string.IsNullOrWhiteSpace(profile.PractitionerName)
            ? profile.Brand
            : $"{profile.Brand}　{profile.PractitionerName}";
        panel.Children.Add(Text(label, 22, fg, TextAlignment.Center, bold: true));
        return panel;
    }

    /// <summary>
    /// Font sizes are clamped to at least 10. For example, the factor 0.027 reaches that floor only
    /// for widths below about 370 px.
    /// </summary>
    private static TextBlock Text(string text, double fontSize, Brush foreground, TextAlignment alignment, bool bold = false, bool wrap = false, Thickness? margin = null)
        => new()
        {
            Text = text,
            FontSize = Math.Max(10, fontSize),
            Foreground = foreground,
            TextAlignment = alignment,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
            Margin = margin ?? new Thickness(0),
        };
}
