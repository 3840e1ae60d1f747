/*
 * Contract for a named permission category that exposes only its name.
 */
using System.Security.Principal;

namespace Common.Authorization
{
	public interface IPermissionCategory
	{
		string Name { get;}
	}
}
