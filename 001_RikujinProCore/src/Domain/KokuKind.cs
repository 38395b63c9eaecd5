/*
 * None is the zero default; the others tell which side overcomes.
 */
namespace RikujinPro.Core.Domain;

public enum KokuKind { None, UpperKillsLower, LowerKillsUpper }
