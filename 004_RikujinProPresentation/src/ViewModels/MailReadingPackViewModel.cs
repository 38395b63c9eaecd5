/*
 * Turns a finished reading into an email draft and a PDF on a premium-only screen. SetDocument
 * records the current customer and subject and clears any draft made for someone else.
 * GenerateDraft fetches reading text through the injected provider and builds a draft near the
 * target length. ExportPdf fills the saved templates with the addressee and category and passes
 * everything to the exporter. Templates are read from the store once, at construction, and are
 * written back only by SaveTemplates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using RikujinPro.Application.Operations;
using RikujinPro.Application.Readings;
using RikujinPro.Presentation.Navigation;

namespace RikujinPro.Presentation.ViewModels;

/// <summary>
/// メール鑑定パックの ViewModel。鑑定済みの四分格から、
/// カテゴリ・目標字数に応じたメール文ドラフトを生成する。
/// 出力は常に要確認の下書き（断定しない・生成AIを使わない）。
/// </summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    /// <summary>
    /// Called with the selected category's SentekiId; a blank or whitespace result is treated as no
    /// reading being available.
    /// </summary>
    private readonly Func<string, string> _readingTextProvider;
    private readonly IMailTemplateStore _templateStore;
    private readonly IMailReadingPdfExporter _pdfExporter;
    private readonly IPractitionerProfileStore _profileStore;
    private bool _hasDocument;
    private string _customerId = "";
    private string _currentSubjectName = "";
    /// <summary>
    /// The subject name the current DraftText was built for; SetDocument compares it with the
    /// incoming subject to decide whether the draft is stale.
    /// </summary>
    private string _draftSubjectName = "";
    /// <summary>The category the current DraftText was built for; ExportPdf labels the PDF with it.</summary>
    private string _draftCategoryId = "";

    public MailReadingPackViewModel(Func<string, string> readingTextProvider, IMailTemplateStore templateStore, IMailReadingPdfExporter pdfExporter, IPractitionerProfileStore profileStore)
    {
        _readingTextProvider = readingTextProvider;
        _templateStore = templateStore;
        _pdfExporter = pdfExporter;
        _profileStore = profileStore;
        // Templates are loaded only here, so the editable fields start from whatever the store
        // held when the view model was created.
        var t = _templateStore.Load();
        _greetingTemplate = t.Greeting;
        _closingTemplate = t.Closing;
        _disclaimerTemplate = t.Disclaimer;
    }

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;

    /// <summary>目標字数の選択肢（600〜2400字を余裕を持ってカバー）。</summary>
    public IReadOnlyList<int> TargetCharOptions { get; } = new[] { 800, 1200, 1600, 2000, 2500, 3000 };

    /// <summary>
    /// Taking the first entry as the default requires Categories to be non-empty when the view
    /// model is constructed.
    /// </summary>
    [ObservableProperty] private string _selectedCategoryId = MailDraftBuilder.Categories[0].Id;
    [ObservableProperty] private int _targetChars = 1600;
    [ObservableProperty] private string _addressee = "";
    [ObservableProperty] private string _draftText = "";
    [ObservableProperty] private int _charCount;
    [ObservableProperty] private string _status = "対象者を選び、鑑定を実行してから「ドラフトを生成」を押してください。";

    public bool HasChart => _hasDocument;

    public void SetDocument(RikujinReadingDocument? doc, string customerId)
    {
        // The non-premium path clears the draft and hides the chart but leaves the stored customer
        // id and subject name untouched.
        if (!RikujinPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            _hasDocument = false;
            DraftText = "";
            CharCount = 0;
            OnPropertyChanged(nameof(HasChart));
            return;
        }
        // 対象者（または鑑定日）が切り替わったら、生成済みの本文は前の対象者のもの。混ざるとPDFに別の対象者の本文が出るため、落とす。
        var subjectName = doc?.Subject.DisplayName ?? "";
        // A draft is dropped if either the customer id or the subject name changed; for example, a
        // draft made for customer A is cleared when B is loaded, while reloading A with the same
        // name keeps it.
        if ((!string.Equals(_customerId, customerId, StringComparison.Ordinal) ||
             !string.Equals(_draftSubjectName, subjectName, StringComparison.Ordinal)) &&
            !string.IsNullOrEmpty(DraftText))
        {
            DraftText = "";
            CharCount = 0;
            Status = "対象者が切り替わりました。「ドラフトを生成」を押してから出力してください。";
        }
        _customerId = customerId;
        _currentSubjectName = subjectName;
        _hasDocument = AppEdition.IsPremium && doc != null;
        OnPropertyChanged(nameof(HasChart));
        // A null document leaves Addressee as it was.
        if (doc == null) return;
        // 宛名は鑑定対象者の名前を初期値にする。ただし担当者が編集するまでは、対象者を切り替えた時に前の人の名前へ戻す。
        if (string.IsNullOrWhiteSpace(Addressee) || Addressee == _autoFilledAddressee)
        {
            Addressee = doc.Subject.DisplayName;
            _autoFilledAddressee = doc.Subject.DisplayName;
        }
    }

    /// <summary>
    /// The last name written into Addressee automatically; while Addressee still equals it, the
    /// user has not edited it, so switching subject replaces it, but a typed name survives.
    /// </summary>
    private string _autoFilledAddressee = "";

    [RelayCommand]
    private void GenerateDraft()
    {
        if (!AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        if (!_hasDocument)
        {
            Status = "鑑定実行後にドラフトを生成できます。";
            return;
        }
        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        try
        {
            var readingText = _readingTextProvider(category.SentekiId);
            if (string.IsNullOrWhiteSpace(readingText))
            {
                Status = "鑑定文を取得できませんでした。鑑定実行後にもう一度お試しください。";
                return;
            }
            // The builder returns the text, its count, inclusive lower and upper bounds and the
            // headings used, which together feed the status message.
            var result = MailDraftBuilder.Build(readingText, category.Id, TargetChars);
            DraftText = result.Text;
            CharCount = result.CharCount;
            // Set only after a successful build, so a failed or empty attempt keeps the previous
            // subject link.
            _draftSubjectName = _currentSubjectName;
            _draftCategoryId = category.Id;
            var inRange = result.CharCount >= result.LowerBound && result.CharCount <= result.UpperBound;
            Status = $"「{category.Label}」のドラフトを生成しました（本文 {result.CharCount}字・目標 {TargetChars}字の{(inRange ? "範囲内" : "範囲外")}・節 {result.UsedHeadings.Count}件）。";
        }
        catch (Exception ex)
        {
            Status = "ドラフトの生成に失敗しました: " + ex.Message;
        }
    }

    [ObservableProperty] private string _greetingTemplate;
    [ObservableProperty] private string _closingTemplate;
    [ObservableProperty] private string _disclaimerTemplate;
    [ObservableProperty] private string? _templateStatus;

    [RelayCommand]
    private void SaveTemplates()
    {
        if (!RikujinPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            TemplateStatus = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        // Exceptions from the store are not caught here, so TemplateStatus keeps its previous text
        // if saving throws.
        _templateStore.Save(new MailTemplateSet(GreetingTemplate, ClosingTemplate, DisclaimerTemplate));
        TemplateStatus = "定型文テンプレートを保存しました。次回以降のドラフト生成から使えます。";
    }

    [RelayCommand]
    private void ExportPdf()
    {
        if (!RikujinPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            Status = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(DraftText))
        {
            Status = "先に「ドラフトを生成」してください。";
            return;
        }
        var category = MailDraftBuilder.ResolveCategory(_draftCategoryId);
        // A blank addressee falls back to a generic honorific; otherwise surrounding whitespace is
        // trimmed before substitution.
        var name = string.IsNullOrWhiteSpace(Addressee) ? "お客様" : Addressee.Trim();
        // Placeholders are replaced literally and null templates become empty; for example,
        // "{customerName}様" with name X becomes "X様".
        string Fill(string t) => (t ?? "").Replace("{customerName}", name).Replace("{category}", category.Label);
        try
        {
            // The path points to a fixed subfolder under the user's Documents folder.
            var output = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RikujinPro", "Exports", "メール鑑定パック");
            // 出力時点で保存済みの実体情報を埋める（表紙／凡例／免責事項）。未登録で出力する時は
            // 空欄＋案内にするための既定値を入れない。
            var profile = _profileStore.Load();
            var r = _pdfExporter.Export(new MailReadingPdfRequest(name, category.Label, TargetChars, DraftText,
                Fill(GreetingTemplate), Fill(ClosingTemplate), Fill(DisclaimerTemplate), output, profile, false));
            Status = r.Message + "\n" + r.OutputPath;
        }
        catch (Exception ex)
        {
            Status = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }
}
