/*
 * Stand-in for the maker's WPF kit (stubs/FortuneKit.Wpf): the WPF implementation of
 * ISaveLocationPicker, a folder dialog (Microsoft.Win32.OpenFolderDialog). The constructor
 * touches no UI, because the command-line modes resolve the shell (and so this picker) without
 * showing anything.
 */
using System.IO;
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

/// <summary>保存先フォルダーの選択ダイアログ。</summary>
public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    /// <summary>
    /// Shows the folder dialog starting at <paramref name="initialDirectory"/> (when it exists);
    /// the chosen folder, or null when the user cancels.
    /// </summary>
    /// <param name="title">ダイアログの題。</param>
    /// <param name="initialDirectory">最初に開くフォルダー。</param>
    public string? PickFolder(string title, string initialDirectory)
    {
        var dialog = new OpenFolderDialog { Title = title };
        if (!string.IsNullOrWhiteSpace(initialDirectory) && Directory.Exists(initialDirectory))
            dialog.InitialDirectory = initialDirectory;
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
