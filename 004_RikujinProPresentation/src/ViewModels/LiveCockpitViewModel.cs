/*
 * Drives a live reading screen: SetDocument is the entry point, filling the summary lines from the
 * snapshot builder and reloading the note history for the given customer id. Theme changes filter
 * the stored reading text into Sections. The note commands write through the note store and then
 * reload the history. A shared Stopwatch supplies the elapsed seconds that are saved with each
 * note. Every command checks AppEdition.IsPremium first and reports each outcome, including
 * failures, through NoteStatus.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.Navigation;
using RikujinPro.Rulesets;

namespace RikujinPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット: 要約ボード・タイマー・テーマ絞り込み・鑑定中メモ＋履歴（プレミアム専用）。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private readonly ICockpitNoteStore _noteStore;
    private readonly RikujinCockpitSnapshotBuilder _snapshotBuilder;
    private readonly IConfirmationDialog? _confirmationDialog;
    /// <summary>
    /// Shared by the timer commands and SaveNoteToHistory. Only StartTimer starts it, and a stopped
    /// but unreset stopwatch still contributes its seconds to a saved note.
    /// </summary>
    private readonly Stopwatch _stopwatch = new();

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _customerName = "";

    [ObservableProperty]
    private string _summaryLine = "鑑定を実行すると要約が表示されます。";

    [ObservableProperty]
    private string _pillarsLine = "";

    [ObservableProperty]
    private string _getsushoLine = "";

    [ObservableProperty]
    private string _kataiLine = "";

    [ObservableProperty]
    private string _sandenLine = "";

    [ObservableProperty]
    private string _shinsatsuLine = "";

    [ObservableProperty]
    private string _nenmeiLine = "";

    [ObservableProperty]
    private string _nextSwitchLine = "";

    [ObservableProperty]
    private string _selectedTheme;

    [ObservableProperty]
    private string _noteText = "";

    [ObservableProperty]
    private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";

    [ObservableProperty]
    private CockpitNoteListItem? _selectedNote;

    /// <summary>
    /// An empty value means no edit is in progress. UpdateSelectedNote refuses to run until
    /// BeginEditSelectedNote fills this in.
    /// </summary>
    [ObservableProperty]
    private string _editingEntryId = "";

    [ObservableProperty]
    private bool _isTimerRunning;

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    /// <summary>
    /// Holds the raw reading text that RefreshSections splits. It stays empty outside the premium
    /// edition, so no sections appear there.
    /// </summary>
    private string _readingText = "";
    private string _customerId = "";

    public LiveCockpitViewModel(
        ICockpitNoteStore noteStore,
        RikujinCockpitSnapshotBuilder snapshotBuilder,
        IConfirmationDialog? confirmationDialog = null)
    {
        _noteStore = noteStore;
        _snapshotBuilder = snapshotBuilder;
        _confirmationDialog = confirmationDialog;
        // Labels follow ThemeFilters order, so index 0 is always "総合".
        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = [];
        NoteHistory = [];
        // Assigning the field directly skips OnSelectedThemeChanged. No refresh is needed here
        // because there is no reading text yet.
        _selectedTheme = ThemeLabels[0];
    }

    public IReadOnlyList<string> ThemeLabels { get; }

    public ObservableCollection<CockpitReadingSection> Sections { get; }

    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    public void SetDocument(RikujinReadingDocument? doc, RikujinProfile? profile, string customerId, string? readingText)
    {
        // Ordinal comparison. A different customer id discards the running timer and the draft or
        // edit state, because a later save would otherwise attach them to the new customer.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }

        _customerId = customerId;
        // A null reading text becomes "".
        _readingText = AppEdition.IsPremium ? (readingText ?? "") : "";
        HasChart = AppEdition.IsPremium && doc is not null;

        // A missing document, a missing profile or a non-premium edition clears the whole board.
        // All seven detail lines are set to "" by the chained assignment.
        if (doc is null || profile is null || !AppEdition.IsPremium)
        {
            SummaryLine = "鑑定を実行すると要約が表示されます。";
            CustomerName = "";
            PillarsLine = GetsushoLine = KataiLine = SandenLine = ShinsatsuLine = NenmeiLine = NextSwitchLine = "";
            Sections.Clear();
        }
        else
        {
            var snap = _snapshotBuilder.Build(doc, profile);
            CustomerName = doc.Subject.DisplayName;
            SummaryLine = snap.SummaryLine;
            PillarsLine = snap.PillarsLine;
            GetsushoLine = snap.GetsushoLine;
            KataiLine = snap.KataiLine;
            SandenLine = snap.SandenLine;
            ShinsatsuLine = snap.ShinsatsuLine;
            NenmeiLine = snap.NenmeiLine;
            NextSwitchLine = snap.NextSwitchLine;
            // Runs after _readingText was set above, so sections reflect the new text.
            RefreshSections();
        }

        // Runs on every call, even for the same customer, so NoteStatus is always replaced by the
        // history message.
        RefreshNoteHistory();
    }

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    /// <summary>
    /// Runs on user theme picks and also when BeginEditSelectedNote restores a note's theme.
    /// </summary>
    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
            return;

        // An unknown label yields the default tuple with null Keywords, so ?? falls back to the
        // "総合" keywords.
        var keywords = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).Keywords ?? ThemeFilters[0].Keywords;
        foreach (var (heading, body) in CockpitReadingText.Split(_readingText))
        {
            if (string.IsNullOrWhiteSpace(body))
                continue;
            // Keywords are matched as ordinal substrings of the heading. Any() adds a section at
            // most once, and sections keep the reading-text order.
            if (keywords.Any(k => heading.Contains(k, StringComparison.Ordinal)))
                Sections.Add(new CockpitReadingSection(heading, body));
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }

        try
        {
            // Newest first.
            foreach (var e in _noteStore.Load(_customerId).OrderByDescending(x => x.SavedAt))
            {
                NoteHistory.Add(new CockpitNoteListItem(
                    e.EntryId,
                    e.SavedAt,
                    e.Theme,
                    e.ElapsedSeconds,
                    e.Text,
                    $"{e.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{e.Theme}・{FormatElapsed(e.ElapsedSeconds)}）\n{e.Text}"));
            }

            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        // A repeated start is ignored, so the running state and label stay as they are.
        if (_stopwatch.IsRunning)
            return;
        _stopwatch.Start();
        IsTimerRunning = true;
        // Refreshes the label immediately, without waiting for an external Tick call.
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        // Sets "00:00" directly because Tick does nothing once elapsed time is zero.
        ElapsedLabel = FormatElapsed(0);
    }

    public void Tick()
    {
        // Leaves the label alone after a reset. Fractional seconds are truncated, so 59.9 s shows
        // "00:59".
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }

        try
        {
            // Saves the current time, the current theme, the whole stopwatch seconds, the trimmed
            // text and an id made of "N-" plus 32 hex digits.
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now,
                SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds,
                NoteText.Trim(),
                $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            // The next note's timing starts from zero.
            ResetTimer();
            RefreshNoteHistory();
            // Replaces the count message that RefreshNoteHistory just set.
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }

        EditingEntryId = SelectedNote.EntryId;
        // Changing the theme also re-filters Sections.
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }

        // Looked up in the loaded list rather than the store. SavedAt and ElapsedSeconds carry
        // over unchanged, and only the theme and text are replaced.
        var existing = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (existing is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            var entry = new CockpitNoteEntry(
                existing.SavedAt,
                SelectedTheme,
                existing.ElapsedSeconds,
                NoteText.Trim(),
                existing.EntryId);
            _noteStore.Update(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }

        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }

        // Without an injected dialog, deletion proceeds with no prompt. Cancelling returns without
        // changing the status.
        if (_confirmationDialog is not null &&
            !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
            return;

        try
        {
            // Deletes the selected note even if a different note is being edited, and the edit
            // state is cleared either way.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input clamps to zero. For example, 3725 s gives "1:02:05" and 125 s gives
        // "02:05".
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return ts.Hours > 0 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"mm\:ss");
    }

    /// <summary>
    /// The first entry also serves as the fallback filter. Each keyword is compared against section
    /// headings, not bodies.
    /// </summary>
    private static readonly (string Label, string[] Keywords)[] ThemeFilters =
    [
        ("総合", ["課式の概要", "四課", "三伝", "課体・特殊格", "占的別鑑定（総合）", "総合所見"]),
        ("求財", ["占的別鑑定（求財）", "三伝", "六親と占的の深読み", "天将と人生領域の深読み"]),
        ("疾病", ["占的別鑑定（疾病）", "三伝", "神殺", "星のガイド", "天将と人生領域の深読み"]),
        ("失物", ["占的別鑑定（失物）", "三伝", "神殺", "星のガイド"]),
        ("待人", ["占的別鑑定（待人）", "三伝", "年命", "生まれ年と巡り年の深読み"]),
        ("婚姻", ["占的別鑑定（婚姻）", "三伝", "年命", "天将と人生領域の深読み"]),
        ("出行", ["占的別鑑定（出行）", "三伝", "神殺", "星のガイド"]),
    ];
}
