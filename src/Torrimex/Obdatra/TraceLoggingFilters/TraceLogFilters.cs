/*
 * Holds one shared TraceLogFilter for each area that traces, named after that area and starting at
 * TraceLevel.Info. Tests raise a filter's Level, for example SimNetDataSources to Verbose, to
 * capture more detail, and then set it back.
 */
using System.Diagnostics;
using Torrimex.Obdatra.Logging;

namespace Torrimex.Obdatra.TraceLoggingFilters
{
	/// <summary>
	/// The program's trace filters, one for each part that traces.
	/// </summary>
	public static class TraceLogFilters
	{
		public static readonly TraceLogFilter AxisCameraManager = new TraceLogFilter("AxisCameraManager", TraceLevel.Info);
		public static readonly TraceLogFilter DeviceSearch = new TraceLogFilter("DeviceSearch", TraceLevel.Info);
		public static readonly TraceLogFilter SimNetDataSources = new TraceLogFilter("SimNetDataSources", TraceLevel.Info);
		public static readonly TraceLogFilter SimNetKeypads = new TraceLogFilter("SimNetKeypads", TraceLevel.Info);
	}
}
