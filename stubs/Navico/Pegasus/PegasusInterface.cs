// Stand-in for the display's own SimNet interface (a device): holds this display's NMEA 2000
// unique id.
namespace Navico.Pegasus
{
	public class PegasusInterface
	{
		public static readonly PegasusInterface Instance = new PegasusInterface();

		/// <summary>This display's own NMEA 2000 unique id.</summary>
		public uint Nmea2000UniqueId { get; } = 1;
	}
}
