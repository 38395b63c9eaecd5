/*
 * Stand-in for the maker's kit (stubs/FortuneKit): one message of the in-app AI assistant's
 * conversation — the user's question, an answer, or the welcome text shown first.
 */
namespace FortuneKit.Presentation.Models;

/// <summary>AIアシスタントの会話の1件。</summary>
/// <param name="Text">本文。</param>
/// <param name="IsUser">利用者の発言なら true。</param>
/// <param name="IsWelcome">最初に出す案内文なら true。</param>
public sealed record ChatMessage(string Text, bool IsUser, bool IsWelcome = false);
