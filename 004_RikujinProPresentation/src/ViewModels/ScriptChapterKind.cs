namespace RikujinPro.Presentation.ViewModels;

/// <summary>台本（お客様への答え）の章の種類。画面の章見出しの色分けに使う。</summary>
public enum ScriptChapterKind
{
    /// <summary>結論（何が動いているか）。</summary>
    Overview,

    /// <summary>きっかけ→原因→先。</summary>
    SandenKatai,

    /// <summary>読み立て。</summary>
    SentekiReading,

    /// <summary>どこに立っていて、これから何が起きやすいか。</summary>
    Summary,
}
