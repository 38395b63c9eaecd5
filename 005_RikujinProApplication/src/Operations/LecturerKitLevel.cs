/*
 * Lists the lecturer kit levels; Beginner is the default value.
 */
namespace RikujinPro.Application.Operations;

public enum LecturerKitLevel
{
    Beginner,
    Intermediate,
}
