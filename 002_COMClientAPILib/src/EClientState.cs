/*
 * Connection states: eDisconnected is 0 and eConnected is 1; OnClientState delivers these.
 */
namespace COMClientAPILib
{
    public enum EClientState
    {
        eDisconnected,
        eConnected
    }
}
