/*
 * Gathers the exceptions raised while one event is dispatched to several handlers into a single
 * exception, whose Message and StackTrace join those of every gathered exception. Exceptions are
 * added one at a time with Add. The list is written to serialization data and read back under one
 * fixed key.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Common.Exceptions
{
    [Serializable]
    public class MulticastEventDispatchException : ApplicationException
    {
        /// <summary>
        /// Key for the gathered list in SerializationInfo; GetObjectData and the serialization
        /// constructor must both use this same key.
        /// </summary>
        const string cExceptionColName = "MulticastEventDispatchException.mExceptionCol";
        private System.Collections.Generic.List<Exception> mExceptionCol;

        public MulticastEventDispatchException(string message)
            : base(message)
        {
            mExceptionCol = new System.Collections.Generic.List<Exception>();
        }

        protected MulticastEventDispatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            mExceptionCol = info.GetValue(cExceptionColName, typeof(System.Collections.Generic.List<Exception>)) as System.Collections.Generic.List<Exception>;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(cExceptionColName, mExceptionCol);
        }

        public void Add(Exception pEx)
        {
            mExceptionCol.Add(pEx);
        }

        public override string Message
        {
            get
            {
                string message = base.Message;
                foreach (Exception ex in mExceptionCol)
                {
                    // With the base message "Dispatch failed" and two added exceptions "A" and
                    // "B", the result is "Dispatch failed; A; B".
                    message += "; " + ex.Message;
                }
                return message;
            }
        }

        public override string StackTrace
        {
            get
            {
                string stack = base.StackTrace;
                foreach (Exception ex in mExceptionCol)
                {
                    stack += "; " + ex.StackTrace;
                }
                return stack;
            }
        }
    }
}
