/*
 * Relations 0 to 2 that GetRelatives uses to pick related objects.
 */
namespace COMClientAPILib
{
    public enum ERelation
    {
        eParent,
        eChildren,
        eStatus
    }
}
