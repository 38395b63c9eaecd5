/*
 * The teaching material of a lecturer kit as plain records: the walkthrough steps (a step can be
 * masked for the fill-in worksheet), the glossary questions and answers, and the multiple-choice
 * quizzes with their choices. RikujinLecturerKitContentBuilder fills them from a reading.
 */
namespace RikujinPro.Application.Operations;

/// <summary>立式手順の1段。</summary>
/// <param name="No">手順番号。</param>
/// <param name="Title">手順名。</param>
/// <param name="Rule">根拠となる規則。</param>
/// <param name="Derivation">この課式での導出。</param>
/// <param name="Result">結論。</param>
/// <param name="IsMasked">穴埋め（結論を伏せる）とするか。</param>
public sealed record LecturerKitStepDto(string No, string Title, string Rule, string Derivation, string Result, bool IsMasked);

/// <summary>用語の問答。</summary>
/// <param name="Question">問い。</param>
/// <param name="Answer">答え。</param>
public sealed record LecturerKitFaqDto(string Question, string Answer);

/// <summary>練習問題の選択肢。</summary>
/// <param name="Label">選択肢の記号（①〜④）。</param>
/// <param name="Text">選択肢の文言。</param>
/// <param name="IsCorrect">正解か。</param>
public sealed record LecturerKitQuizChoiceDto(string Label, string Text, bool IsCorrect);

/// <summary>練習問題。</summary>
/// <param name="No">問題番号。</param>
/// <param name="Question">問い。</param>
/// <param name="Choices">選択肢。</param>
/// <param name="AnswerText">正解の文言。</param>
/// <param name="Explanation">解説。</param>
public sealed record LecturerKitQuizDto(
    string No, string Question, IReadOnlyList<LecturerKitQuizChoiceDto> Choices, string AnswerText, string Explanation);
