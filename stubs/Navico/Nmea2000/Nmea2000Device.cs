// Stand-in for a device on the NMEA 2000 bus: its address, its model and the kinds of data it sends.
using Navico.Pgn;

namespace Navico.Nmea2000
{
	public class Nmea2000Device : IProductInformation
	{
		public Nmea2000Device(byte nmea2000Address, string manufacturersModelId, params DataSources[] sources)
		{
			Nmea2000Address = nmea2000Address;
			ManufacturersModelId = manufacturersModelId;
			Sources = sources;
		}

		public byte Nmea2000Address { get; }
		public string ManufacturersModelId { get; }
		/// <summary>The kinds of data the device sends.</summary>
		public DataSources[] Sources { get; }
	}
}
