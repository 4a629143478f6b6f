using System;
using System.Data;

namespace Torrimex.Obdatra.Data.LocalData
{
	/// <summary>
	/// Typed data set of the device services known locally: the Service table holds one row per
	/// advertised service.
	/// </summary>
	public class DeviceServiceDataSet : DataSet
	{
		private readonly ServiceDataTable _Service = new ServiceDataTable();

		/// <summary>
		/// Constructor.
		/// </summary>
		public DeviceServiceDataSet()
		{
			DataSetName = "DeviceServiceDataSet";
			Tables.Add(_Service);
		}

		/// <summary>The Service table.</summary>
		public ServiceDataTable Service
		{
			get { return _Service; }
		}

		/// <summary>
		/// The Service table: the device UUID, the service type and the URI of each service.
		/// </summary>
		public class ServiceDataTable : DataTable
		{
			public ServiceDataTable() : base("Service")
			{
				Columns.Add("UUID", typeof(string));
				Columns.Add("ServiceType", typeof(string));
				Columns.Add("URI", typeof(Uri));
			}

			/// <summary>A new row of this table, not yet added to it.</summary>
			public ServiceRow NewServiceRow()
			{
				return (ServiceRow)NewRow();
			}

			protected override Type GetRowType()
			{
				return typeof(ServiceRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ServiceRow(builder);
			}
		}

		/// <summary>
		/// A row of the Service table.
		/// </summary>
		public class ServiceRow : DataRow
		{
			internal ServiceRow(DataRowBuilder builder) : base(builder) {}

			public string UUID
			{
				get { return (string)this["UUID"]; }
				set { this["UUID"] = value; }
			}

			public string ServiceType
			{
				get { return (string)this["ServiceType"]; }
				set { this["ServiceType"] = value; }
			}

			public Uri URI
			{
				get { return (Uri)this["URI"]; }
				set { this["URI"] = value; }
			}
		}
	}
}
