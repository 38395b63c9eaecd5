using FortuneKit.Domain;

namespace RikujinPro.Application.Compatibility;

/// <summary>相性占の対象者1人（フォーム入力値）。</summary>
/// <param name="DisplayName">画面表示名</param>
/// <param name="CustomerId">
/// 既存利用者を選んだ場合のみ設定する利用者ID。
/// 手入力の場合は <see langword="null"/> にする。
/// </param>
/// <param name="BirthDate">生年月日（年命の算出に使う）</param>
/// <param name="Gender">性別（年命の算出に使う）</param>
public sealed record RikujinCompatibilityPerson(
    string DisplayName,
    string? CustomerId,
    DateOnly BirthDate,
    Gender Gender)
{
    /// <summary>コア計算器の <c>Analyze</c>（isMale 引数）向けの性別表現。</summary>
    public bool IsMaleForCore => Gender != Gender.Female;
}
