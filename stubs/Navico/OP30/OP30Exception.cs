// Stand-in for the OP30 keypad's error.
using System;

namespace Navico.OP30
{
	public class OP30Exception : Exception
	{
		public OP30Exception(string message) : base(message) {}
	}
}
