/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the gender of a customer or reading subject.
 * Unknown is the default (0), used where the gender was not given.
 */
namespace FortuneKit.Domain;

/// <summary>性別。未指定は Unknown。</summary>
public enum Gender
{
    /// <summary>不明・未指定。</summary>
    Unknown = 0,

    /// <summary>男性。</summary>
    Male,

    /// <summary>女性。</summary>
    Female,
}
