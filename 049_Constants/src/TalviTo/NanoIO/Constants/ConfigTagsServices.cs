/*
 * Service list tags: ServiceCount is 0 and Service is 1.
 */
namespace TalviTo.NanoIO.Constants
{
	public enum ConfigTagsServices
	{
		ServiceCount,
		Service
	}
}
