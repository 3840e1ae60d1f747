/*
 * Exposes to COM whether a System.Transactions ambient transaction exists: Current is null when
 * there is none, and otherwise a new wrapper on each call.
 */
using System.Runtime.InteropServices;
using System.Transactions;

namespace Common.Transactions
{
    [Guid("E8034547-ABCE-4050-8D68-76A797A012DB")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IAmbientTransactionQuery))]
    public class AmbientTransactionQuery : IAmbientTransactionQuery
    {
        private class AmbientTransaction : IAmbientTransaction
        {
            public object Transaction
            {
                // Reads Transaction.Current at each access rather than keeping the one seen by
                // Current, so it may differ later or on another thread.
                get { return System.Transactions.Transaction.Current; }
            }
        }

        public IAmbientTransaction Current
        {
            get
            {
                return System.Transactions.Transaction.Current == null ? null : new AmbientTransaction();
            }
        }
    }
}
