/*
 * COM-visible read-write pair of a byte payload and its number.
 */
namespace Common.IO
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("E94D3824-583A-4dd1-BD16-685123A08446")]
    public interface IBlock
    {
        byte[] Data { get; set; }        
        int No { get; set; }            
    }
}
