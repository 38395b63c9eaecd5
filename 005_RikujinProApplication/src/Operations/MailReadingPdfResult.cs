/*
 * Immutable record reporting a written PDF's path, bytes, pages, characters, time and message.
 */
using System;

namespace RikujinPro.Application.Operations;

public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message);
