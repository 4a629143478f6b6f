// Replacement for the maker's toolkit exception manager, which this library cannot have: a
// published exception is reported to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Torrimex.Toolkit.ExceptionManagement
{
	public static class ExceptionManager
	{
		/// <summary>Reports the exception.</summary>
		public static void Publish(Exception exception)
		{
			Trace.TraceError(exception.ToString());
		}
	}
}
