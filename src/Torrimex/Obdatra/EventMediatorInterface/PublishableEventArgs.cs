using System;

namespace Torrimex.Obdatra.EventMediatorInterface
{
	/// <summary>
	/// Base of the events published through the event mediator; the arguments travel as an array.
	/// </summary>
	[Serializable]
	public class PublishableEventArgs : EventArgs
	{
		/// <summary>The published arguments.</summary>
		public readonly object[] Arguments;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="arguments">The published arguments.</param>
		public PublishableEventArgs(object[] arguments)
		{
			Arguments = arguments;
		}
	}
}
