using System.Threading;

namespace Torrimex.Obdatra.Common
{
	/// <summary>
	/// Stops threads without Thread.Abort, which this runtime lacks.
	/// </summary>
	public static class ThreadKiller
	{
		/// <summary>
		/// Clears the reference and interrupts the thread at its waits and sleeps until it ends: like
		/// an abort, an interrupt that the thread's code catches comes again.
		/// </summary>
		public static void Kill(ref Thread thread)
		{
			Thread killed = thread;
			thread = null;
			if (killed != null)
			{
				Thread killer = new Thread(delegate()
				{
					do
					{
						killed.Interrupt();
					}
					while (!killed.Join(100));
				});
				killer.Name = "ThreadKiller";
				killer.IsBackground = true;
				killer.Start();
			}
		}
	}
}
