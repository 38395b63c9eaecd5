namespace RikujinPro.Text.Library;

/// <summary>
/// 本格解説の1項目。
/// </summary>
/// <param name="Category">ガイドの章（例: 「年命・行年の読み」）</param>
/// <param name="Key">項目のキー（例: "nm-ne"）</param>
/// <param name="Title">項目のタイトル</param>
/// <param name="Body">本格解説の本文</param>
public sealed record PremiumReadingEntry(
    string Category,
    string Key,
    string Title,
    string Body
);
