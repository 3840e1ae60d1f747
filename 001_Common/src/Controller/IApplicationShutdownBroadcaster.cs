/*
 * Exposes two events, one raised before an intended shutdown and one raised while shutting down,
 * each using a parameterless delegate.
 */
namespace Common.Controller
{
	public delegate void OnApplicationIntendsToShutdown();
	public delegate void OnApplicationShuttingdown();

	public interface IApplicationShutdownBroadcaster
	{
		event OnApplicationIntendsToShutdown IntendingToShutdownEvent;
		event OnApplicationShuttingdown ShuttingdownEvent;
	}
}
