/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the yes/no question a view model asks before
 * something that cannot be undone. The desktop program registers a message-box implementation.
 */
namespace FortuneKit.Presentation.Services;

/// <summary>確認ダイアログ。</summary>
public interface IConfirmationDialog
{
    /// <summary>確認を求め、「はい」なら true を返す。</summary>
    /// <param name="title">ダイアログの題。</param>
    /// <param name="message">確認する内容。</param>
    bool Confirm(string title, string message);
}
