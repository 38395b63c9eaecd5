/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the AI assistant's chat over the local
 * llama-server. When the host is not available, or the server fails to answer, the fixed reply
 * given at construction is returned unchanged.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.LocalAi;

/// <summary>ローカルAIによる質問応答。AIが使えないときは固定の案内文を返す。</summary>
public sealed class LocalAiChatService : ILocalAiChat
{
    private readonly LlamaServerHost _host;
    private readonly string _unavailableReply;

    /// <summary>接続先と、AIが使えないときの案内文を受け取る。</summary>
    public LocalAiChatService(LlamaServerHost host, string unavailableReply)
    {
        _host = host;
        _unavailableReply = unavailableReply;
    }

    /// <inheritdoc />
    public async Task<string> AskAsync(string systemPrompt, string question)
    {
        // IsAvailable may wait for a freshly started server, so it runs off the caller's thread.
        if (!await Task.Run(_host.IsAvailable).ConfigureAwait(false))
        {
            return _unavailableReply;
        }
        try
        {
            var answer = (await _host.CompleteChatAsync(systemPrompt, question).ConfigureAwait(false)).Trim();
            return answer.Length == 0 ? _unavailableReply : answer;
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or System.Text.Json.JsonException
                                       or KeyNotFoundException or InvalidOperationException or IndexOutOfRangeException)
        {
            return _unavailableReply;
        }
    }
}
