/*
 * Backs the premium library browser. The constructor loads entries only when AppEdition.IsPremium
 * is true, counts them and builds a category list headed by an All item. RefreshEntries rebuilds
 * the observable Entries collection whenever the category, search text or related-only flag
 * changes. SetDocument supplies the chart that decides which entries count as related.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Text.Library;

namespace RikujinPro.Presentation.ViewModels
{
    // ============================================================
    // 秘伝書ビューア（プロ版専用）
    //
    //   プロ版でないと一切読めない（一覧は空になる）。
    //
    //     ・カテゴリ絞り込み＝ライブラリ全 10 カテゴリを併記した一覧（「すべて」を最上段）。
    //     ・キーワード絞り込み＝題名と本文を対象にした部分一致（大文字小文字を無視）。
    //     ・チャートと連動して読みを出す——自分の盤に関係する項目だけに絞れる。
    //       関係する項目は RikujinDeepReadingSelector.RelatedEntries で決める。
    // ============================================================
    public sealed partial class LibraryViewerViewModel : ObservableObject
    {
        public LibraryViewerViewModel()
        {
            _allEntries = RikujinPro.Presentation.Navigation.AppEdition.IsPremium ? PremiumReadingLibrary.AllEntries().ToList() : [];
            TotalCount = _allEntries.Count;
            // Sums raw Body lengths, so entries of 1200 and 800 characters give 2000, shown with
            // N0 digit grouping.
            TotalCharCount = _allEntries.Sum(e => e.Body.Length);
            HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

            var categories = new List<LibraryCategoryItem>
            {
                new(AllCategoryKey, "すべて", TotalCount),
            };
            // Categories are grouped by ordinal comparison and sorted by position in
            // CategoryOrder. A category missing from that array sorts last, and such categories
            // keep their grouping order.
            categories.AddRange(_allEntries
                .GroupBy(e => e.Category, StringComparer.Ordinal)
                .Select(g => new LibraryCategoryItem(g.Key, g.Key, g.Count()))
                .OrderBy(c => CategoryIndex(c.Name)));
            Categories = categories;
            Entries = [];
            // Assigning the field instead of the generated property skips
            // OnSelectedCategoryChanged, so the list is built once, by the explicit call below.
            _selectedCategory = Categories[0];
            RefreshEntries();
        }

        /// <summary>全件数（タイトル行の「全N本」用）。</summary>
        public int TotalCount { get; }

        /// <summary>収録本文の総文字数（改行・書式記号を含む）。</summary>
        public int TotalCharCount { get; }

        /// <summary>見出し行の収録件数と総文字数。再計算しない。</summary>
        public string HeaderStats { get; }

        public IReadOnlyList<LibraryCategoryItem> Categories { get; }
        public ObservableCollection<PremiumReadingEntry> Entries { get; }

        /// <summary>連動に使う盤を渡す。null＝盤なし。</summary>
        public void SetDocument(RikujinReadingDocument? document)
        {
            HasChart = document is not null && RikujinPro.Presentation.Navigation.AppEdition.IsPremium;
            // A free edition treats a document like null. Otherwise the related entries become a
            // hash set for fast membership tests on each refresh.
            _relatedEntries = document is null || !RikujinPro.Presentation.Navigation.AppEdition.IsPremium
                ? null
                : RikujinDeepReadingSelector.RelatedEntries(
                    document.Chart, document.Overview.Katai.Id, document.Analysis.Nenmei).ToHashSet();
            RelatedCount = _relatedEntries?.Count ?? 0;
            // If RelatedOnly was on, turning it off triggers its own refresh before the one below.
            if (!HasChart) RelatedOnly = false;
            RefreshEntries();
        }

        /// <summary>カテゴリ絞り込み。値が変わるたびに再集計。</summary>
        [ObservableProperty] private LibraryCategoryItem _selectedCategory = default!;

        /// <summary>キーワード。空なら絞り込まない。題名と本文への部分一致（大文字小文字を無視）。</summary>
        [ObservableProperty] private string _searchText = "";

        /// <summary>一覧で選択中の項目。</summary>
        [ObservableProperty] private PremiumReadingEntry? _selectedEntry;

        /// <summary>盤があるか（プロ版かつ盤あり）。</summary>
        [ObservableProperty] private bool _hasChart;

        /// <summary>true＝盤に関係する項目だけに絞る。</summary>
        [ObservableProperty] private bool _relatedOnly;

        /// <summary>盤に関係する項目の件数。</summary>
        [ObservableProperty] private int _relatedCount;

        /// <summary>絞り込みを通った件数。</summary>
        [ObservableProperty] private int _hitCount;

        partial void OnSelectedCategoryChanged(LibraryCategoryItem value) => RefreshEntries();
        partial void OnSearchTextChanged(string value) => RefreshEntries();
        partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

        /// <summary>
        /// Applies the filters in this order: category, then related set, then keyword. The related
        /// filter is skipped while _relatedEntries is null, even if RelatedOnly is true. A search
        /// of only spaces trims to nothing and applies no keyword filter.
        /// </summary>
        private void RefreshEntries()
        {
            var keyword = SearchText?.Trim() ?? "";
            IEnumerable<PremiumReadingEntry> q = _allEntries;
            // The AllCategoryKey sentinel passes every category; any other Name must equal an
            // entry's Category exactly.
            if (SelectedCategory is { Name: var categoryName } && categoryName != AllCategoryKey)
                q = q.Where(e => e.Category == categoryName);
            if (RelatedOnly && _relatedEntries is not null) q = q.Where(e => _relatedEntries.Contains(e));
            if (keyword.Length > 0)
                q = q.Where(e => e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase)
                              || e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));
            var list = q.ToList();
            Entries.Clear();
            foreach (var e in list) Entries.Add(e);
            HitCount = list.Count;
            // 選択中の項目が絞り込みから外れたら、一覧の先頭を選ぶ。
            if (SelectedEntry is null || !list.Contains(SelectedEntry)) SelectedEntry = list.FirstOrDefault();
        }

        /// <summary>
        /// Returns the position in CategoryOrder, or int.MaxValue when absent; 課体×占的 gives 1.
        /// </summary>
        private static int CategoryIndex(string category)
        {
            int i = Array.IndexOf(CategoryOrder, category);
            return i >= 0 ? i : int.MaxValue;
        }

        /// <summary>「すべて」を指す番兵のキー。</summary>
        public const string AllCategoryKey = "__ALL__";
        private static readonly string[] CategoryOrder =
        [
            "十二天将×六親", "課体×占的", "三伝の支×位置", "六親×占的", "神殺×文脈",
            "十二天将×人生領域", "年命・行年の読み", "九宗門×読み筋", "課式の読み方手引き", "相性の天将関係",
        ];
        private readonly IReadOnlyList<PremiumReadingEntry> _allEntries;
        private HashSet<PremiumReadingEntry>? _relatedEntries;
    }

    public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);
}
