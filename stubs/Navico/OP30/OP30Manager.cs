// Stand-in for the OP30 keypad manager: the keypads on the SimNet bus.
using System.Collections.Generic;
using System.Linq;
using Navico.Nmea2000;

namespace Navico.OP30
{
	public class OP30Manager
	{
		public List<IOP30Device> GetOP30s()
		{
			return Nmea2000DeviceManager.Instance.Devices.OfType<IOP30Device>().ToList();
		}
	}
}
