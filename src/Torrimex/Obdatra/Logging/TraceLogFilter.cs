using System.Diagnostics;

namespace Torrimex.Obdatra.Logging
{
	/// <summary>
	/// A named trace filter: messages within its level go to System.Diagnostics.Trace under its name.
	/// </summary>
	public class TraceLogFilter
	{
		/// <summary>The name the messages are written under.</summary>
		public readonly string Name;

		/// <summary>The most detailed level written; Off writes nothing.</summary>
		public TraceLevel Level;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">The name the messages are written under.</param>
		/// <param name="level">The most detailed level written.</param>
		public TraceLogFilter(string name, TraceLevel level)
		{
			Name = name;
			Level = level;
		}

		/// <summary>
		/// Writes the formatted message when its level is within the filter's level.
		/// </summary>
		public void WriteLine(TraceLevel level, string format, params object[] args)
		{
			if (level != TraceLevel.Off && level <= Level)
			{
				Trace.WriteLine(string.Format(format, args), Name);
			}
		}
	}
}
