using System.Threading;

namespace Torrimex.Obdatra.Common
{
	/// <summary>
	/// Stops threads without Thread.Abort, which this runtime lacks.
	/// </summary>
	public static class ThreadKiller
	{
		/// <summary>
		/// Interrupts the thread, so that it ends at its next wait or sleep, and clears the reference.
		/// </summary>
		public static void Kill(ref Thread thread)
		{
			if (thread != null)
			{
				thread.Interrupt();
				thread = null;
			}
		}
	}
}
