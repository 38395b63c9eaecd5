/*
 * Defines the display themes offered in face-to-face mode with a client.
 */
namespace RikujinPro.Presentation.ViewModels;

/// <summary>対面（客前）モードの表示テーマ。</summary>
public enum PresentationTheme
{
    /// <summary>課式盤を見せる。</summary>
    KashikiBoard,

    /// <summary>初伝→中伝→末伝（三伝）の流れを見せる。</summary>
    SandenFlow,

    SentekiBoard,

    ShinsatsuNenmei,
}
