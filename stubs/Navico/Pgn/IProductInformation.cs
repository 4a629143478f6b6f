// Stand-in for the NMEA 2000 product information of a device on the SimNet bus.
namespace Navico.Pgn
{
	public interface IProductInformation
	{
		string ManufacturersModelId { get; }
	}
}
