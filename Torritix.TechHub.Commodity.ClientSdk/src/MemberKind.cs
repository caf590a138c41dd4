/*
 * Accessor kinds; GetMemberKind produces only Get, Set, Add and Remove.
 */
namespace Torritix.TechHub.Commodity;

internal enum MemberKind
{
    Get = 1,
    Set,
    Add,
    Remove,
    Invoke
}
