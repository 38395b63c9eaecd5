/*
 * Stand-in for the maker's kit (stubs/FortuneKit): lets the user choose the folder a file is saved
 * to. The desktop program registers a folder-dialog implementation.
 */
namespace FortuneKit.Presentation.Services;

/// <summary>保存先フォルダの選択。</summary>
public interface ISaveLocationPicker
{
    /// <summary>フォルダを選ばせ、そのパスを返す。取り消したときは null。</summary>
    /// <param name="title">ダイアログの題。</param>
    /// <param name="initialFolder">最初に開くフォルダ。</param>
    string? PickFolder(string title, string initialFolder);
}
