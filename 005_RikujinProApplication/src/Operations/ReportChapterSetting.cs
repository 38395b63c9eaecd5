/*
 * Pairs a report chapter key with its enabled flag.
 */
namespace RikujinPro.Application.Operations;

public sealed record ReportChapterSetting(string Key, bool Enabled);
