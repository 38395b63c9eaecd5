/*
 * Carries the input for a compatibility reading: two people, the one moment to read, and the
 * profile to read it under.
 */
using System;

using RikujinPro.Rulesets;

namespace RikujinPro.Application.Compatibility;

public sealed record RikujinCompatibilityRequest(
    RikujinCompatibilityPerson PersonA,
    RikujinCompatibilityPerson PersonB,
    DateTime MomentJst,
    RikujinProfile Profile);
