/*
 * A named role that exposes its permission rules as an untyped sequence.
 */
using System.Security.Principal;
using System.Collections;

namespace Common.Authorization
{
	public interface IRole
	{
		string Name { get;}
		IEnumerable PermissionRules { get;}
	}
}
