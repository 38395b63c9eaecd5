/*
 * Drives the premium lecture screen. SetDocument loads a customer's chart and reading text, and
 * RefreshScript rebuilds the chapter script whenever the text or the course length changes. A
 * Stopwatch backs the elapsed-time label. It keeps running across reloads for the same customer
 * and is cleared only when the customer id changes or on request.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.Navigation;

namespace RikujinPro.Presentation.ViewModels;

public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);

/// <summary>講釈モード ViewModel（Premium 専用。本文は CockpitReadingText から分割して使う）。</summary>
public sealed partial class PresentationModeViewModel : ObservableObject
{
    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } = new[]
    {
        new PresentationThemeOption(PresentationTheme.KashikiBoard, "課式盤"),
        new PresentationThemeOption(PresentationTheme.SandenFlow, "三伝のながれ"),
        new PresentationThemeOption(PresentationTheme.SentekiBoard, "占的別の吉凶"),
        new PresentationThemeOption(PresentationTheme.ShinsatsuNenmei, "神殺と年命"),
    };

    /// <summary>
    /// Read from the builder, so the course choices always match its budget table, which here gives
    /// 30 and 60.
    /// </summary>
    public IReadOnlyList<int> CourseOptions => PresentationScriptBuilder.AvailableCourseMinutes;

    public ObservableCollection<ScriptChapter> ScriptChapters { get; } = new();

    private string _readingText = "";
    private string _customerId = "";
    private readonly Stopwatch _stopwatch = new();

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    [NotNull]
    private string? _customerName = "";

    [ObservableProperty]
    private PresentationTheme _selectedTheme = PresentationTheme.KashikiBoard;

    [ObservableProperty]
    private bool _isScriptTab;

    [ObservableProperty]
    private int _courseMinutes = 60;

    [ObservableProperty]
    private int _selectedChapterIndex;

    [ObservableProperty]
    private bool _isTimerRunning;

    [ObservableProperty]
    [NotNull]
    private string? _elapsedLabel = "00:00";

    public event Action? BackRequested;

    public void SetDocument(RikujinReadingDocument? doc, string customerId, string readingText)
    {
        // The ids are compared before _customerId is overwritten, so a new customer starts from
        // 00:00 while reloading the same customer keeps the running time.
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
            ResetTimer();

        _customerId = customerId;
        // Outside the premium edition every displayed value is cleared, but the customer id is
        // still recorded for the next comparison.
        if (!AppEdition.IsPremium)
        {
            HasChart = false;
            CustomerName = "";
            _readingText = "";
            ScriptChapters.Clear();
            SelectedChapterIndex = 0;
            return;
        }

        HasChart = doc is not null;
        CustomerName = doc?.Subject.DisplayName ?? "";
        _readingText = readingText ?? "";
        RefreshScript();
    }

    [RelayCommand]
    private void SelectTheme(PresentationTheme theme) => SelectedTheme = theme;

    [RelayCommand]
    private void SetCourseMinutes(int minutes) => CourseMinutes = minutes;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so choosing the
    /// current course does not rebuild the script.
    /// </summary>
    partial void OnCourseMinutesChanged(int value) => RefreshScript();

    [RelayCommand]
    private void ShowPresentTab() => IsScriptTab = false;

    [RelayCommand]
    private void ShowScriptTab() => IsScriptTab = true;

    [RelayCommand]
    private void SelectChapter(int index)
    {
        // Out-of-range indexes are ignored and the current selection stays.
        if (index >= 0 && index < ScriptChapters.Count)
            SelectedChapterIndex = index;
    }

    [RelayCommand]
    private void Back() => BackRequested?.Invoke();

    [RelayCommand]
    private void StartTimer()
    {
        if (_stopwatch.IsRunning)
            return;

        // Starting resumes from the accumulated time rather than from zero, because only
        // ResetTimer clears the stopwatch.
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // Stopping keeps the elapsed time, and the following Tick shows the final value.
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    public void Tick()
    {
        // A never-started or freshly reset stopwatch is skipped, which leaves the label as
        // ResetTimer set it. A stopped stopwatch that holds time still updates the label.
        if (!_stopwatch.IsRunning && _stopwatch.Elapsed == TimeSpan.Zero)
            return;

        // The cast drops fractions, so 125.9 seconds shows as 02:05.
        ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
    }

    /// <summary>
    /// Rebuilds from scratch and always returns the selection to the first chapter, since the old
    /// index may not exist in the new list.
    /// </summary>
    private void RefreshScript()
    {
        ScriptChapters.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            SelectedChapterIndex = 0;
            return;
        }

        foreach (var chapter in PresentationScriptBuilder.Build(_readingText, CourseMinutes))
            ScriptChapters.Add(chapter);

        SelectedChapterIndex = 0;
    }

    private static string FormatElapsed(int totalSeconds)
    {
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        // Hours appear only when nonzero: 3725 seconds gives 1:02:05 and 65 gives 01:05.
        return ts.Hours > 0
            ? ts.ToString(@"h\:mm\:ss")
            : ts.ToString(@"mm\:ss");
    }
}

/// <summary>レポート章の表示行（固定／設定で変更可）。</summary>
public sealed partial class ReportChapterItem : ObservableObject
{
    /// <summary>
    /// IsEnabled is the only value that can change after construction.
    /// </summary>
    public ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        // Assigning the field directly sets the starting state without raising a change
        // notification.
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public bool IsFixed { get; }
    public bool CanEdit => !IsFixed;
    /// <summary>
    /// Fixed rows are drawn at 0.6 opacity, and CanEdit reports them as not editable.
    /// </summary>
    public double RowOpacity => IsFixed ? 0.6 : 1.0;

    [ObservableProperty]
    private bool _isEnabled;
}
