/*
 * Starts one camera on the site network and puts a keypad and two compass-capable devices on the
 * SimNet bus, then drives the library against them. It polls AxisCameraManager until a camera is
 * listed, prints what it found, lists the compass sources and selects the last one, then claims
 * keypad 1001 and sets its levels through SimnetKeypadManager. At the end it shuts the camera
 * manager down and prints how many cameras it still lists.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Navico.Nmea2000;
using Navico.OP30;
using Stubs.Devices;
using Torrimex.Obdatra.DeviceManagement;
using Torrimex.Obdatra.DeviceManagement.Common;

namespace Obdatra.Example
{
	/// <summary>
	/// Does the rest of the program's part: puts a camera on the site network and a keypad and two
	/// compass sources on the SimNet bus, then uses the library. Runs inside stubs/site-network.sh.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			using AxisCameraStandIn camera = new AxisCameraStandIn("AXIS 211 - 00408C000211", "211", "00408C000211", "uuid:Upnp-211-1_0-00408C000211", IPAddress.Parse("192.0.2.11"));
			// The second argument, 1001, is the serial that ClaimKeypad and SelectedKeypadID use
			// below, written there as a string.
			OP30Device keypad = new OP30Device(30, 1001);
			Nmea2000DeviceManager.Instance.Join(keypad);
			// Device 10 offers position data as well as compass data, and device 11 offers only
			// compass data, so the compass list below has two rows.
			Nmea2000DeviceManager.Instance.Join(new Nmea2000Device(10, "GPS", DataSources.Compass, DataSources.Position));
			Nmea2000DeviceManager.Instance.Join(new Nmea2000Device(11, "Compass", DataSources.Compass));

			AxisCameraManager cameras = AxisCameraManager.Instance;
			Stopwatch stopwatch = Stopwatch.StartNew();
			// Discovery runs in the background, so this loop waits in 100 ms steps for at most 30
			// seconds and then goes on even if nothing was found.
			while (cameras.AxisCameras.Length == 0 && stopwatch.Elapsed.TotalSeconds < 30)
			{
				Thread.Sleep(100);
			}
			foreach (AxisCamera found in cameras.AxisCameras)
			{
				Console.WriteLine("Camera {0}, serial {1}: {2} at {3}", found.CameraName, found.SerialNumber, found.CameraURL, found.IPAddress);
			}

			SimnetKeypadManager simnet = SimnetKeypadManager.Instance;
			string[,] sources = simnet.GetDataSourcesCompass();
			for (int row = 0; row < sources.GetLength(0); row++)
			{
				Console.WriteLine("Compass source {0}: {1}", sources[row, 0], sources[row, 1]);
			}
			// Column 0 of each row is the source index and column 1 is its label, so this selects
			// the index in the last row.
			simnet.SetSelectedSourceCompass(sources[sources.GetLength(0) - 1, 0]);
			Console.WriteLine("Selected compass source: {0}", simnet.GetSelectedSourceTagCompass());

			simnet.ClaimKeypad("1001");
			// The level properties act on the selected keypad, so SelectedKeypadID has to be set
			// before them.
			simnet.SelectedKeypadID = "1001";
			simnet.KeypadSoundLevel = 5;
			simnet.KeypadLightLevel = 80;
			Console.WriteLine("Keypad 1001: master {0}, group {1}, sound level {2}, light level {3}",
				keypad.MasterId, keypad.GroupId, simnet.KeypadSoundLevel, simnet.KeypadLightLevel);

			cameras.Shutdown();
			Console.WriteLine("Camera manager shut down; cameras listed: {0}", cameras.AxisCameras.Length);
		}
	}
}
