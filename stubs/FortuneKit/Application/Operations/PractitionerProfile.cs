/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the practitioner's branding printed on reports
 * and cards (brand name, logo, colour, seal text, disclaimer and the practitioner's own name).
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定者（屋号）のブランド情報。帳票やカードの表紙・奥付に使う。</summary>
/// <param name="Brand">屋号・ブランド名。</param>
/// <param name="LogoText">ロゴの文字。</param>
/// <param name="LogoImagePath">ロゴ画像のパス（空ならなし）。</param>
/// <param name="BrandColor">ブランド色（#RRGGBB）。</param>
/// <param name="StampText">落款（印）の文字。</param>
/// <param name="Disclaimer">免責文。</param>
/// <param name="PractitionerName">鑑定者名。</param>
public sealed record PractitionerProfile(
    string Brand,
    string LogoText,
    string LogoImagePath,
    string BrandColor,
    string StampText,
    string Disclaimer,
    string PractitionerName = "");
