namespace RikujinPro.Core.Services;

/// <summary>One step of the 六壬 立式 procedure.</summary>
/// <param name="Order">1-based display order</param>
/// <param name="Title">Step title (kanji)</param>
/// <param name="Detail">What to do at this step</param>
public sealed record RisshikiStep(int Order, string Title, string Detail);
