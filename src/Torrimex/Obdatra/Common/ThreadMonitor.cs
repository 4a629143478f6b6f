using System.Diagnostics;
using System.Threading;

namespace Torrimex.Obdatra.Common
{
	/// <summary>
	/// Traces the program's threads.
	/// </summary>
	public static class ThreadMonitor
	{
		/// <summary>
		/// Traces the thread's name with its managed id.
		/// </summary>
		public static void LogThreadID(Thread thread)
		{
			Trace.WriteLine(string.Format("Thread '{0}' has ID {1}", thread.Name, thread.ManagedThreadId), "ThreadMonitor");
		}
	}
}
