/*
 * Backs the report studio screen, where the practitioner sets the chapter order of the two PDF
 * editions (standard and complete), switches chapters on or off and writes one custom chapter of
 * their own. The settings are read from the layout store when the view model is built, and written
 * back by Save; Reset puts the catalog's defaults back and saves them. The PDF exporter reads the
 * same store, so a saved layout applies to the next report.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RikujinPro.Application.Operations;

namespace RikujinPro.Presentation.ViewModels;

/// <summary>鑑定書スタジオ（章立て・独自章の設定）。</summary>
public sealed partial class ReportStudioViewModel : ObservableObject
{
    private readonly IReportLayoutStore _store;

    /// <summary>保存済みの設定（なければ既定）を読み込む。</summary>
    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        Apply(_store.Load() ?? ReportLayoutCatalog.CreateDefault());
    }

    /// <summary>標準鑑定書の章（表示順）。</summary>
    public ObservableCollection<ReportChapterItem> StandardChapters { get; } = new();

    /// <summary>完全鑑定書の章（表示順）。</summary>
    public ObservableCollection<ReportChapterItem> CompleteChapters { get; } = new();

    /// <summary>独自章の見出し（見出しと本文の両方があれば最後のページに入る）。</summary>
    [ObservableProperty]
    private string _customChapterTitle = "";

    /// <summary>独自章の本文。</summary>
    [ObservableProperty]
    private string _customChapterBody = "";

    [ObservableProperty]
    private string _status = "章の順番・表示と独自章を設定し、「保存」で次回のPDFから反映されます。";

    /// <summary>章を1つ上へ移す（先頭なら何もしない）。</summary>
    [RelayCommand]
    private void MoveUp(ReportChapterItem item) => Move(item, -1);

    /// <summary>章を1つ下へ移す（末尾なら何もしない）。</summary>
    [RelayCommand]
    private void MoveDown(ReportChapterItem item) => Move(item, +1);

    [RelayCommand]
    private void Save()
    {
        if (TrySave())
        {
            Status = "鑑定書の章立てを保存しました。次に作成するPDFから反映されます。";
        }
    }

    /// <summary>既定の章立て（全章を既定順で表示・独自章なし）に戻して保存する。</summary>
    [RelayCommand]
    private void Reset()
    {
        Apply(ReportLayoutCatalog.CreateDefault());
        if (TrySave())
        {
            Status = "既定の章立てに戻しました。";
        }
    }

    private bool TrySave()
    {
        try
        {
            _store.Save(new ReportLayoutSettings(
                StandardChapters.Select(c => new ReportChapterSetting(c.Key, c.IsEnabled)).ToList(),
                CompleteChapters.Select(c => new ReportChapterSetting(c.Key, c.IsEnabled)).ToList(),
                CustomChapterTitle,
                CustomChapterBody));
            return true;
        }
        catch (Exception ex)
        {
            Status = "章立ての保存に失敗しました: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Same order rule as the PDF exporter: the saved keys first, in saved order (a repeated key
    /// counts once, an unknown key is skipped), then every chapter the settings do not mention,
    /// switched on, in catalog order.
    /// </summary>
    private void Apply(ReportLayoutSettings settings)
    {
        Fill(StandardChapters, ReportLayoutCatalog.StandardChapters, settings.StandardChapters);
        Fill(CompleteChapters, ReportLayoutCatalog.CompleteChapters, settings.CompleteChapters);
        CustomChapterTitle = settings.CustomChapterTitle ?? "";
        CustomChapterBody = settings.CustomChapterBody ?? "";
    }

    private static void Fill(ObservableCollection<ReportChapterItem> target, IReadOnlyList<ReportChapterInfo> catalog, IReadOnlyList<ReportChapterSetting>? saved)
    {
        target.Clear();
        var byKey = catalog.ToDictionary(c => c.Key);
        var used = new HashSet<string>();
        foreach (var setting in saved ?? [])
        {
            if (used.Add(setting.Key) && byKey.TryGetValue(setting.Key, out var info))
            {
                target.Add(new ReportChapterItem(info.Key, info.DisplayName, info.Description, setting.Enabled));
            }
        }
        foreach (var info in catalog.Where(c => used.Add(c.Key)))
        {
            target.Add(new ReportChapterItem(info.Key, info.DisplayName, info.Description, true));
        }
    }

    private void Move(ReportChapterItem item, int step)
    {
        var list = StandardChapters.Contains(item) ? StandardChapters : CompleteChapters;
        var index = list.IndexOf(item);
        var to = index + step;
        if (index < 0 || to < 0 || to >= list.Count)
        {
            return;
        }
        list.Move(index, to);
    }
}
