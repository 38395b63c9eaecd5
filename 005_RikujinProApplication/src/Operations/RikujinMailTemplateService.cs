/*
 * Keeps the greeting, closing and disclaimer texts for email readings in one JSON file, falling
 * back to built-in defaults whenever the file is absent or cannot be read.
 */
using System.Text.Json;

namespace RikujinPro.Application.Operations;

public sealed record MailTemplateSet(string Greeting, string Closing, string Disclaimer)
{
    public static MailTemplateSet Default { get; } = new(
        "{customerName} 様\n\nこの度はメール鑑定にお申し込みいただき、誠にありがとうございます。\nご依頼いただきましたテーマ「{category}」について、六壬神課の課式（占う日時に立てた盤）をもとに鑑定いたしましたので、下記のとおりお届けいたします。",
        "以上、{customerName} 様の鑑定内容をお届けいたします。\nご不明な点や、さらに深掘りしたい点がございましたら、お気軽にご返信ください。",
        "※ 本鑑定は六壬神課に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は、必ず各分野の専門家へご相談ください。");
}

public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; indentation keeps
    /// the file hand-editable.
    /// </summary>
    static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    /// <summary>
    /// Any read or parse failure returns the defaults instead of throwing.
    /// </summary>
    public MailTemplateSet Load()
    {
        try
        {
            if (!File.Exists(_path)) return MailTemplateSet.Default;
            return JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options) ?? MailTemplateSet.Default;
        }
        catch { return MailTemplateSet.Default; }
    }

    public void Save(MailTemplateSet templates)
    {
        // The parent folder is created first so that a first save succeeds; the whole file is then
        // overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(templates, Options));
    }
}
