using System.Xml.Serialization;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.Common;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.DeviceManagement
{
	/// <summary>
	/// An encapsulation of a Device Description SERVICE node (UPnP spec).
	/// </summary>
	public class UPnPService
	{
		// Vars ===================================================================
		/// <summary>
		/// UPnP defined.  The service type.
		/// </summary>
		public string ServiceType;
		/// <summary>
		/// UPnP defined.  The service id.
		/// </summary>
		public string ServiceId;


		// Constructors ===========================================================
		/// <summary>
		/// The default constructor.
		/// </summary>
		public UPnPService() {}
	}
}
