// Stand-in for the SimNet data-source selection (part of the SimNet devices' software): holds
// one selected source for each kind of data from the devices on the bus. With one display on
// the bus, its local and global selections are the same one.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Navico.Nmea2000;

namespace Navico.SimNet
{
	public class ObdatraSourceSelection
	{
		private readonly Dictionary<DataSources, Nmea2000Device> _Selected = new Dictionary<DataSources, Nmea2000Device>();

		public event EventHandler DataSourcesChangedCompass, DataSourcesChangedWaterSpeed, DataSourcesChangedPosition,
			DataSourcesChangedWindApparent, DataSourcesChangedWindCalculated, DataSourcesChangedDepth,
			DataSourcesChangedTemperature, DataSourcesChangedEnvironment, DataSourcesChangedDistanceLog;
		public event EventHandler AutoSourceSelectionStarted;
		public event EventHandler<ProgressChangedEventArgs> AutoSourceSelectionProgressChanged;
		public event EventHandler SourceSelectionCompleted;

		public Nmea2000DeviceManager DeviceManager
		{
			get { return Nmea2000DeviceManager.Instance; }
		}

		/// <summary>True when no device on the bus sends data of any kind.</summary>
		public bool NoSources
		{
			get { return DeviceManager.Devices.All(device => device.Sources.Length == 0); }
		}

		public string[,] GetDevicesCompass() { return GetDevices(DataSources.Compass); }
		public string[,] GetDevicesWaterSpeed() { return GetDevices(DataSources.WaterSpeed); }
		public string[,] GetDevicesPosition() { return GetDevices(DataSources.Position); }
		public string[,] GetDevicesWindApparent() { return GetDevices(DataSources.WindApparent); }
		public string[,] GetDevicesWindCalculated() { return GetDevices(DataSources.WindCalculated); }
		public string[,] GetDevicesDepth() { return GetDevices(DataSources.Depth); }
		public string[,] GetDevicesTemperature() { return GetDevices(DataSources.Temperatures); }
		public string[,] GetDevicesEnvironment() { return GetDevices(DataSources.Environment); }
		public string[,] GetDevicesDistanceLog() { return GetDevices(DataSources.DistanceLog); }

		/// <summary>The selected source's key (its address), "" when none is selected.</summary>
		public string GetSelectedDataSource(DataSources kind)
		{
			Nmea2000Device device = Selected(kind);
			return device == null ? "" : Key(device);
		}

		/// <summary>The selected source's name and address, "" when none is selected.</summary>
		public string GetSelectedDataSourceTag(DataSources kind)
		{
			Nmea2000Device device = Selected(kind);
			return device == null ? "" : Tag(device);
		}

		/// <summary>Selects the source of that kind with the key; a key of no such source changes nothing.</summary>
		public void SetSelectedDataSource(string key, DataSources kind)
		{
			Nmea2000Device device = SourcesOf(kind).FirstOrDefault(source => Key(source) == key);
			if (device != null)
			{
				Select(kind, device);
			}
		}

		/// <summary>Selects the lowest-addressed source of each kind that has none selected.</summary>
		public void StartAutoSourceSelection()
		{
			AutoSourceSelectionStarted?.Invoke(this, EventArgs.Empty);
			DataSources[] kinds = Enum.GetValues<DataSources>();
			for (int i = 0; i < kinds.Length; i++)
			{
				Nmea2000Device device = SourcesOf(kinds[i]).FirstOrDefault();
				if (device != null && Selected(kinds[i]) == null)
				{
					Select(kinds[i], device);
				}
				AutoSourceSelectionProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / kinds.Length, null));
			}
			SourceSelectionCompleted?.Invoke(this, EventArgs.Empty);
		}

		public void ClearAndResetLocalSourceSelections()
		{
			ClearSelections();
		}

		public void ClearGlobalSourceSelections()
		{
			ClearSelections();
		}

		private string[,] GetDevices(DataSources kind)
		{
			List<Nmea2000Device> sources = SourcesOf(kind);
			string[,] rows = new string[sources.Count, 2];
			for (int i = 0; i < sources.Count; i++)
			{
				rows[i, 0] = Key(sources[i]);
				rows[i, 1] = Tag(sources[i]);
			}
			return rows;
		}

		private List<Nmea2000Device> SourcesOf(DataSources kind)
		{
			return DeviceManager.Devices.Where(device => device.Sources.Contains(kind)).OrderBy(device => device.Nmea2000Address).ToList();
		}

		private static string Key(Nmea2000Device device)
		{
			return device.Nmea2000Address.ToString();
		}

		private static string Tag(Nmea2000Device device)
		{
			return device.ManufacturersModelId + " " + device.Nmea2000Address;
		}

		private Nmea2000Device Selected(DataSources kind)
		{
			lock (_Selected)
			{
				return _Selected.GetValueOrDefault(kind);
			}
		}

		private void Select(DataSources kind, Nmea2000Device device)
		{
			lock (_Selected)
			{
				_Selected[kind] = device;
			}
			OnDataSourcesChanged(kind);
		}

		private void ClearSelections()
		{
			DataSources[] cleared;
			lock (_Selected)
			{
				cleared = _Selected.Keys.ToArray();
				_Selected.Clear();
			}
			foreach (DataSources kind in cleared)
			{
				OnDataSourcesChanged(kind);
			}
		}

		private void OnDataSourcesChanged(DataSources kind)
		{
			EventHandler handler = kind switch
			{
				DataSources.Compass => DataSourcesChangedCompass,
				DataSources.WaterSpeed => DataSourcesChangedWaterSpeed,
				DataSources.Position => DataSourcesChangedPosition,
				DataSources.WindApparent => DataSourcesChangedWindApparent,
				DataSources.WindCalculated => DataSourcesChangedWindCalculated,
				DataSources.Depth => DataSourcesChangedDepth,
				DataSources.Temperatures => DataSourcesChangedTemperature,
				DataSources.Environment => DataSourcesChangedEnvironment,
				_ => DataSourcesChangedDistanceLog
			};
			handler?.Invoke(this, EventArgs.Empty);
		}
	}
}
