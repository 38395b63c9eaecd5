/*
 * Current solar term and the next, each with its Tokyo-time onset.
 */
namespace RikujinPro.Core.Domain;

public sealed record SolarTermInfo(
    string TermId,
    string TermName,
    DateTime OnsetJst,
    string NextTermId,
    string NextTermName,
    DateTime NextOnsetJst);
