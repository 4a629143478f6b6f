// Stand-in for the NMEA 2000 bus's device events.
using System;

namespace Navico.Nmea2000
{
	public class Nmea2000DeviceEventArgs : EventArgs
	{
		public Nmea2000DeviceEventArgs(Nmea2000Device device)
		{
			Device = device;
		}

		public Nmea2000Device Device { get; }
	}
}
