/*
 * Immutable outcome of writing a handout file: where, how large, and its page and masked-cell
 * counts.
 */
namespace RikujinPro.Application.Operations;

public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCellCount,
    DateTimeOffset CreatedAt,
    string Message);
