/*
 * Stand-in for the maker's WPF kit (stubs/FortuneKit.Wpf): the WPF implementation of
 * IConfirmationDialog, a Yes/No message box. The constructor touches no UI, because the
 * command-line modes resolve the shell (and so this dialog) without showing anything.
 */
using System.Windows;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Wpf.Services;

/// <summary>はい／いいえの確認ダイアログ（MessageBox）。</summary>
public sealed class WpfConfirmationDialog : IConfirmationDialog
{
    /// <summary>Shows a Yes/No message box; true when the user answers Yes.</summary>
    /// <param name="title">ダイアログの題。</param>
    /// <param name="message">確認する内容。</param>
    public bool Confirm(string title, string message)
        => MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
           == MessageBoxResult.Yes;
}
