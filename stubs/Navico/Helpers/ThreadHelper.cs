// Stand-in for the SimNet driver's thread helper (part of the SimNet devices' software): holds
// the watchdog settings.
namespace Navico.Helpers
{
	public static class ThreadHelper
	{
		public static int WatchdogTimeoutInMilliseconds { get; set; }
		public static bool WatchdogEnabled { get; set; }
	}
}
