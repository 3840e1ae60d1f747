/*
 * COM-visible list of the three card sizes that DesfireStream.SetSmartCardType accepts.
 */
namespace Common.IO
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5569937F-DE24-40B6-A03D-E92B83D7FF7C")]
    public enum DesfireCardType
    {
        Desfire2KCard,
        Desfire4KCard,
        Desfire8KCard
    }
}
