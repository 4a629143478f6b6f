using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Obdatra.DeviceManagement.Tests
{
	/// <summary>Collects the trace lines written while it is attached.</summary>
	public sealed class TraceCollector : TraceListener
	{
		/// <summary>Each line with the time and the thread that wrote it.</summary>
		public readonly ConcurrentQueue<(DateTime Time, int Thread, string Line)> Lines = new ConcurrentQueue<(DateTime, int, string)>();

		public TraceCollector()
		{
			Trace.Listeners.Add(this);
		}

		public IEnumerable<string> Containing(string text)
		{
			return Lines.Select(line => line.Line).Where(line => line.Contains(text));
		}

		public override void Write(string message) {}

		public override void WriteLine(string message)
		{
			Lines.Enqueue((DateTime.UtcNow, Environment.CurrentManagedThreadId, message));
		}

		protected override void Dispose(bool disposing)
		{
			Trace.Listeners.Remove(this);
			base.Dispose(disposing);
		}
	}

	/// <summary>Runs the tests of a class in the order of their method names.</summary>
	public sealed class ByMethodNameOrderer : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			return testCases.OrderBy(testCase => testCase.TestMethod.Method.Name);
		}
	}

	public static class Wait
	{
		/// <summary>True as soon as the condition holds, false when it has not within the time.</summary>
		public static bool Until(Func<bool> condition, double seconds)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (!condition())
			{
				if (stopwatch.Elapsed.TotalSeconds > seconds)
				{
					return false;
				}
				Thread.Sleep(50);
			}
			return true;
		}
	}
}
