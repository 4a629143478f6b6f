/*
 * Drives SimnetKeypadManager against devices placed on the Nmea2000DeviceManager bus. OnBus joins
 * the given devices, runs the test body and always takes them off again, so each test starts from
 * an empty bus, which is why the data-source test first sees no sources. The tests cover finding
 * and selecting keypads, their sound and light levels (including dirty and failing keypads),
 * claiming, identify flashing and its timing, listing and selecting data sources, automatic and
 * reset source selection, the device instance setting, and the traces written as devices join and
 * leave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Navico.Nmea2000;
using Navico.OP30;
using Navico.Pegasus;
using Torrimex.Obdatra.DeviceManagement;
using Torrimex.Obdatra.TraceLoggingFilters;
using Xunit;

namespace Obdatra.DeviceManagement.Tests
{
	/// <summary>
	/// SimnetKeypadManager through the SimNet bus stand-in. Each test takes its devices off the bus
	/// again; the tests of this class run one after another.
	/// </summary>
	public class SimnetKeypadManagerTests
	{
		private static readonly SimnetKeypadManager Manager = SimnetKeypadManager.Instance;
		private static readonly Nmea2000DeviceManager Bus = Nmea2000DeviceManager.Instance;

		private static void OnBus(Action test, params Nmea2000Device[] devices)
		{
			foreach (Nmea2000Device device in devices)
			{
				Bus.Join(device);
			}
			try
			{
				test();
			}
			finally
			{
				foreach (Nmea2000Device device in devices)
				{
					Bus.Leave(device);
				}
			}
		}

		/// <summary>
		/// Marks the keypad dirty now and clean again after the given delay on another thread, so
		/// that a call that waits for a clean keypad blocks for about that long.
		/// </summary>
		private static void CleanAfter(OP30Device keypad, int milliseconds)
		{
			keypad.IsDirty = true;
			new Thread(delegate()
			{
				Thread.Sleep(milliseconds);
				keypad.IsDirty = false;
			}).Start();
		}

		/// <summary>A keypad that answers a read of its sound level with a device error.</summary>
		private sealed class KeypadWithReadError : Nmea2000Device, IOP30Device
		{
			public KeypadWithReadError(byte nmea2000Address, uint nmea2000UniqueId) : base(nmea2000Address, "OP30")
			{
				Nmea2000UniqueId = nmea2000UniqueId;
			}

			public uint Nmea2000UniqueId { get; }
			/// <summary>
			/// Reading SoundVolume always throws, and the manager has to turn that into a level of
			/// 0.
			/// </summary>
			public sbyte SoundVolume { get { throw new OP30Exception("SimNet error 24"); } set {} }
			public sbyte LightIntensity { get; set; }
			/// <summary>
			/// This keypad is never dirty, so the manager never waits on it.
			/// </summary>
			public bool IsDirty { get { return false; } }
			public void PlaySound(byte sound, byte duration) {}
		}

		[Fact]
		public void FindsASelectedKeypadAndAdjustsItsLevels()
		{
			OP30Device keypad = new OP30Device(30, 1001) { SoundVolume = 3, LightIntensity = 40 };
			OnBus(() =>
			{
				Assert.Same(keypad, Manager.FindKeypadBySerialID("1001"));
				Assert.Same(keypad, Manager.FindKeypadBySerialID(1001u));
				Assert.Null(Manager.FindKeypadBySerialID("1999"));
				// A serial that is not a number gives null rather than throwing.
				Assert.Null(Manager.FindKeypadBySerialID("keypad"));

				Manager.SelectedKeypadID = "1001";
				Assert.Equal(3, Manager.KeypadSoundLevel);
				Manager.KeypadSoundLevel = 7;
				Manager.KeypadLightLevel = 60;
				Assert.Equal(7, keypad.SoundVolume);
				Assert.Equal(60, Manager.KeypadLightLevel);

				// A dirty keypad reads as 0; reads and writes through the settings wait for it.
				keypad.IsDirty = true;
				Assert.Equal(0, Manager.KeypadSoundLevel);
				CleanAfter(keypad, 300);
				Stopwatch stopwatch = Stopwatch.StartNew();
				Assert.Same(keypad, Manager.FindKeypadBySerialID(1001u));
				// The keypad turns clean after 300 ms, so a time between 250 and 1000 ms shows
				// that the call waited for it and did not return at once.
				Assert.InRange(stopwatch.ElapsedMilliseconds, 250, 1000);
				CleanAfter(keypad, 300);
				stopwatch.Restart();
				Manager.KeypadLightLevel = 20;
				Assert.InRange(stopwatch.ElapsedMilliseconds, 250, 1000);
				Assert.Equal(20, keypad.LightIntensity);

				// When the selected serial is on no keypad, the levels read as 0.
				Manager.SelectedKeypadID = "1999";
				Assert.Equal(0, Manager.KeypadLightLevel);

				// A level that the keypad fails to report reads as 0.
				Manager.SelectedKeypadID = "1006";
				Assert.Equal(0, Manager.KeypadSoundLevel);
			}, keypad, new KeypadWithReadError(35, 1006));
		}

		[Fact]
		public void ClaimingAKeypadMakesThisDisplayItsMasterInTheLocalGroup()
		{
			OP30Device keypad = new OP30Device(31, 1002) { MasterId = 77, GroupId = 5 };
			OnBus(() =>
			{
				// The keypad started with master 77 and group 5, so the values checked below must
				// have been written by the claim.
				Manager.ClaimKeypad("1002");

				Assert.Equal(PegasusInterface.Instance.Nmea2000UniqueId, keypad.MasterId);
				Assert.Equal(0, keypad.GroupId);
			}, keypad);
		}

		[Fact]
		public void IdentifyingAKeypadSelectsItAndBeepsAndFlashesItForFiveSeconds()
		{
			OP30Device keypad = new OP30Device(32, 1003) { SoundVolume = 4, LightIntensity = 30 };
			OnBus(() =>
			{
				// Polls every 20 ms for 6.5 seconds, recording each sound and light pair it sees
				// and the time the pair last changed.
				HashSet<(byte, sbyte)> seen = new HashSet<(byte, sbyte)>();
				(byte, sbyte) last = (keypad.Sound, keypad.LightIntensity);
				double lastChange = 0;
				Stopwatch stopwatch = Stopwatch.StartNew();

				Manager.IdentifyKeypad("1003");
				// Identify also makes 1003 the selected keypad, so the level properties now read
				// that keypad's settings.
				Assert.Equal(4, Manager.KeypadSoundLevel);
				while (stopwatch.Elapsed.TotalSeconds < 6.5)
				{
					(byte, sbyte) now = (keypad.Sound, keypad.LightIntensity);
					seen.Add(now);
					if (now != last)
					{
						last = now;
						lastChange = stopwatch.Elapsed.TotalSeconds;
					}
					Thread.Sleep(20);
				}

				// Flashing alternates between sound 1 with light 100 and sound 0 with light 0, and
				// ends on the quiet pair about five seconds after it starts.
				Assert.Contains(((byte)1, (sbyte)100), seen);
				Assert.Contains(((byte)0, (sbyte)0), seen);
				Assert.Equal(((byte)0, (sbyte)0), last);
				Assert.InRange(lastChange, 4, 5.5);

				// An identify started while another runs takes its place: the keypad is still
				// left quiet after about five seconds.
				Manager.IdentifyKeypad("1003");
				Manager.IdentifyKeypad("1003");
				Thread.Sleep(6000);
				(byte, sbyte) settled = (keypad.Sound, keypad.LightIntensity);
				Assert.Equal(((byte)0, (sbyte)0), settled);
				// Wait.Until returning false over 1.5 seconds means that no flash step from the
				// first identify is still running.
				Assert.False(Wait.Until(() => (keypad.Sound, keypad.LightIntensity) != settled, 1.5), "still flashing");
			}, keypad);
		}

		[Fact]
		public void IdentifyingKeypadsFlashesThemTogetherThenPutsTheirLevelsBack()
		{
			OP30Device first = new OP30Device(33, 1004) { SoundVolume = 2, LightIntensity = 20 };
			OP30Device second = new OP30Device(34, 1005) { SoundVolume = 5, LightIntensity = 50 };
			OnBus(() =>
			{
				Stopwatch stopwatch = Stopwatch.StartNew();
				// Unlike identifying a single keypad, this puts the saved light levels back, 20
				// and 50, after about ten seconds, and leaves the sound volumes unchanged.
				Manager.IdentifyKeypads(new List<IOP30Device> { first, second });

				Assert.True(Wait.Until(() => first.LightIntensity == 100 && second.LightIntensity == 100 && first.Sound == 1 && second.Sound == 1, 2));
				Assert.True(Wait.Until(() => first.LightIntensity == 20 && second.LightIntensity == 50, 13));
				Assert.InRange(stopwatch.Elapsed.TotalSeconds, 9.5, 11.5);
				Assert.Equal(2, first.SoundVolume);
				Assert.Equal(5, second.SoundVolume);
			}, first, second);
		}

		[Fact]
		public void ListsAndSelectsTheDataSourcesOfAKind()
		{
			// Before any device joins, the list holds one row, the INDEX_NO_DATA_SOURCES index
			// labelled None, and that row is also the selection.
			string none = SimnetKeypadManager.INDEX_NO_DATA_SOURCES;
			Assert.True(Manager.NoDataSources);
			Assert.Equal(new[,] { { none, "None" } }, Manager.GetDataSourcesCompass());
			Assert.Equal(none, Manager.GetSelectedSourceCompass());
			Assert.Equal("None", Manager.GetSelectedSourceTagCompass());

			int changes = 0;
			EventHandler counter = (sender, args) => changes++;
			Manager.DataSourcesChangedCompass += counter;
			OnBus(() =>
			{
				Assert.False(Manager.NoDataSources);
				// Each label is the device name followed by its address, and device 10 is listed
				// even though it also offers position data.
				Assert.Equal(new[,] { { "10", "GPS 10" }, { "11", "Compass 11" } }, Manager.GetDataSourcesCompass());

				// Selecting the none index while it is already selected raises no
				// DataSourcesChangedCompass event, whereas selecting 11 below raises one.
				Manager.SetSelectedSourceCompass(none);
				Assert.Equal(0, changes);
				Assert.Equal(none, Manager.GetSelectedSourceCompass());

				Manager.SetSelectedSourceCompass("11");
				Assert.Equal(1, changes);
				Assert.Equal("11", Manager.GetSelectedSourceCompass());
				Assert.Equal("Compass 11", Manager.GetSelectedSourceTagCompass());
			}, new Nmea2000Device(10, "GPS", DataSources.Compass, DataSources.Position), new Nmea2000Device(11, "Compass", DataSources.Compass));
			// The handler is removed because Manager is a shared instance used by the other tests
			// too.
			Manager.DataSourcesChangedCompass -= counter;
		}

		[Fact]
		public void AutoSelectionAndTheResetsChooseTheSources()
		{
			int testThread = Environment.CurrentManagedThreadId;
			int startedOn = 0;
			ManualResetEventSlim started = new ManualResetEventSlim(), progress = new ManualResetEventSlim(), completed = new ManualResetEventSlim();
			EventHandler onStarted = (sender, args) => { startedOn = Environment.CurrentManagedThreadId; started.Set(); };
			System.ComponentModel.ProgressChangedEventHandler onProgress = (sender, args) => progress.Set();
			EventHandler onCompleted = (sender, args) => completed.Set();
			string selectedWhenResetStarted = null;
			EventHandler onLocalReset = (sender, args) => selectedWhenResetStarted = Manager.GetSelectedSourceDepth();
			Manager.DataSourcesAutoSourceSelectionStarted += onStarted;
			Manager.DatasourcesAutoSelectionProgress += onProgress;
			Manager.DatasourcesAutoSourceSelectionCompleted += onCompleted;
			Manager.DatasourcesLocalResetStarted += onLocalReset;
			OnBus(() =>
			{
				Manager.SetAutoDataSourceSelection();

				Assert.True(WaitHandle.WaitAll(new[] { started.WaitHandle, progress.WaitHandle, completed.WaitHandle }, 5000));
				// The Started event is raised on a thread other than the one that called
				// SetAutoDataSourceSelection.
				Assert.NotEqual(testThread, startedOn);
				// Auto selection picks 20 out of the two depth sources, even though 21 joined the
				// bus first.
				Assert.Equal("20", Manager.GetSelectedSourceDepth());

				Manager.SetLocalResetDataSourceSelection();
				// The local reset raises DatasourcesLocalResetStarted while 20 is still selected,
				// and afterwards the selection is the none index.
				Assert.Equal("20", selectedWhenResetStarted);
				Assert.Equal(SimnetKeypadManager.INDEX_NO_DATA_SOURCES, Manager.GetSelectedSourceDepth());

				Manager.SetSelectedSourceDepth("21");
				// After 21 is chosen by hand, a global reset selects 20 again, the same source
				// that auto selection chose.
				Manager.SetGlobalResetDataSourceSelection();
				Assert.Equal("20", Manager.GetSelectedSourceDepth());
			}, new Nmea2000Device(21, "Sounder", DataSources.Depth), new Nmea2000Device(20, "Sounder", DataSources.Depth));
			Manager.DataSourcesAutoSourceSelectionStarted -= onStarted;
			Manager.DatasourcesAutoSelectionProgress -= onProgress;
			Manager.DatasourcesAutoSourceSelectionCompleted -= onCompleted;
			Manager.DatasourcesLocalResetStarted -= onLocalReset;
		}

		[Fact]
		public void TheSimNetDeviceInstanceRoundTripsThroughTheDriver()
		{
			Manager.SetSimNetDeviceInstanceID("7");
			Assert.Equal("7", Manager.GetSimNetDeviceInstanceID());

			// The values 256 and seven are refused, so the instance stays at 7.
			Manager.SetSimNetDeviceInstanceID("256");
			Manager.SetSimNetDeviceInstanceID("seven");
			Assert.Equal("7", Manager.GetSimNetDeviceInstanceID());
		}

		[Fact]
		public void DevicesJoiningAndLeavingTheBusAreTraced()
		{
			using TraceCollector trace = new TraceCollector();
			// Verbose is needed to see the join and leave lines, and the finally block sets Info
			// back because the filter is a shared static.
			TraceLogFilters.SimNetDataSources.Level = TraceLevel.Verbose;
			try
			{
				OnBus(() => {}, new Nmea2000Device(40, "Wind", DataSources.WindApparent));
			}
			finally
			{
				TraceLogFilters.SimNetDataSources.Level = TraceLevel.Info;
			}

			// Joining traces DeviceFound and then Verified with the device name, and leaving
			// traces DeviceTimeout, each with the address 40.
			Assert.Equal(new[] { "SimNetDataSources: DeviceFound: 40", "SimNetDataSources: Verified: 40 ID: Wind", "SimNetDataSources: DeviceTimeout: 40" },
				trace.Containing("SimNetDataSources: "));
		}
	}
}
