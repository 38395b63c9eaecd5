/*
 * Stand-in for the maker's kit (stubs/FortuneKit): where the local AI lives. The program ships no
 * model; when the model file and a llama.cpp llama-server executable are both present,
 * LlamaServerHost starts that server on 127.0.0.1 at the given port.
 */
namespace FortuneKit.LocalAi;

/// <summary>ローカルAI（llama-server）の設定。</summary>
/// <param name="ModelPath">モデルファイル（GGUF）のパス。</param>
/// <param name="ServerExecutablePath">llama-server 実行ファイルのパス。</param>
/// <param name="Port">127.0.0.1 上の待ち受けポート。</param>
public sealed record LocalAiOptions(string ModelPath, string ServerExecutablePath, int Port);
