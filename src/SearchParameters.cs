using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.EventMediatorInterface;
using System.Net;

namespace Torrimex.Obdatra.DeviceManagement
{
	/// <summary>
	/// Summary description for SearchParameters.
	/// </summary>
	internal class SearchParameters
	{
		public string SearchString;
		
		public IPAddress LocalAddress;

		public bool SearchComplete = false;

		/// <summary>
		/// Defaults to 3; the unit is not fixed here.
		/// </summary>
		public int MaximumWait = 3;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="searchString"></param>
		public SearchParameters(IPAddress address, string searchString)
		{
			LocalAddress = address;
			SearchString = searchString;
		}

	}
}
