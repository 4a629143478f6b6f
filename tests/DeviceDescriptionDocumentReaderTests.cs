/*
 * Checks DeviceDescriptionDocumentReader.ParseDeviceDescriptionDocument against a UPnP device
 * description. The first test checks that the reader copies the root device's fields, its service
 * list and the nested device tree, and stamps the given expiry time on the result. The second test
 * checks that text cut off before the root device closes gives null rather than a partial device.
 */
using System;
using System.IO;
using Torrimex.Obdatra.DeviceManagement;
using Xunit;

namespace Obdatra.DeviceManagement.Tests
{
	public class DeviceDescriptionDocumentReaderTests
	{
		/// <summary>
		/// The root device has one service and one embedded device with its own service, so both
		/// the list parsing and the recursion into nested devices are exercised.
		/// </summary>
		private const string Document = @"<?xml version=""1.0""?>
<root xmlns=""urn:schemas-upnp-org:device-1-0"">
  <specVersion><major>1</major><minor>0</minor></specVersion>
  <device>
    <deviceType>urn:schemas-upnp-org:device:Basic:1</deviceType>
    <friendlyName>AXIS 241Q - 00408C123456</friendlyName>
    <manufacturer>AXIS</manufacturer>
    <modelName>AXIS 241Q</modelName>
    <modelNumber>241Q</modelNumber>
    <modelURL>http://www.example.com/241q</modelURL>
    <serialNumber>00408C123456</serialNumber>
    <UDN>uuid:Upnp-241Q-1_0-00408C123456</UDN>
    <serviceList>
      <service><serviceType>urn:axis-com:service:BasicService:1</serviceType><serviceId>urn:axis-com:serviceId:BasicServiceId</serviceId></service>
    </serviceList>
    <deviceList>
      <device>
        <deviceType>urn:schemas-upnp-org:device:MediaServer:1</deviceType>
        <friendlyName>Channel 1</friendlyName>
        <UDN>uuid:channel-1</UDN>
        <serviceList>
          <service><serviceType>urn:schemas-upnp-org:service:ContentDirectory:1</serviceType><serviceId>urn:upnp-org:serviceId:ContentDirectory</serviceId></service>
        </serviceList>
      </device>
    </deviceList>
    <presentationURL>http://192.0.2.12/</presentationURL>
  </device>
</root>";

		[Fact]
		public void ParsesTheDeviceTreeWithItsExpiryTime()
		{
			DateTime expiry = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc);

			// The expiry time comes from the argument, not from the document, and must come back
			// unchanged on the root device.
			UPnPDevice device = DeviceDescriptionDocumentReader.ParseDeviceDescriptionDocument(new StringReader(Document), expiry);

			Assert.Equal(expiry, device.ExpiryTime);
			Assert.Equal("urn:schemas-upnp-org:device:Basic:1", device.DeviceType);
			Assert.Equal("AXIS 241Q - 00408C123456", device.FriendlyName);
			Assert.Equal("AXIS", device.Manufacturer);
			Assert.Equal("241Q", device.ModelNumber);
			Assert.Equal(new Uri("http://www.example.com/241q"), device.ModelURL);
			Assert.Equal("00408C123456", device.SerialNumber);
			Assert.Equal("uuid:Upnp-241Q-1_0-00408C123456", device.UDN);
			// PresentationURL is compared as a string, whereas ModelURL above is compared as a
			// Uri.
			Assert.Equal("http://192.0.2.12/", device.PresentationURL);
			UPnPService service = Assert.Single(device.ServiceList);
			Assert.Equal("urn:axis-com:service:BasicService:1", service.ServiceType);
			Assert.Equal("urn:axis-com:serviceId:BasicServiceId", service.ServiceId);
			// The embedded device is parsed into DeviceList as a full UPnPDevice that has its own
			// ServiceList.
			UPnPDevice embedded = Assert.Single(device.DeviceList);
			Assert.Equal("Channel 1", embedded.FriendlyName);
			Assert.Equal("uuid:channel-1", embedded.UDN);
			Assert.Equal("urn:upnp-org:serviceId:ContentDirectory", Assert.Single(embedded.ServiceList).ServiceId);
		}

		[Fact]
		public void ADocumentCutOffBeforeTheDeviceEndTagGivesNull()
		{
			// Cutting at the presentationURL start tag leaves both the root device element and the
			// root element unclosed.
			string cutOff = Document.Substring(0, Document.IndexOf("<presentationURL>"));

			Assert.Null(DeviceDescriptionDocumentReader.ParseDeviceDescriptionDocument(new StringReader(cutOff), DateTime.UtcNow));
		}
	}
}
