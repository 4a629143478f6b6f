// Replacement for the maker's toolkit address list helper, which this library cannot have.
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Torrimex.Toolkit.NetworkTools
{
	public static class IPAddressListHelper
	{
		/// <summary>
		/// A new list of this machine's IPv4 addresses on interfaces that are up, loopback left out.
		/// </summary>
		public static List<IPAddress> IPAddressList
		{
			get
			{
				List<IPAddress> addresses = new List<IPAddress>();
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					{
						continue;
					}
					foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
					{
						if (address.Address.AddressFamily == AddressFamily.InterNetwork)
						{
							addresses.Add(address.Address);
						}
					}
				}
				return addresses;
			}
		}
	}
}
