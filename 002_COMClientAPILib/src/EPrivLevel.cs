/*
 * Levels run from 1 to 3 and are paired with EOpPriv in CheckPrivilege.
 */
namespace COMClientAPILib
{
    public enum EPrivLevel
    {
        ePrivView = 1,
        ePrivModify,
        ePrivCreate
    }
}
