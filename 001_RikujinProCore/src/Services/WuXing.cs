/*
 * Five-element enum, visible only inside its own assembly.
 */
namespace RikujinPro.Core.Services;

internal enum WuXing { Wood, Fire, Earth, Metal, Water }
