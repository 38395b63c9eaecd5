/*
 * Limits group consultation size to two through six members, defaulting to six. Clamp pulls any
 * count into that range, so 0 becomes 2 and 9 becomes 6.
 */
namespace RikujinPro.Application.Operations;

/// <summary>6人相談モード（家族・チーム判断マトリクス）の人数の定数。人数は最大6人。</summary>
public static class FamilyMatrixLimits
{
    public const int MinMembers = 2;
    public const int MaxMembers = 6;
    public const int DefaultMembers = 6;

    /// <summary>不正値は 2〜6 に丸める。</summary>
    public static int Clamp(int count) => Math.Clamp(count, MinMembers, MaxMembers);
}
