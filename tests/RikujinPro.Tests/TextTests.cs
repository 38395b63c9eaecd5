/*
 * Tests of the Text part (006): every key the readings and the deep reading selector build resolves
 * to an entry of the embedded text master or of the premium libraries, and the generals' 吉/凶
 * marks, on which the topic scores rest, agree with PremiumLibraryIds.KichiTenshou.
 */
using RikujinPro.Text;
using RikujinPro.Text.Library;
using Xunit;

namespace RikujinPro.Tests;

/// <summary>Key coverage of RikujinTextRepository and the four premium libraries.</summary>
public sealed class TextTests
{
    private static readonly string[] Positions = ["初伝", "中伝", "末伝"];

    /// <summary>
    /// The keys RikujinReadingComposer, the guide builders and the lecturer kit build (notes §2d),
    /// read from the master embedded in the assembly.
    /// </summary>
    [Fact]
    public void RepositoryResolvesEveryKeyTheReadingsBuild()
    {
        var texts = new RikujinTextRepository();

        foreach (var id in PremiumLibraryIds.Tenshou)
        {
            Assert.Equal(PremiumLibraryIds.KichiTenshou.Contains(id) ? "吉" : "凶", texts.FindTenshou(id)?.Kikkyo);
        }
        Assert.All(PremiumLibraryIds.Katai, id => Assert.NotNull(texts.FindKatai(id)));
        Assert.NotNull(texts.FindKakukyoku("kitoutenmon"));
        Assert.All(new[] { "kubou", "ekiba", "touka", "kagai", "gousatsu" }, id => Assert.NotNull(texts.FindShinsatsu(id)));
        foreach (var position in Positions)
        {
            Assert.All("子丑寅卯辰巳午未申酉戌亥".Select(c => c.ToString()), b => Assert.NotNull(texts.FindSandenJunishi(b, position)));
            Assert.All(new[] { "兄弟", "父母", "子孫", "妻財", "官鬼" }, r => Assert.NotNull(texts.FindRokushinSanden(r, position)));
        }
        foreach (var level in new[] { "大吉", "吉", "平", "凶", "大凶" })
        {
            Assert.All(PremiumLibraryIds.Senteki, s => Assert.NotNull(texts.FindSentekiReading(s, level)));
        }
        Assert.All(
            new[] { "月将", "天地盤", "占時", "寄宮", "四課", "三伝", "貴人", "十二天将", "旬空", "課体", "年命", "行年",
                    "賊剋", "比用", "渉害", "遥剋", "昴星", "別責", "八専", "伏吟", "返吟" },
            t => Assert.NotNull(texts.FindGlossaryTerm(t)));
    }

    /// <summary>The pairs and guide keys RikujinDeepReadingSelector looks up.</summary>
    [Fact]
    public void PremiumLibrariesResolveEveryKeyTheSelectorBuilds()
    {
        foreach (var tenshou in PremiumLibraryIds.Tenshou)
        {
            Assert.All(PremiumLibraryIds.Rokushin, r => Assert.NotNull(TenshouRokushinLibrary.Find(tenshou, r)));
            Assert.All(PremiumLibraryIds.Domain, d => Assert.NotNull(TenshouDomainLibrary.Find(tenshou, d)));
        }
        foreach (var shinsatsu in PremiumLibraryIds.Shinsatsu)
        {
            Assert.All(PremiumLibraryIds.ShinsatsuContext, c => Assert.NotNull(ShinsatsuContextLibrary.Find(shinsatsu, c)));
        }
        Assert.All(new[] { "order", "hatsuyou", "junpu-gyakufu", "kubou", "fukugin-guide", "hengin-guide" },
            k => Assert.NotNull(ReadingGuideLibrary.Find(k)));
    }
}
