/*
 * Runs camera discovery end to end on the site network. The shared CameraNetwork fixture supplies
 * four devices and records the serials that the camera manager publishes as added or removed
 * through EventMediatorFacade. The DiscoveryTests methods run in the order of their letter
 * prefixes, and each builds on the state the one before it left. A expects every camera to be
 * found, while B and C take cameras away through failed pings and downed links. D shuts the
 * manager down for good, and E runs a DeviceSearchThread of its own and checks the addresses it
 * searches, its timing and its events.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using Stubs.Devices;
using Torrimex.Obdatra.DeviceManagement;
using Torrimex.Obdatra.DeviceManagement.Common;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Toolkit.NetworkTools;
using Xunit;

namespace Obdatra.DeviceManagement.Tests
{
	/// <summary>The cameras on the site network, and the names that the camera manager publishes.</summary>
	public sealed class CameraNetwork : IDisposable
	{
		/// <summary>
		/// Disposing one of these takes it off the network so that it stops answering, which is how
		/// tests B and C make the manager drop cameras.
		/// </summary>
		public readonly AxisCameraStandIn Camera211 = new AxisCameraStandIn("AXIS 211 - 00408C000211", "211", "00408C000211", "uuid:Upnp-211-1_0-00408C000211", IPAddress.Parse("192.0.2.11"));
		public readonly AxisCameraStandIn Encoder241Q = new AxisCameraStandIn("AXIS 241Q - 00408C000241", "241Q", "00408C000241", "uuid:Upnp-241Q-1_0-00408C000241", IPAddress.Parse("192.0.2.12"));
		public readonly AxisCameraStandIn CameraP1311 = new AxisCameraStandIn("AXIS P1311 - 00408C001311", "P1311", "00408C001311", "uuid:Upnp-P1311-1_0-00408C001311", IPAddress.Parse("192.0.2.13"));
		/// <summary>
		/// This device never appears in the manager's list, because test A's expected serials leave
		/// out MS0001.
		/// </summary>
		public readonly AxisCameraStandIn MediaServer = new AxisCameraStandIn("Media server", "MS1", "MS0001", "uuid:media-server-0001", IPAddress.Parse("192.0.2.14"));
		public readonly ConcurrentQueue<string> Published = new ConcurrentQueue<string>();
		public readonly ConcurrentQueue<string> Removed = new ConcurrentQueue<string>();

		public CameraNetwork()
		{
			// Arguments[0] of both event kinds is the camera serial, in the same form that
			// AxisCamera.SerialNumber reports, so the queues can be compared directly with
			// Serials().
			EventMediatorFacade.EventPublished += (sender, args) =>
			{
				if (args is AxisCameraAddedEventArgs)
				{
					Published.Enqueue((string)args.Arguments[0]);
				}
				if (args is AxisCameraRemovedEventArgs)
				{
					Removed.Enqueue((string)args.Arguments[0]);
				}
			};
		}

		/// <summary>
		/// Only the two devices that no test disposes are disposed here, because test B disposes
		/// Camera211 and Encoder241Q.
		/// </summary>
		public void Dispose()
		{
			CameraP1311.Dispose();
			MediaServer.Dispose();
		}
	}

	/// <summary>
	/// Discovery on the site network, in order: the camera manager's search holds the process-wide
	/// search lock until it ends, and the manager is shut down for good by its last test.
	/// </summary>
	[TestCaseOrderer("Obdatra.DeviceManagement.Tests.ByMethodNameOrderer", "Obdatra.DeviceManagement.Tests")]
	public class DiscoveryTests : IClassFixture<CameraNetwork>
	{
		private readonly CameraNetwork _Network;

		public DiscoveryTests(CameraNetwork network)
		{
			_Network = network;
		}

		/// <summary>
		/// The serials are sorted so that the comparisons do not depend on the order in which
		/// cameras were discovered.
		/// </summary>
		private static string[] Serials()
		{
			return AxisCameraManager.Instance.AxisCameras.Select(camera => camera.SerialNumber).OrderBy(serial => serial).ToArray();
		}

		[Fact]
		public void A_ManagerListsEachAxisCameraItFindsOnce()
		{
			// The 241Q is listed as four cameras, one per channel, with its serial suffixed -1 to
			// -4.
			string[] expected = { "00408C000211", "00408C000241-1", "00408C000241-2", "00408C000241-3", "00408C000241-4", "00408C001311" };

			Assert.True(Wait.Until(() => Serials().Length == expected.Length, 30), string.Join(",", Serials()));
			// The extra two seconds after the count matches would let a duplicate listing or a
			// second publish show up in the exact comparisons below.
			Thread.Sleep(2000);

			Assert.Equal(expected, Serials());
			Assert.Equal(expected, _Network.Published.OrderBy(serial => serial));
			AxisCamera[] cameras = AxisCameraManager.Instance.AxisCameras;
			AxisCamera camera211 = cameras.Single(camera => camera.SerialNumber == "00408C000211");
			// The 211 gets an HTTP MJPEG URL. The 241Q channels get axrtpu URLs with the channel
			// number, and the P1311 gets an axrtpu URL without one.
			Assert.Equal("http://192.0.2.11/axis-cgi/mjpg/video.cgi", camera211.CameraURL);
			Assert.Equal(IPAddress.Parse("192.0.2.11"), camera211.IPAddress);
			for (int channel = 1; channel <= 4; channel++)
			{
				AxisCamera encoderChannel = cameras.Single(camera => camera.SerialNumber == "00408C000241-" + channel);
				Assert.Equal("axrtpu://192.0.2.12/mpeg4/" + channel + "/media.amp", encoderChannel.CameraURL);
				Assert.Equal(IPAddress.Parse("192.0.2.12"), encoderChannel.IPAddress);
			}
			Assert.Equal("axrtpu://192.0.2.13/mpeg4/media.amp", cameras.Single(camera => camera.SerialNumber == "00408C001311").CameraURL);
		}

		[Fact]
		public void B_CamerasThatStopAnsweringPingAreDropped()
		{
			_Network.Encoder241Q.Dispose();
			// This call drops the cameras at once, and all four channels being removed shows that
			// one unpingable device takes every camera listed for it.
			AxisCameraManager.Instance.RemoveUnpingableCameras();

			Assert.Equal(new[] { "00408C000211", "00408C001311" }, Serials());
			Assert.Equal(new[] { "00408C000241-1", "00408C000241-2", "00408C000241-3", "00408C000241-4" }, _Network.Removed.OrderBy(serial => serial));

			_Network.Camera211.Dispose();

			// There is no direct call this time, so the manager's own periodic check has to drop
			// Camera211 within 10 seconds.
			Assert.True(Wait.Until(() => Serials().Length == 1, 10), "the timer keeps " + string.Join(",", Serials()));
			Assert.Equal(new[] { "00408C001311" }, Serials());
			Assert.Equal("00408C000211", _Network.Removed.Last());
		}

		[Fact]
		public void C_TheNetworkGoingDownClearsTheList()
		{
			Assert.Equal(new[] { "00408C001311" }, Serials());

			// With both links down the manager must clear its list. The finally block brings them
			// back up even if the assertions fail, because later tests need the network.
			SiteNetwork.Ip("link", "set", "veth0", "down");
			SiteNetwork.Ip("link", "set", SiteNetwork.DeviceInterface, "down");
			using TraceCollector trace = new TraceCollector();
			try
			{
				Assert.True(Wait.Until(() => Serials().Length == 0, 10), "still listed: " + string.Join(",", Serials()));
				Assert.Equal("00408C001311", _Network.Removed.Last());
			}
			finally
			{
				SiteNetwork.Ip("link", "set", "veth0", "up");
				SiteNetwork.Ip("link", "set", SiteNetwork.DeviceInterface, "up");
			}
			// The network coming back starts a new search thread; it searches once the stopped one
			// has let go of the search lock.
			Assert.True(Wait.Until(() => trace.Containing("'UPnP Search Listener' has ID").Any(), 10), "no new search");
			// The thread ID traced for the new listener ties the 'Device search sent' line below
			// to the new thread rather than to the stopped search.
			int newSearch = trace.Lines.First(line => line.Line.Contains("'UPnP Search Listener' has ID")).Thread;
			Assert.True(Wait.Until(() => trace.Lines.Any(line => line.Thread == newSearch && line.Line.Contains("Device search sent")), 60), "the new search does not start");
			Assert.True(Wait.Until(() => Serials().Length == 1, 20), "not found again once the network is back");
		}

		[Fact]
		public void D_ShutdownStopsTheSearchAndClearsTheList()
		{
			Assert.Single(Serials());

			// Shutdown empties the list at once. The check again after three seconds shows that no
			// search still running adds cameras back.
			AxisCameraManager.Instance.Shutdown();

			Assert.Empty(Serials());
			Thread.Sleep(3000);
			Assert.Empty(Serials());
		}

		[Fact]
		public void E_SearchThreadSearchesEveryAddressAndReportsDevicesAndServices()
		{
			using TraceCollector trace = new TraceCollector();
			DeviceSearchThread search = new DeviceSearchThread { UPNPMaximumWait = 1 };
			ConcurrentQueue<DeviceAdvertisementEventArgs> devices = new ConcurrentQueue<DeviceAdvertisementEventArgs>();
			ConcurrentQueue<ServiceAdvertisementEventArgs> services = new ConcurrentQueue<ServiceAdvertisementEventArgs>();
			int started = 0, stopped = 0;
			search.ThreadStarted += (sender, args) => started++;
			search.ThreadStopped += (sender, args) => stopped++;
			search.DeviceDiscovered += (sender, args) => devices.Enqueue(args);
			search.ServiceDiscovered += (sender, args) => services.Enqueue(args);
			// Its replies are longer than 512 bytes: the search skips them and goes on.
			using AxisCameraStandIn longReplies = new AxisCameraStandIn("AXIS M1011", "M1011", "00408C001011", "uuid:" + new string('1', 400), IPAddress.Parse("192.0.2.15"));
			string[] addresses = IPAddressListHelper.IPAddressList.Append(IPAddress.Loopback).Select(address => address.ToString()).ToArray();

			search.Initialise();
			search.Initialise();
			// The second Initialise does not start a second thread, so ThreadStarted has fired
			// only once.
			Assert.Equal(1, started);
			// The camera manager's search, shut down by the test before, may still hold the lock
			// until its current address is searched.
			Assert.True(Wait.Until(() => trace.Containing("Device search sent from LocalEndpoint 127.0.0.1:").Any(), 60));
			search.Shutdown();

			Assert.Equal(1, stopped);
			var sent = trace.Lines.Where(line => line.Line.Contains("Device search sent from LocalEndpoint")).ToArray();
			// Every address from IPAddressListHelper is searched in its listed order, followed by
			// loopback last.
			Assert.Equal(addresses, sent.Select(line => line.Line.Split("LocalEndpoint ")[1].Split(':')[0]));
			// With MX 1 each address is searched for (1 + 1) * 2 seconds.
			Assert.InRange((sent[1].Time - sent[0].Time).TotalSeconds, 3.5, 6);
			// Advertised UUIDs are compared without the uuid: prefix that the device's UDN
			// carries.
			DeviceAdvertisementEventArgs root = devices.First(device => device.IsRootDevice && device.UUID == "Upnp-P1311-1_0-00408C001311");
			Assert.Equal(_Network.CameraP1311.Location, root.URI);
			Assert.InRange(root.ExpiryTime, DateTime.UtcNow.AddSeconds(1750), DateTime.UtcNow.AddSeconds(1800));
			// The same UUID is also reported once more, as a non-root advertisement of the device
			// type.
			Assert.Contains(devices, device => device.UUID == root.UUID && device.DeviceType == AxisCameraStandIn.DeviceType && !device.IsRootDevice);
			ServiceAdvertisementEventArgs service = services.First(found => found.DeviceUUID == root.UUID);
			Assert.Equal(AxisCameraStandIn.ServiceType, service.ServiceType);
			Assert.Equal(_Network.CameraP1311.Location, service.URI);
		}
	}
}
