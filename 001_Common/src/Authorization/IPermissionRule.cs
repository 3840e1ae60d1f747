/*
 * Pairs a permission with its category and exposes an object key for hashing.
 */
using System.Security.Principal;

namespace Common.Authorization
{
	public interface IPermissionRule
	{		
		IPermissionCategory Category { get;}
		IPermission Permission { get;}
		object HashKey { get;}
	}
}
