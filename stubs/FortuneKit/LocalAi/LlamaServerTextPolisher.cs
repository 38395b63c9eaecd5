/*
 * Stand-in for the maker's kit (stubs/FortuneKit): reading-text finishing through the local
 * llama-server. The editing instruction goes as the system message and the text as the user
 * message. When the host is not available, or the server fails or answers nothing, the fallback
 * polisher runs instead; the Mode line of the result says which of the two ran.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>ローカルAIで鑑定文を仕上げ、使えないときは代わりの仕上げ役に任せる。</summary>
public sealed class LlamaServerTextPolisher : ILocalTextPolisher
{
    private const string AiModeLine = "AI仕上げ：このPC内のAIで鑑定文を整えました。内容をご確認ください。";
    private const string FailedModeLine = "AIが応答しなかったため、オフラインで仕上げました（AI未使用）。";

    private readonly LlamaServerHost _host;
    private readonly string _instruction;
    private readonly ILocalTextPolisher _fallback;

    /// <summary>接続先、編集の指示文、代わりの仕上げ役を受け取る。</summary>
    public LlamaServerTextPolisher(LlamaServerHost host, string instruction, ILocalTextPolisher fallback)
    {
        _host = host;
        _instruction = instruction;
        _fallback = fallback;
    }

    /// <inheritdoc />
    public async Task<PolishReadingTextResult> PolishAsync(string text)
    {
        // IsAvailable may wait for a freshly started server, so it runs off the caller's thread.
        if (!await Task.Run(_host.IsAvailable).ConfigureAwait(false))
        {
            return await _fallback.PolishAsync(text).ConfigureAwait(false);
        }
        try
        {
            var polished = (await _host.CompleteChatAsync(_instruction, text).ConfigureAwait(false)).Trim();
            if (polished.Length > 0)
            {
                return new PolishReadingTextResult(polished, AiModeLine);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or System.Text.Json.JsonException
                                       or KeyNotFoundException or InvalidOperationException or IndexOutOfRangeException)
        {
            // Falls through to the offline finishing below.
        }
        var offline = await _fallback.PolishAsync(text).ConfigureAwait(false);
        return offline with { Mode = FailedModeLine };
    }
}
