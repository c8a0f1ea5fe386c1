/*
 * Declares two event log kinds, with Application as 0 and System as 1.
 */
namespace TalviTo.IO
{
	#region TalviTo Event Log
	public enum NanoEventLogType { Application = 0, System }
	#endregion TalviTo Event Log
}// TalviTo.IO
