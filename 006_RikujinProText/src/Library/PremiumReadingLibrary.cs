/*
 * Gathers the reading entries of several libraries into one list, built the first time AllEntries
 * is read and reused afterwards.
 */
namespace RikujinPro.Text.Library;

/// <summary>
/// 各Libraryの本格解説をまとめる集約庫。
/// </summary>
public static class PremiumReadingLibrary
{
    /// <summary>
    /// 本格解説への導線を有効にするか。
    /// </summary>
    public static bool Enabled { get; set; } = false;

    /// <summary>
    /// Lazy's default mode runs BuildAllEntries at most once even under concurrent first reads, and
    /// caches any exception it throws.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<PremiumReadingEntry>> AllEntriesLazy =
        new(BuildAllEntries);

    /// <summary>
    /// 各Libraryの項目を、初回参照時に一度だけ集約して返す。
    /// </summary>
    public static IEnumerable<PremiumReadingEntry> AllEntries() => AllEntriesLazy.Value;

    private static IReadOnlyList<PremiumReadingEntry> BuildAllEntries()
    {
        // Entries keep the library order of these calls and are not deduplicated, so keys repeated
        // across libraries all appear.
        var list = new List<PremiumReadingEntry>();
        list.AddRange(TenshouRokushinLibrary.Entries);
        list.AddRange(KataiSentekiLibrary.Entries);
        list.AddRange(SandenBranchPositionLibrary.Entries);
        list.AddRange(RokushinSentekiLibrary.Entries);
        list.AddRange(ShinsatsuContextLibrary.Entries);
        list.AddRange(TenshouDomainLibrary.Entries);
        list.AddRange(NenmeiKounenLibrary.Entries); // key nm-*/ky-*
        list.AddRange(SomonReadingLibrary.Entries);
        list.AddRange(ReadingGuideLibrary.Entries);
        list.AddRange(CompatibilityTenshouLibrary.Entries);
        return list;
    }
}
