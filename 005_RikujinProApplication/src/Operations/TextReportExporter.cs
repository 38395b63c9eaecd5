/*
 * Turns one export request into a customer report as plain text or as RTF. Both builders write the
 * same sections in the same order: a header with the customer, theme, style name and creation
 * time; the reading text; table rows filtered and ordered by
 * TextReportSections.RelevantSummaryGroups; and an empty message slot for the practitioner. The
 * shared headings and group list in TextReportSections keep the two formats in step.
 * TextReportExportResult describes a written file by its path, size, time and message.
 * TextReportExporter writes the built text to a .txt or .rtf file and returns that result.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;

namespace RikujinPro.Application.Operations;

/// <summary>テキスト／RTF 出力の要求</summary>
/// <param name="CustomerName">顧客名</param>
/// <param name="Theme">見立ての主題</param>
/// <param name="RuleSetName">「流派: …」欄に印字する表示名</param>
/// <param name="ReadingText">鑑定文本文</param>
/// <param name="SummaryLines">鑑定結果一覧。表データセクションに該当グループの行が載る</param>
/// <param name="OutputDirectory">出力先フォルダ</param>
/// <param name="Format">出力形式</param>
/// <param name="Profile">鑑定士プロフィール</param>
public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile = null);

/// <summary>テキスト／RTF 出力の結果</summary>
public sealed record TextReportExportResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// 保存テキスト（.txt／.rtf）へ出力する「セクション」の定義。
/// テキスト出力・RTF 出力で同じセクション群を使う。
/// </summary>
public static class TextReportSections
{
    /// <summary>鑑定文の直後に置く、主要課式の表データを含むセクション見出し</summary>
    public const string TableHeading = "■主要表データ（課式概要・四課・三伝・神殺・年命行年）";

    /// <summary>表データの後に置く「鑑定士ご自身の言葉で編集・加筆するための枠」の見出し</summary>
    public const string MessagePlaceholderHeading = "■鑑定士からのメッセージ";

    /// <summary>枠の下に出す編集指示の案内文</summary>
    public const string MessagePlaceholderBody = "（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）";

    /// <summary>表データセクションに含める <see cref="ReadingLineDto.Group"/> の一覧</summary>
    public static readonly IReadOnlyList<string> RelevantSummaryGroups = ["課式概要", "四課", "三伝", "神殺", "年命行年"];
}

/// <summary>プレーンテキスト（.txt）の組み立て。</summary>
public static class PlainTextReportBuilder
{
    private const string HeadingRule = "────────────────────────────";

    public static string Build(TextReportExportRequest request, DateTime? now = null)
    {
        // Passing a value for now fixes the timestamp, for example to get repeatable output.
        // Without it, local time is used.
        var created = now ?? DateTime.Now;
        var sb = new StringBuilder();

        void Heading(string text)
        {
            sb.AppendLine(text);
            sb.AppendLine(HeadingRule);
        }

        Heading($"{request.CustomerName} 様　鑑定書（{request.Theme}）");
        sb.AppendLine($"流派: {request.RuleSetName}");
        sb.AppendLine($"作成日時: {created:yyyy年M月d日 HH:mm}");
        sb.AppendLine();

        Heading("■鑑定文");
        // Trim removes only leading and trailing whitespace. Line breaks inside the text are kept
        // as they are.
        sb.AppendLine(request.ReadingText.Trim());
        sb.AppendLine();

        // 表データ：鑑定文の直後に、主要課式（課式概要〜年命行年）だけを掲載する
        Heading(TextReportSections.TableHeading);
        // Groups print in the fixed order of RelevantSummaryGroups, not in input order. Lines
        // whose Group is not in that list never appear, and a group with no rows gets no heading.
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            var rows = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (rows.Count == 0) continue;

            sb.AppendLine($"【{group}】");
            foreach (var r in rows)
            {
                // The note is added in full-width parentheses only when it is not blank. For
                // example, Label "初伝", Value "子" and a blank Note give "・初伝：子".
                var note = string.IsNullOrWhiteSpace(r.Note) ? "" : $"（{r.Note}）";
                sb.AppendLine($"・{r.Label}：{r.Value}{note}");
            }
            sb.AppendLine();
        }

        Heading(TextReportSections.MessagePlaceholderHeading);
        sb.AppendLine(TextReportSections.MessagePlaceholderBody);
        sb.AppendLine();

        return sb.ToString();
    }
}

/// <summary>リッチテキスト（.rtf）の組み立て。\ansicpg932 を指定し、非 ASCII 文字は \uN? でエスケープする。</summary>
public static class RtfReportBuilder
{
    public static string Build(TextReportExportRequest request, DateTime? now = null)
    {
        var created = now ?? DateTime.Now;
        var sb = new StringBuilder();

        // Each paragraph is escaped and then closed with \par. The CRLF after it only makes the
        // source readable, since RTF readers ignore raw line breaks.
        void ParPlain(string raw) => sb.Append(EscapeRtfText(raw)).Append(@"\par").Append("\r\n");

        // The braces keep the Gothic font and size 28 half-points (14 pt) inside this group, so
        // the text after it goes back to the body style.
        void ParHeading(string raw) => sb.Append(@"{\f1\fs28\b ").Append(EscapeRtfText(raw)).Append(@"\b0\par}").Append("\r\n");

        // 鑑定文中の【…】で始まる行は小見出し扱いで太字にする
        void ParBody(string raw)
        {
            // Only the very first character is checked, so a line that begins with a space before
            // "【" stays plain.
            if (raw.StartsWith('【'))
            {
                sb.Append(@"{\f1\b ").Append(EscapeRtfText(raw)).Append(@"\b0\par}").Append("\r\n");
                return;
            }
            sb.Append(EscapeRtfText(raw)).Append(@"\par").Append("\r\n");
        }

        // ヘッダ：\ansicpg932 と日本語フォント（明朝／ゴシック）を指定する
        sb.Append(@"{\rtf1\ansi\ansicpg932\deff0\deflang1041\uc1").Append("\r\n");
        // Font f0 is Mincho for body text and f1 is Gothic for headings. Both use charset 128.
        sb.Append(@"{\fonttbl{\f0\fnil\fcharset128\fprq2 MS Mincho;}{\f1\fnil\fcharset128\fprq2 MS Gothic;}}").Append("\r\n");
        sb.Append(@"{\info{\title ").Append(EscapeRtfText(request.CustomerName + "様 鑑定書")).Append(@"}}").Append("\r\n");
        // Sets the body default to f0 at 20 half-points (10 pt).
        sb.Append(@"\pard\plain\f0\fs20").Append("\r\n");

        ParHeading($"{request.CustomerName} 様　鑑定書（{request.Theme}）");
        ParPlain($"流派: {request.RuleSetName}");
        ParPlain($"作成日時: {created:yyyy年M月d日 HH:mm}");
        sb.Append(@"\par").Append("\r\n");

        ParHeading("■鑑定文");
        // CRLF is folded to LF before splitting, so each line becomes one paragraph. Empty lines
        // become empty paragraphs, which keeps the blank lines between passages.
        foreach (var lineRaw in request.ReadingText.Replace("\r\n", "\n").Split('\n'))
        {
            ParBody(lineRaw);
        }
        sb.Append(@"\par").Append("\r\n");

        // 表データ：鑑定文の直後に、主要課式（課式概要〜年命行年）だけを掲載する
        ParHeading(TextReportSections.TableHeading);
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            var rows = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (rows.Count == 0) continue;

            sb.Append(@"{\f1\b ").Append(EscapeRtfText($"【{group}】")).Append(@"\b0\par}").Append("\r\n");
            foreach (var r in rows)
            {
                var note = string.IsNullOrWhiteSpace(r.Note) ? "" : $"（{r.Note}）";
                ParPlain($"・{r.Label}：{r.Value}{note}");
            }
            sb.Append(@"\par").Append("\r\n");
        }

        ParHeading(TextReportSections.MessagePlaceholderHeading);
        ParPlain(TextReportSections.MessagePlaceholderBody);
        sb.Append(@"\par").Append("\r\n");

        // Closes the outer group opened by "{\rtf1". Without it the document is malformed.
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>RTF 向けのエスケープ。改行は呼び出し側（Build）で \par に分割して渡す前提でここでは除去する。</summary>
    public static string EscapeRtfText(string text)
    {
        // The extra 8 is only a starting capacity. Escapes still grow the builder as needed.
        var sb = new StringBuilder(text.Length + 8);
        foreach (var ch in text)
        {
            switch (ch)
            {
                case '\r':
                case '\n':
                    break; // 改行は \par を別途挿入する設計のため除去
                case '\\':
                    sb.Append(@"\\");
                    break;
                case '{':
                    sb.Append(@"\{");
                    break;
                case '}':
                    sb.Append(@"\}");
                    break;
                case '\t':
                    // The trailing space ends the \tab control word so that the next character is
                    // not read as part of it.
                    sb.Append(@"\tab ");
                    break;
                default:
                    if (ch >= 0x20 && ch < 0x7F)
                    {
                        // 印字可能な ASCII はそのまま
                        sb.Append(ch);
                    }
                    else
                    {
                        // 非 ASCII（日本語等）は符号付き数値参照 \uN? に変換する
                        // RTF の \u は 16bit 符号付き整数
                        var signed = ch > 0x7FFF ? ch - 0x10000 : ch;
                        sb.Append(@"\u").Append(signed.ToString(CultureInfo.InvariantCulture)).Append('?');
                    }
                    break;
            }
        }
        return sb.ToString();
    }
}

/// <summary>鑑定書をテキスト（.txt）またはリッチテキスト（.rtf）のファイルへ書き出す。</summary>
public sealed class TextReportExporter : ITextReportExporter
{
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        // One clock reading serves the header's creation time and the file name.
        var now = DateTime.Now;
        var isRtf = request.Format == TextReportFormat.Rtf;
        var content = isRtf ? RtfReportBuilder.Build(request, now) : PlainTextReportBuilder.Build(request, now);

        Directory.CreateDirectory(request.OutputDirectory);
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{request.Theme}_{now:yyyyMMdd_HHmmss}{(isRtf ? ".rtf" : ".txt")}");
        var path = Path.Combine(request.OutputDirectory, fileName);
        // The RTF text is pure ASCII (every other character is escaped), so it is written without a
        // byte order mark, which RTF readers would not expect; the .txt gets UTF-8 with a BOM.
        File.WriteAllText(path, content, isRtf ? new UTF8Encoding(false) : new UTF8Encoding(true));

        return new TextReportExportResult(
            path,
            new FileInfo(path).Length,
            DateTimeOffset.Now,
            isRtf ? "鑑定書をRTFファイルに書き出しました。" : "鑑定書をテキストファイルに書き出しました。");
    }
}
