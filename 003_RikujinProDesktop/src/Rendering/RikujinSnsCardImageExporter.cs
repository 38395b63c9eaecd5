/*
 * Turns one export request into one PNG file. It creates the output directory, maps the size
 * option to pixel dimensions, has the element builder compose the card, names the file and
 * rasterises the element at 96 DPI. The result carries the path, pixel size, file length and a
 * status message.
 */
using RikujinPro.Application.Operations;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RikujinPro.Desktop.Rendering;

/// <summary>
/// SNS投稿素材をPNGにエクスポートする。SNS素材はプロプレミアム版専用で、
/// Premiumビルドでない場合は書き出さずにその旨を返す。
/// </summary>
public sealed class RikujinSnsCardImageExporter : ISnsCardImageExporter
{
    private static readonly bool IsPremiumBuild = true;

    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new SnsCardExportResult("", 0, 0, 0, "SNS投稿素材スタジオはプロプレミアム版限定の機能です。");
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var (width, height) = SizeOf(request.Size);

        var element = RikujinSnsCardElementBuilder.Build(request.Template, request.Content, request.ColorTheme, request.Profile, width, height);

        // A Kijin card counts as a weekly chart only when Week has entries. A null Kijin or Week
        // makes the ?. chain yield null, and null > 0 is false.
        var isWeekChart = request.Template == SnsCardTemplateKind.TodayKijin && request.Content.Kijin?.Week?.Count > 0;
        var fileName = SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme, isWeekChart);
        var path = Path.Combine(request.OutputDirectory, fileName);

        RenderElementToPng(element, path, width, height);

        var fileInfo = new FileInfo(path);
        return new SnsCardExportResult(path, width, height, fileInfo.Length, "SNS投稿素材を作成しました。");
    }

    /// <summary>
    /// Writes a single file from the same request: a week's content goes into one chart image, not
    /// one file per day.
    /// </summary>
    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request) => [Export(request)];

    /// <summary>
    /// Only Square is square; every other size value gets 1080×1920.
    /// </summary>
    private static (int width, int height) SizeOf(SnsCardSizeKind size) => size switch
    {
        SnsCardSizeKind.Square => (1080, 1080),
        _ => (1080, 1920),
    };

    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        // The element is never placed in a window, so layout has to be forced here; without
        // Measure and Arrange it would render with zero size.
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();
        // At 96 DPI one device-independent unit equals one pixel, so the bitmap matches the layout
        // size exactly.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        // File.Create overwrites any existing file with the same name.
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
