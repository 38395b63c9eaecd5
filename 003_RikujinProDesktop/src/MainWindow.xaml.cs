/*
 * The main window: the frame (menu, screen title, trial banner, status line) around the current
 * screen of the ShellViewModel, whose screens are DataTemplates in MainWindowScreens.xaml chosen by
 * SelectedScreen. The container builds it with the shell as DataContext. A one-second timer ticks
 * the live cockpit's and the presentation mode's session clocks while the window is open, and the
 * window makes this PC's activation request code (as --license-request does) for the activation
 * screen. SelectTab and RenderToPng serve the --render-ui mode, which draws a screen to a PNG
 * without showing the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FortuneKit.Application.Operations;
using RikujinPro.Presentation.ViewModels;

namespace RikujinPro.Desktop;

/// <summary>メインウィンドウ（画面の枠とシェルの各画面）。</summary>
public partial class MainWindow : Window
{
    private readonly ShellViewModel _shell;

    /// <summary>Ticks the session clocks once a second while the window is shown.</summary>
    private readonly DispatcherTimer _clock = new() { Interval = TimeSpan.FromSeconds(1) };

    /// <summary>
    /// A tab index asked for before the current screen was laid out; applied once its TabControl
    /// exists.
    /// </summary>
    private int? _pendingTabIndex;

    /// <summary>シェルを DataContext にしてウィンドウを組み立てる。</summary>
    public MainWindow(ShellViewModel shell, CreateManualActivationRequestUseCase createActivationRequest)
    {
        // The same request code as --license-request makes, for the activation screen.
        ActivationRequestCode = createActivationRequest.Execute(
            "PRO-LICENSE",
            System.Environment.MachineName + "|" + System.Environment.UserName).RequestCode;
        InitializeComponent();
        _shell = shell;
        DataContext = shell;
        _clock.Tick += (_, _) =>
        {
            _shell.LiveCockpit.Tick();
            _shell.PresentationMode.Tick();
        };
        Loaded += (_, _) => _clock.Start();
        Closed += (_, _) => _clock.Stop();
    }

    /// <summary>このPCの手動認証の申請コード（販売者へ送る）。</summary>
    public string ActivationRequestCode { get; }

    /// <summary>
    /// 表示中の画面のタブを選ぶ（タブのない画面では何もしない）。画面がまだ組み立てられて
    /// いなければ、組み立て後（描画時）に選ぶ。
    /// </summary>
    /// <param name="index">タブの番号（0 から）。</param>
    public void SelectTab(int index)
    {
        _pendingTabIndex = index;
        ApplyPendingTab();
    }

    /// <summary>
    /// 表示せずに現在の画面を PNG へ描画する（幅はウィンドウの幅、高さは指定値）。
    /// </summary>
    /// <param name="path">書き出す PNG のパス（フォルダーは作成する）。</param>
    /// <param name="height">描画する高さ（px）。</param>
    public void RenderToPng(string path, double height)
    {
        // The screen was just switched by setting SelectedScreen; let the dispatcher run what that
        // queued (bindings, template changes) before laying out.
        Dispatcher.Invoke(static () => { }, DispatcherPriority.Loaded);
        var root = (FrameworkElement)Content;
        var size = new Size(Width, height);
        Layout(root, size);
        if (_pendingTabIndex is not null)
        {
            ApplyPendingTab();
            Layout(root, size);
        }

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(root);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        using var stream = File.Create(path);
        encoder.Save(stream);
    }

    /// <summary>Lays the element out at the given size, applying templates and bindings.</summary>
    private static void Layout(FrameworkElement root, Size size)
    {
        root.Measure(size);
        root.Arrange(new Rect(size));
        root.UpdateLayout();
    }

    /// <summary>Selects the pending tab in the current screen's first TabControl, once it exists.</summary>
    private void ApplyPendingTab()
    {
        if (_pendingTabIndex is not { } index || FindDescendant<TabControl>(ScreenHost) is not { } tabs) return;
        if (index >= 0 && index < tabs.Items.Count) tabs.SelectedIndex = index;
        _pendingTabIndex = null;
    }

    private static T? FindDescendant<T>(DependencyObject parent) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T found) return found;
            if (FindDescendant<T>(child) is { } deeper) return deeper;
        }
        return null;
    }
}
