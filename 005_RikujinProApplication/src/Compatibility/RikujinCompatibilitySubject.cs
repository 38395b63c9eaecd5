namespace RikujinPro.Application.Compatibility;

/// <summary>相性占において、計算の起点となる入力一式。</summary>
/// <param name="PersonA">対象者1人目</param>
/// <param name="PersonB">対象者2人目</param>
/// <param name="MomentJst">課式の基準日時（JST）。共通天地盤の起式に使う。</param>
/// <param name="ProfileId">相性占に使う流派プロファイル（<c>RikujinProfile.Id</c>）。</param>
public sealed record RikujinCompatibilitySubject(
    RikujinCompatibilityPerson PersonA,
    RikujinCompatibilityPerson PersonB,
    DateTime MomentJst,
    string ProfileId)
{
    /// <summary>入力一式から決定論的に作る派生キー。</summary>
    public string SubjectKey =>
        $"{PersonA.CustomerId ?? "-"}:{PersonA.DisplayName}|{PersonB.CustomerId ?? "-"}:{PersonB.DisplayName}|{MomentJst:O}|{ProfileId}";
}
