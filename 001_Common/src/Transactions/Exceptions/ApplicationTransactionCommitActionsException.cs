/*
 * Exceptions that bundle several failures from transaction commit actions, with one type for
 * pre-commit and one for post-commit. The abstract base keeps the list of failures. It writes the
 * list into serialization data under a fixed key, reads it back in the protected constructor, and
 * overrides ToString to list the inner exceptions. The two concrete types only forward their
 * constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Common.Transactions.Exceptions
{
	[Serializable]
	public abstract class ApplicationTransactionCommitActionsException : ApplicationException
	{
		private const String cExceptionsKey = "ApplicationTransactionCommitActionsException.Exceptions";


		public ApplicationTransactionCommitActionsException(IList<Exception> pExceptions) : base()
		{
			this.mExceptions = pExceptions;
		}

		public ApplicationTransactionCommitActionsException(String pMessage, IList<Exception> pExceptions) : base(pMessage)
		{
			this.mExceptions = pExceptions;
		}

		protected ApplicationTransactionCommitActionsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The as cast yields null if the stored value is not an IList<Exception>; ToString
			// then falls back to the base.
			this.mExceptions = info.GetValue(cExceptionsKey, typeof(IList<Exception>)) as IList<Exception>;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(cExceptionsKey, this.mExceptions);
		}
	
		/// <summary>
		/// Joins the ToString of each inner exception with CRLF, so two exceptions give A, CRLF, B.
		/// This exception's own message is not included. A null or empty list uses base.ToString().
		/// </summary>
		public override string ToString()
		{
			if(this.mExceptions == null || this.mExceptions.Count <= 0)
			{
				return base.ToString();
			}
			else
			{
				String lString = String.Empty;

				foreach(Exception eEx in this.mExceptions)
				{
					if(lString.Length > 0)
					{
						lString += "\r\n";
					}
					lString += eEx.ToString();
				}

				return lString;
			}
		}

		private IList<Exception> mExceptions;
	}

	[Serializable]
	public class ApplicationTransactionPostCommitActionsException : ApplicationTransactionCommitActionsException
	{
		public ApplicationTransactionPostCommitActionsException(IList<Exception> pExceptions) : base(pExceptions)
		{
		}

		public ApplicationTransactionPostCommitActionsException(String pMessage, IList<Exception> pExceptions) : base(pMessage, pExceptions)
		{
		}

		/// <summary>
		/// Needed so that serialized instances can be rebuilt; the base constructor restores the
		/// list.
		/// </summary>
		protected ApplicationTransactionPostCommitActionsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class ApplicationTransactionPreCommitActionsException : ApplicationTransactionCommitActionsException
	{
		public ApplicationTransactionPreCommitActionsException(IList<Exception> pExceptions) : base(pExceptions)
		{
		}

		public ApplicationTransactionPreCommitActionsException(String pMessage, IList<Exception> pExceptions) : base(pMessage, pExceptions)
		{
		}

		protected ApplicationTransactionPreCommitActionsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
