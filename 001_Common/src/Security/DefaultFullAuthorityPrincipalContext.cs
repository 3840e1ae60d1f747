/*
 * Single shared principal context that grants everything. IsInRole is true for every role,
 * IsFullyAuthorized is true, and its identity is one fixed GenericIdentity.
 */
using System.Security.Principal;

using Common.Threading;

namespace Common.Security
{
	internal class DefaultFullAuthorityPrincipalContext : IPrincipalContext
	{
		public static IPrincipalContext GetInstance()
		{
			return sDefaultFullAuthorityPrincipalContext;
		}

		#region IPrincipal Members

		IIdentity System.Security.Principal.IPrincipal.Identity
		{
			get
			{
				return mFullAuthorityIdentity;
			}
		}

		bool System.Security.Principal.IPrincipal.IsInRole(string role)
		{
			return true;
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Returns the same instance instead of a copy; the object holds no per-caller state.
		/// </summary>
		object System.ICloneable.Clone()
		{
			return this;
		}

		#endregion

		#region IPrincipalContext Members

		bool IPrincipalContext.IsFullyAuthorized()
		{
			return true;
		}

		/// <summary>
		/// Passes this context to a new ThreadPrincipalGuard, which the caller owns and disposes.
		/// </summary>
		System.IDisposable IPrincipalContext.ConstructThreadGuard()
		{
			return new ThreadPrincipalGuard(this);
		}

		#endregion

		private static DefaultFullAuthorityPrincipalContext sDefaultFullAuthorityPrincipalContext = new DefaultFullAuthorityPrincipalContext();

		private IIdentity mFullAuthorityIdentity = new GenericIdentity("SYSTEM/FullAuthoritySystemIdentity");
	}
}
