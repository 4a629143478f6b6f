using System;
using System.Threading;

namespace Torrimex.Obdatra.SingletonManagement
{
	/// <summary>
	/// Runs calls through the application's synchronization context, the GUI thread's where there
	/// is one.
	/// </summary>
	public static class SingletonApplicationContext
	{
		private static readonly SynchronizationContext _Context = SynchronizationContext.Current ?? new SynchronizationContext();

		/// <summary>
		/// Runs the delegate with the arguments through the application's context: queued when
		/// asynchronous is true, waited for when it is false.
		/// </summary>
		public static void Invoke(Delegate method, bool asynchronous, object[] args)
		{
			if (asynchronous)
			{
				_Context.Post(delegate { method.DynamicInvoke(args); }, null);
			}
			else
			{
				_Context.Send(delegate { method.DynamicInvoke(args); }, null);
			}
		}
	}
}
