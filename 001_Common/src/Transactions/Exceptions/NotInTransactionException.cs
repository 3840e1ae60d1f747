/*
 * An ApplicationException subtype whose constructors pass the message and inner exception straight
 * to the base class.
 */
using System;

namespace Common.Transactions.Exceptions
{
    public class NotInTransactionException : ApplicationException
    {
        public NotInTransactionException() { }
        public NotInTransactionException(string pMessage) : base(pMessage) { }
        public NotInTransactionException(string pMessage, Exception pEx) : base(pMessage, pEx) { }
    }
}
