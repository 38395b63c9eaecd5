/*
 * Immutable records carry a family matrix print job: the request bundles members, pairs and an
 * output directory with optional profile, trial and theme settings, and the result reports the
 * written file and its counts.
 */
using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

public sealed record FamilyMatrixMember(string DisplayName, DateOnly BirthDate, string NenmeiBranch, string KounenBranch, int Age);

public sealed record FamilyMatrixPair(int IndexA, int IndexB, string Relation, string Note);

/// <summary>
/// Profile, IsTrial and DesignThemeId default to null, false and null, so callers may leave them
/// out.
/// </summary>
public sealed record FamilyMatrixPdfRequest(
    string FamilyName,
    DateTime Moment,
    string ProfileName,
    string SharedChartLine,
    IReadOnlyList<FamilyMatrixMember> Members,
    IReadOnlyList<FamilyMatrixPair> Pairs,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record FamilyMatrixPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int PairCount,
    DateTimeOffset CreatedAt,
    string Message);
