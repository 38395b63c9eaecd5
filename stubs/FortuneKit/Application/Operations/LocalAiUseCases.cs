/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the use cases of the local AI and the two
 * interfaces they rest on. Polishing returns the finished text together with a Japanese status
 * line saying which mode ran (local AI or offline finishing); the assistant returns the answer
 * text, which is a fixed notice when no AI is available on this PC.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定文の仕上げ結果。</summary>
/// <param name="Text">仕上げた鑑定文。</param>
/// <param name="Mode">どの方法で仕上げたかを示す状態表示。</param>
public sealed record PolishReadingTextResult(string Text, string Mode);

/// <summary>鑑定文を整える仕上げ役。</summary>
public interface ILocalTextPolisher
{
    /// <summary>鑑定文を整える。失敗時も例外にせず、実行した方法を Mode で返す。</summary>
    Task<PolishReadingTextResult> PolishAsync(string text);
}

/// <summary>アプリ内AIアシスタントとの対話。</summary>
public interface ILocalAiChat
{
    /// <summary>システムプロンプトの下で質問に答える。</summary>
    Task<string> AskAsync(string systemPrompt, string question);
}

/// <summary>鑑定文の自動仕上げ。</summary>
public sealed class PolishReadingTextUseCase
{
    private readonly ILocalTextPolisher _polisher;

    /// <summary>仕上げ役を受け取る。</summary>
    public PolishReadingTextUseCase(ILocalTextPolisher polisher) => _polisher = polisher;

    /// <summary>鑑定文を仕上げ、本文と状態表示を返す。</summary>
    public Task<PolishReadingTextResult> ExecuteAsync(string text) => _polisher.PolishAsync(text);
}

/// <summary>AIアシスタントへの質問。</summary>
public sealed class AskAiAssistantUseCase
{
    private readonly ILocalAiChat _chat;

    /// <summary>対話サービスを受け取る。</summary>
    public AskAiAssistantUseCase(ILocalAiChat chat) => _chat = chat;

    /// <summary>質問を送り、回答文を返す。</summary>
    public Task<string> ExecuteAsync(string systemPrompt, string question) => _chat.AskAsync(systemPrompt, question);
}
