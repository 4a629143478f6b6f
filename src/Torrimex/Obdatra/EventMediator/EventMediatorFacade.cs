using System;
using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.EventMediator
{
	/// <summary>
	/// Hands published events to the program's subscribers.
	/// </summary>
	public static class EventMediatorFacade
	{
		/// <summary>Raised with each published event.</summary>
		public static event EventHandler<PublishableEventArgs> EventPublished;

		/// <summary>
		/// Hands the event to every subscriber.
		/// </summary>
		public static void Publish(PublishableEventArgs args)
		{
			EventHandler<PublishableEventArgs> handler = EventPublished;
			if (handler != null)
			{
				handler(null, args);
			}
		}
	}
}
