/*
 * COM-visible contract that exposes a login name and a password as read-only strings.
 */
namespace Common.Authorization
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("2E8E76CB-7EE4-4b87-8CE8-83381418CD27")]
    public interface IPrincipalCredential
	{
		string Login { get;}
		string Password { get;}
	}
}
