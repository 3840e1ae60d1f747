namespace Common.IO
{
    /// <summary>
    /// The card layouts MifareStream builds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("4E1FB7A2-4152-462B-81C3-4AFE5C5765C2")]
    public enum MifareCardType
    {
        Mifare1KCard,
        Mifare4KCard
    }
}
