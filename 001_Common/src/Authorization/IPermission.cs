/*
 * Contract for a named permission that exposes only its name.
 */
using System.Security.Principal;

namespace Common.Authorization
{
	public interface IPermission
	{
        string Name { get;}
	}
}
