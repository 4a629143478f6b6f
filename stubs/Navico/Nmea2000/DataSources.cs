// Stand-in for the kinds of data that devices on the NMEA 2000 bus send.
namespace Navico.Nmea2000
{
	public enum DataSources
	{
		Compass,
		WaterSpeed,
		Position,
		WindApparent,
		WindCalculated,
		Depth,
		Temperatures,
		Environment,
		DistanceLog
	}
}
