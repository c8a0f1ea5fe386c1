/*
 * Service states: Running is 0, Stopped is 1 and Paused is 2.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ServiceStatus
	{
		Running,
		Stopped,
		Paused
	}
}
