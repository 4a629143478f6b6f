/*
 * Builds one row in a DeviceServiceDataSet's Service table. It then checks that
 * ServiceAdvertisementEventArgs copies the row's UUID, service type and URI into DeviceUUID,
 * ServiceType and URI. It also checks that ServiceProxy stays null when the args are built from a
 * row.
 */
using System;
using Torrimex.Obdatra.Data.LocalData;
using Torrimex.Obdatra.DeviceManagement;
using Xunit;

namespace Obdatra.DeviceManagement.Tests
{
	public class ServiceAdvertisementEventArgsTests
	{
		[Fact]
		public void CarriesTheServiceRowsUuidTypeAndUri()
		{
			DeviceServiceDataSet dataSet = new DeviceServiceDataSet();
			DeviceServiceDataSet.ServiceRow row = dataSet.Service.NewServiceRow();
			row.UUID = "Upnp-211-1_0-00408C000211";
			row.ServiceType = "urn:axis-com:service:BasicService:1";
			row.URI = new Uri("http://192.0.2.11/description.xml");
			dataSet.Service.Rows.Add(row);

			ServiceAdvertisementEventArgs args = new ServiceAdvertisementEventArgs(row);

			Assert.Equal("Upnp-211-1_0-00408C000211", args.DeviceUUID);
			Assert.Equal("urn:axis-com:service:BasicService:1", args.ServiceType);
			Assert.Equal(new Uri("http://192.0.2.11/description.xml"), args.URI);
			Assert.Null(args.ServiceProxy);
		}
	}
}
