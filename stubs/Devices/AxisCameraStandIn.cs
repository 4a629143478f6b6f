// Stand-in for an Axis network camera or video encoder on the site network (a device): on its own
// test address it answers SSDP M-SEARCH and serves its UPnP description document over HTTP.
// Dispose takes it off the network. Run only inside site-network.sh.
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace Stubs.Devices
{
	public sealed class AxisCameraStandIn : IDisposable
	{
		public const string DeviceType = "urn:schemas-upnp-org:device:Basic:1";
		public const string ServiceType = "urn:axis-com:service:BasicService:1";
		private static readonly IPEndPoint SsdpEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

		private readonly IPAddress _Address;
		private readonly string _Udn;
		private readonly byte[] _Description;
		private readonly Socket _Ssdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		private readonly HttpListener _Http = new HttpListener();
		private volatile bool _Disposed;

		/// <summary>Puts the camera on the network at the address, answering at once.</summary>
		/// <param name="udn">The unique device name, "uuid:" and the device's UUID.</param>
		public AxisCameraStandIn(string friendlyName, string modelNumber, string serialNumber, string udn, IPAddress address)
		{
			_Address = address;
			_Udn = udn;
			Location = new Uri("http://" + address + "/description.xml");
			_Description = Encoding.UTF8.GetBytes(string.Format(
				"<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><specVersion><major>1</major><minor>0</minor></specVersion>" +
				"<device><deviceType>{0}</deviceType><friendlyName>{1}</friendlyName><manufacturer>AXIS</manufacturer>" +
				"<modelName>AXIS {2}</modelName><modelNumber>{2}</modelNumber><serialNumber>{3}</serialNumber><UDN>{4}</UDN>" +
				"<serviceList><service><serviceType>{5}</serviceType><serviceId>urn:axis-com:serviceId:BasicServiceId</serviceId></service></serviceList>" +
				"<presentationURL>http://{6}/</presentationURL></device></root>",
				DeviceType, SecurityElement.Escape(friendlyName), SecurityElement.Escape(modelNumber), SecurityElement.Escape(serialNumber), udn, ServiceType, address));

			SiteNetwork.Ip("addr", "add", address + "/24", "dev", SiteNetwork.DeviceInterface);
			_Http.Prefixes.Add("http://" + address + "/");
			_Http.Start();
			_Ssdp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			_Ssdp.Bind(new IPEndPoint(IPAddress.Any, SsdpEndPoint.Port));
			_Ssdp.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(SsdpEndPoint.Address, address));
			new Thread(ServeDescription) { IsBackground = true }.Start();
			new Thread(AnswerSearches) { IsBackground = true }.Start();
		}

		/// <summary>Where the description document is served.</summary>
		public Uri Location { get; }

		/// <summary>Stops answering and takes the camera's address off the network.</summary>
		public void Dispose()
		{
			_Disposed = true;
			_Ssdp.Close();
			_Http.Close();
			SiteNetwork.Ip("addr", "del", _Address + "/24", "dev", SiteNetwork.DeviceInterface);
		}

		private void ServeDescription()
		{
			while (_Http.IsListening)
			{
				try
				{
					HttpListenerContext context = _Http.GetContext();
					if (context.Request.Url.AbsolutePath == Location.AbsolutePath)
					{
						context.Response.ContentType = "text/xml";
						context.Response.OutputStream.Write(_Description);
					}
					else
					{
						context.Response.StatusCode = 404;
					}
					context.Response.Close();
				}
				catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException)
				{
					// Closed by Dispose, or the request's connection went away.
				}
			}
		}

		/// <summary>
		/// Answers each M-SEARCH whose ST is ssdp:all, or one of its own targets, with one reply for
		/// each target: the root device, the UUID, the device type and the service type.
		/// </summary>
		private void AnswerSearches()
		{
			byte[] buffer = new byte[2048];
			EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
			string[,] targets =
			{
				{ "upnp:rootdevice", _Udn + "::upnp:rootdevice" },
				{ _Udn, _Udn },
				{ DeviceType, _Udn + "::" + DeviceType },
				{ ServiceType, _Udn + "::" + ServiceType }
			};
			while (!_Disposed)
			{
				try
				{
					string request = Encoding.ASCII.GetString(buffer, 0, _Ssdp.ReceiveFrom(buffer, ref sender));
					string searchTarget = request.StartsWith("M-SEARCH * HTTP/1.1") ? Header(request, "ST") : null;
					for (int i = 0; i < targets.GetLength(0); i++)
					{
						if (searchTarget == "ssdp:all" || searchTarget == targets[i, 0])
						{
							string reply = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nLOCATION: " + Location +
								"\r\nST: " + targets[i, 0] + "\r\nUSN: " + targets[i, 1] + "\r\n\r\n";
							_Ssdp.SendTo(Encoding.ASCII.GetBytes(reply), sender);
						}
					}
				}
				catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
				{
					// Closed by Dispose, or the searcher could not be reached.
				}
			}
		}

		private static string Header(string message, string name)
		{
			foreach (string line in message.Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && line.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return line.Substring(colon + 1).Trim();
				}
			}
			return null;
		}
	}
}
