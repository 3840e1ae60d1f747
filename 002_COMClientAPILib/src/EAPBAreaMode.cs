/*
 * Anti-passback area modes, numbered 0 to 5 in order, with 0 as unknown.
 */
namespace COMClientAPILib
{
    public enum EAPBAreaMode
    {
        eAPBAreaUnknownMode,
        eAPBAreaHardMode,
        eAPBAreaSoftMode,
        eAPBAreaFailSoftMode,
        eAPBAreaTimedReEntryMode,
        eAPBAreaNoAPBMode
    }
}
