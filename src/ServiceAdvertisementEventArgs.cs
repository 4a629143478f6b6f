using System;
using Torrimex.Obdatra.Data.LocalData;

namespace Torrimex.Obdatra.DeviceManagement
{
	/// <summary>
	/// A delegate to be called when an advertisement has been received.
	/// </summary>
	public delegate void ServiceAdvertisementEvent(object sender, ServiceAdvertisementEventArgs args);

	/// <summary>
	///  ServiceAdvertisementEventArgs encapsulates the data contained 
	///  in a service advertisement.
	/// </summary>
	public class ServiceAdvertisementEventArgs : EventArgs
	{
		/// <summary>Advertisement identifier.</summary>
		public string ID;
		/// <summary>Advertisement UUID.</summary>
		public string DeviceUUID;
		/// <summary>Advertisement service URI.</summary>
		public Uri URI;
		/// <summary>Advertisement service type.</summary>
		public string ServiceType;
		/// <summary>Advertisement service id.</summary>
		public string ServiceID;
		/// <summary>Advertisement state.</summary>
		public string State;
		/// <summary>Service proxy object.</summary>
		public object ServiceProxy;

		/// <summary>
		/// a constructor
		/// </summary>
		/// <param name="service"> the service row describing the service</param>
		public ServiceAdvertisementEventArgs(DeviceServiceDataSet.ServiceRow service) : this(service.UUID, service.ServiceType, service.URI)
		{
			// The ServiceObj column is optional; when the table lacks it ServiceProxy stays null.
			int columnIndex = service.Table.Columns.IndexOf("ServiceObj");
			if (columnIndex != -1)
				ServiceProxy = service[columnIndex];
		}

		/// <summary>
		/// a constructor
		/// </summary>
		/// <param name="UUID"> the device the service belongs to</param>
		/// <param name="serviceType"> a identifier for the type of service</param>
		/// <param name="uri"> a reference to where the service is located</param>
		public ServiceAdvertisementEventArgs(string UUID, string serviceType, Uri uri)
		{
			DeviceUUID = UUID;
			ServiceType = serviceType;
			URI = uri;
		}

		/// <summary>
		/// Same as the UUID, type and URI constructor but also keeps the proxy object.
		/// </summary>
		public ServiceAdvertisementEventArgs(string UUID, string serviceType, Uri serviceURI, object serviceProxy) : this(UUID, serviceType, serviceURI)
		{
			ServiceProxy = serviceProxy;
		}

	}
}
