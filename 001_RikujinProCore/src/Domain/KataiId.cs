namespace RikujinPro.Core.Domain;

/// <summary>
/// <para xml:lang="ja">課体の識別子。</para>
/// <para xml:lang="en">課体 identifier.</para>
/// </summary>
/// <param name="Value">
/// <para xml:lang="ja">識別子の値。</para>
/// <para xml:lang="en">Identifier value.</para>
/// </param>
public readonly record struct KataiId(string Value);
