namespace RikujinPro.Presentation.ViewModels;

/// <summary>
/// Cockpit 記録 1 件を UI リスト向けに解決した行。
/// 記録名が空の保存もあり得るため、表示文字列を ViewModel 層で組み立てる（層越しの Domain 型参照を避ける）。
/// </summary>
public sealed record CockpitNoteListItem(string EntryId, DateTimeOffset SavedAt, string Theme, int ElapsedSeconds, string Text, string DisplayText);
