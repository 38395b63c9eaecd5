/*
 * Lists the premium batch kinds; Techo is the default value, zero.
 */
namespace RikujinPro.Application.Operations;

public enum PremiumBatchKind
{
    Techo,
    Diff,
    Monthly,
}
