/*
 * Filters and orders customer candidates for a family form, then builds a family compatibility
 * table by calling the injected composer once for every unordered pair of up to six people. Each
 * person's member row comes from the first pair result that includes them. The shared chart
 * sentence comes from the first result, and each pair keeps only its link label and one note.
 */
using RikujinPro.Application.Compatibility;
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Application.Operations;

/// <summary>候補入力フォームへ入れる、家族（FortuneKit 既存顧客のローカル選択結果）。</summary>
public static class FamilyMemberSelector
{
    public sealed record Candidate(string CustomerId, string DisplayName, DateOnly BirthDate, FortuneKit.Domain.Gender Gender, DateTimeOffset UpdatedAt);

    /// <summary>家族として使えない候補（氏名空・生年月日未登録）を除き、更新日の新しい順に上限人数で返す。</summary>
    public static IReadOnlyList<Candidate> SelectRecent(IEnumerable<Candidate> customers, int count)
        => customers
            .Where(c => c.BirthDate != default && !string.IsNullOrWhiteSpace(c.DisplayName))
            .OrderByDescending(c => c.UpdatedAt).ThenBy(c => c.CustomerId, StringComparer.Ordinal)
            .Take(FamilyMatrixLimits.Clamp(count))
            .ToList();
}

/// <summary>既存の統合相性サービスを“組ごと”に再利用し、家族共通の相性課式へ束ねる。</summary>
/// <remarks><para>課式は家族全員で共通の1つ。
/// 差分（誰と誰か・年命の六合/対冲・年命支の解釈文）だけを組ごとに返す。</para></remarks>
public sealed class RikujinFamilyMatrixBuilder(IRikujinCompatibilityComposer composer)
{
    public sealed record Person(string DisplayName, string CustomerId, DateOnly BirthDate, FortuneKit.Domain.Gender Gender);

    /// <summary>2名以上（上限6名）で家族相性表を立てる。</summary>
    public Result Build(IReadOnlyList<Person> people, DateTime moment, RikujinProfile profile)
    {
        // The count check runs before the list is cut to six, so seven people pass and the seventh
        // is dropped.
        if (people.Count < FamilyMatrixLimits.MinMembers)
            throw new ArgumentException($"家族相性には{FamilyMatrixLimits.MinMembers}名以上が必要です。", nameof(people));
        people = people.Take(FamilyMatrixLimits.MaxMembers).ToList();

        var members = new FamilyMatrixMember[people.Count];
        var pairs = new List<FamilyMatrixPair>();
        string? chart = null;

        // Pairs run with a below b, so n people give n(n-1)/2 compose calls, which is 15 for six.
        // Every index appears in at least one pair, so all members and the chart are set by the
        // end, which the null-forgiving operators below rely on.
        for (var a = 0; a < people.Count; a++)
        for (var b = a + 1; b < people.Count; b++)
        {
            var doc = composer.Compose(new RikujinCompatibilityRequest(
                new RikujinCompatibilityPerson(people[a].DisplayName, people[a].CustomerId, people[a].BirthDate, people[a].Gender),
                new RikujinCompatibilityPerson(people[b].DisplayName, people[b].CustomerId, people[b].BirthDate, people[b].Gender),
                moment, profile));
            members[a] ??= ToMember(people[a], doc.PersonANenmei);
            members[b] ??= ToMember(people[b], doc.PersonBNenmei);
            chart ??= $"{moment:yyyy年M月d日 HH:mm}に立てた1つの課式（{profile.DisplayName}）に、ご家族それぞれの年命・行年を重ねて読みます。";

            // If both flags are set, 六合 wins because it is tested first.
            var link = doc.IsNenmeiLiuHe ? "六合" : doc.IsNenmeiChong ? "対冲" : "どちらでもない";
            // Only the first matching note is kept, and it is an empty string when none contains
            // the phrase.
            var detail = doc.RelationshipNotes.FirstOrDefault(n => n.Contains("二人の年命支", StringComparison.Ordinal)) ?? "";
            pairs.Add(new FamilyMatrixPair(a, b, link, detail));
        }
        return new Result(members.Select(m => m!).ToList(), pairs, chart!);
    }

    private static FamilyMatrixMember ToMember(Person p, NenmeiInfo n)
        => new(p.DisplayName, p.BirthDate, KanjiOf(n.NenmeiBranch), KanjiOf(n.KounenBranch), n.Age);

    /// <summary>
    /// The enum value indexes the twelve-character string directly, so a value outside 0 to 11
    /// throws.
    /// </summary>
    private static string KanjiOf(Branch b) => "子丑寅卯辰巳午未申酉戌亥"[(int)b].ToString();

    public sealed record Result(IReadOnlyList<FamilyMatrixMember> Members, IReadOnlyList<FamilyMatrixPair> Pairs, string SharedChartLine);
}
