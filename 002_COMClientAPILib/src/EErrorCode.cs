/*
 * Error codes that count up by one from E_CCA_RANGE_START; all are negative, and E_CCA_NO_PRIV,
 * for example, is the start plus 7.
 */
namespace COMClientAPILib
{
    public enum EErrorCode
    {
        E_CCA_RANGE_START = -2147218432,
        E_CCA_READ_CONFIG = -2147218431,
        E_CCA_EVENT_HANDLER = -2147218430,
        E_CCA_NOT_CONNECTED = -2147218429,
        E_CCA_INVALID_TYPE = -2147218428,
        E_CCA_INVALID_CMD = -2147218427,
        E_CCA_CMD_FAILED = -2147218426,
        E_CCA_NO_PRIV = -2147218425
    }
}
