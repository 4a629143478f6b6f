// Stand-in for the NMEA 2000 (SimNet) bus and its device manager: a test or the example puts
// devices on the bus and takes them off.
using System;
using System.Collections.Generic;

namespace Navico.Nmea2000
{
	public class Nmea2000DeviceManager
	{
		/// <summary>The one bus.</summary>
		public static readonly Nmea2000DeviceManager Instance = new Nmea2000DeviceManager();

		private readonly List<Nmea2000Device> _Devices = new List<Nmea2000Device>();

		public event EventHandler<Nmea2000DeviceEventArgs> DeviceFound;
		public event EventHandler<Nmea2000DeviceEventArgs> DeviceVerified;
		public event EventHandler<Nmea2000DeviceEventArgs> DeviceTimeout;

		/// <summary>The devices on the bus.</summary>
		public Nmea2000Device[] Devices
		{
			get
			{
				lock (_Devices)
				{
					return _Devices.ToArray();
				}
			}
		}

		/// <summary>The device joins the bus: it is found, then its product information verified.</summary>
		public void Join(Nmea2000Device device)
		{
			lock (_Devices)
			{
				_Devices.Add(device);
			}
			DeviceFound?.Invoke(this, new Nmea2000DeviceEventArgs(device));
			DeviceVerified?.Invoke(this, new Nmea2000DeviceEventArgs(device));
		}

		/// <summary>The device leaves the bus: it times out.</summary>
		public void Leave(Nmea2000Device device)
		{
			lock (_Devices)
			{
				_Devices.Remove(device);
			}
			DeviceTimeout?.Invoke(this, new Nmea2000DeviceEventArgs(device));
		}
	}
}
