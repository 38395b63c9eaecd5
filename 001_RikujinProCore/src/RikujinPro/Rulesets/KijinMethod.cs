/*
 * Two-way choice of Kijin method; Kyuho, being zero, is the default.
 */
namespace RikujinPro.Rulesets;

public enum KijinMethod { Kyuho, Shinpo }
