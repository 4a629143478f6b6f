using System.Net;
using Torrimex.Obdatra.SounderCommon;

namespace Torrimex.Obdatra.Services
{
	/// <summary>
	/// Summary description for ISounderService.
	/// </summary>
	public interface ISounderService
	{
		/// <summary>The ping frequency.</summary>
		SounderPingFrequencys Frequency
		{
			get;
		}

		/// <summary>The current number of subscribed clients.</summary>
		int NumberOfSubscribedClients
		{
			get;
		}
		/// <summary>The location of the server.</summary>
		IPEndPoint ServerLocation
		{
			get;
		}

		/// <summary>Pulse length.</summary>
		SounderPulseLengths PulseLength
		{
			// Setters here let clients change the sounder's settings, while Frequency, client
			// count and location are read-only.
			get;
			set;
		}

		/// <summary>The pulse power.</summary>
		SounderPulsePower PulsePower
		{
			get;
			set;
		}

		/// <summary>The noise filter setting.</summary>
		SounderNoiseFilter NoiseFilter
		{
			get;
			set;
		}

		/// <summary>Interference filter indicator.</summary>
		bool InterferenceFilter
		{
			get;
			set;
		}

		/// <summary>Simulate mode.</summary>
		bool SimulateMode
		{
			get;
			set;
		}

		/// <summary>
		/// Event to handle a change in the noise filter.
		/// </summary>
		event NoiseFilterDelegate NoiseFilterChangedEvent;

		/// <summary>
		/// Event  to handle a change in the power filter.
		/// </summary>
		event PulsePowerDelegate PulsePowerChangedEvent;

	}
}
