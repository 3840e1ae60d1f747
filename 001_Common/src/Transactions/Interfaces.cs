using System.Runtime.InteropServices;
using Common.Threading;

namespace Common.Transactions
{
    /// <summary>
    /// Reports the ambient transaction to COM callers; null outside one.
    /// </summary>
    [Guid("B9A86FC0-9616-4BB8-A6BA-BEA95F40BBC2")]
    [ComVisible(true)]
    public interface IAmbientTransactionQuery
    {
        IAmbientTransaction Current { get; }
    }

    [Guid("5730B4FA-5005-48E2-8C7A-2854BF7D94EA")]
    [ComVisible(true)]
    public interface IAmbientTransaction
    {
        object Transaction { get; }
    }

    /// <summary>
    /// Lets a COM caller run inside a transaction marshalled from .NET.
    /// </summary>
    [Guid("70BD352F-B503-4AA6-B252-C7D0376C4524")]
    [ComVisible(true)]
    public interface IComSTATransactionScope
    {
        void Enter(IMarshalledTransactionScope pScope);
        void Enter();
        void Complete();
        void Exit();
    }

    /// <summary>
    /// A transaction captured on one thread to be joined on another; Current is the transaction.
    /// </summary>
    [Guid("F962DFD7-E502-4E2A-907E-B3B3C7F2BCE9")]
    [ComVisible(true)]
    public interface IMarshalledTransactionScope
    {
        object Current { get; }
    }

    internal interface IMarshalledTransactionScopeInternal
    {
        object TxSnapshot { get; }
        IPrincipalContext PrincipalContext { get; }
    }

    /// <summary>
    /// The state a thread keeps for its application transaction.
    /// </summary>
    public interface ITransactionState
    {
    }

    public interface IDependentTransactionState : ITransactionState
    {
        bool IsMarshalledDependentTransaction { get; }
    }
}
