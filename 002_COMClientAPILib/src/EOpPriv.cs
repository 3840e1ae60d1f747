/*
 * Privilege areas 1 to 3 for CheckPrivilege; 0 is not a member.
 */
namespace COMClientAPILib
{
    public enum EOpPriv
    {
        ePrivEvents = 1,
        ePrivAlarms,
        ePrivCommands
    }
}
