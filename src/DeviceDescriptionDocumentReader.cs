using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Torrimex.Obdatra.Logging;
using System;
using Torrimex.Obdatra.Common;
using Torrimex.Toolkit.ExceptionManagement;
using System.Threading;

namespace Torrimex.Obdatra.DeviceManagement
{
	/// <summary>
	/// DeviceDescriptionDocumentReader provides a method/s that accept
	/// a device description document that adheres to the UPnP device description
	/// schema, i.e.  http://upnp.org/download/standardizeddcps/DeviceDescription.cpp
	/// </summary>
	public class DeviceDescriptionDocumentReader
	{
		/// <summary>
		/// Parses the device description document (UPnP compliant) at the specified source and
		/// returns a UPnPDevice data object containing the data within the document.
		/// </summary>
		/// <param name="source">The source document to read.</param>
		/// <returns>A populated UPnPDevice, populated based on the description document specified.</returns>
		public static UPnPDevice ParseDeviceDescriptionDocument(TextReader source, DateTime ExpiryTime)
		{
			XmlTextReader myReader = new XmlTextReader(source);
			// Clearing the resolver stops the reader from fetching DTDs or external entities named
			// in a device-sent document.
			myReader.XmlResolver = null;

			try
			{
				myReader.WhitespaceHandling = WhitespaceHandling.None;
				myReader.MoveToContent();	// Move reader to content

				while (myReader.Read())
				{
					switch (myReader.NodeType)	// Tag type
					{
						case XmlNodeType.Element:
							switch (myReader.Name.ToUpperInvariant())
							{
								// Only the first DEVICE element is returned; nested devices are
								// gathered inside it through DEVICELIST.
								case "DEVICE":
									UPnPDevice aUPnPDevice = ParseDevice(myReader);

									if (aUPnPDevice != null)
									{
										aUPnPDevice.ExpiryTime = ExpiryTime;
									}

									// On success the source reader is closed here, so the caller
									// must not reuse it.
									CloseXmlTextReader(myReader, source);

									return aUPnPDevice;
							}
							break;
					}
				}
				CloseXmlTextReader(myReader, source);
			}
			catch (ThreadInterruptedException iEx)
			{
				CloseXmlTextReader(myReader, source);

				throw iEx;
			}
			catch (ThreadAbortException taEx)
			{
				CloseXmlTextReader(myReader, source);

				throw taEx;
			}
			catch (Exception anException)
			{
				CloseXmlTextReader(myReader, source);

				// Ordinary errors are published and end in a null return rather than reaching the
				// caller.
				ExceptionManager.Publish(anException);
			}
			return null;
		}

		/// <summary>
		/// Closes an XmlTextReader and TextReader quietly.
		/// </summary>
		/// <param name="myReader">The XmlTextReader to close.</param>
		/// <param name="source">The TextReader to close.</param>
		private static void  CloseXmlTextReader(XmlTextReader myReader, TextReader source)
		{
			if (myReader != null)
			{
				try
				{
					myReader.Close();
				}
				catch{}
			}

			if (source != null)
			{
				try
				{
					source.Close();
				}
				catch{}
			}
		}

		/// <summary>
		/// Parses a specified DEVICE node into a UPnPDevice.
		/// </summary>
		/// <param name="myReader">The reader to read from.  Must be a reader positioned at the device node.</param>
		/// <returns>An encapsulation of the UPnP device node.</returns>
		private static UPnPDevice ParseDevice(XmlTextReader myReader)
		{
			UPnPDevice uPnPDevice = new UPnPDevice();
			// Reading stops at the first DEVICE end tag; since nested devices consume their own
			// end tags in ParseDeviceList, this is the matching one.
			while (myReader.Read())
			{
				switch (myReader.NodeType)
				{
					case XmlNodeType.Element:
						switch (myReader.Name.ToUpperInvariant())
						{
							case "DEVICELIST":
								ParseDeviceList(uPnPDevice, myReader);
								break;
							case "URLBASE":
								// A malformed URL leaves the field null instead of failing the
								// whole parse.
								Uri.TryCreate(myReader.ReadString(), UriKind.RelativeOrAbsolute, out uPnPDevice.URLBase);
								break;
							case "DEVICETYPE":
								uPnPDevice.DeviceType = myReader.ReadString();
								break;
							case "FRIENDLYNAME":
								uPnPDevice.FriendlyName = myReader.ReadString();
								break;
							case "MANUFACTURER":
								uPnPDevice.Manufacturer = myReader.ReadString();
								break;
							case "MANUFACTURERURL":
								uPnPDevice.ManufacturerURL = myReader.ReadString();
								break;
							case "MODELDESCRIPTION":
								uPnPDevice.ModelDescription = myReader.ReadString();
								break;
							case "MODELNAME":
								uPnPDevice.ModelName = myReader.ReadString();
								break;
							case "MODELNUMBER":
								uPnPDevice.ModelNumber = myReader.ReadString();
								break;
							case "MODELURL":
								Uri.TryCreate(myReader.ReadString(), UriKind.RelativeOrAbsolute, out uPnPDevice.ModelURL);
								break;
							case "SERIALNUMBER":
								uPnPDevice.SerialNumber = myReader.ReadString();
								break;
							case "UDN":
								uPnPDevice.UDN = myReader.ReadString();
								break;
							case "UPC":
								uPnPDevice.UPC = myReader.ReadString();
								break;
							case "PRESENTATIONURL":
								uPnPDevice.PresentationURL = myReader.ReadString();
								break;
							case "SERVICELIST":
								ParseServiceList(uPnPDevice, myReader);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						// End of the device node
						if (myReader.Name.ToUpperInvariant().Equals("DEVICE"))
							return uPnPDevice;
						break;
				}
			}
			// Null means the input ended before the DEVICE end tag, so a truncated document yields
			// no device.
			return null;
		}

		/// <summary>
		/// Parse the DEVICELIST node in a UPnP description document.
		/// </summary>
		/// <param name="uPnPDevice">Device to attach encapsulations to.</param>
		/// <param name="myReader">Reader to get data from.  Allegedly is pointed at the DEVICELIST node upon calling.</param>
		private static void ParseDeviceList(UPnPDevice uPnPDevice, XmlTextReader myReader)
		{
			while (myReader.Read())
			{
				switch (myReader.NodeType)
				{
					case XmlNodeType.Element:
						if (myReader.Name.ToUpperInvariant().Equals("DEVICE"))
						{
							// This recursion lets device lists nest to any depth.
							UPnPDevice newUPnPDevice = ParseDevice(myReader);
							if (newUPnPDevice != null)
								uPnPDevice.DeviceList.Add(newUPnPDevice);
						}
						break;
					case XmlNodeType.EndElement:
						// End of the device list node..
						if (myReader.Name.ToUpperInvariant().Equals("DEVICELIST"))
							return;
						break;
				}
			}
		}

		/// <summary>
		/// Parse the SERVICELIST node in a UPnP description document.
		/// </summary>
		/// <param name="uPnPDevice">Device to attach encapsulations to.</param>
		/// <param name="myReader">Reader to get data from.  Allegedly is pointed at the SERVICELIST node upon calling.</param>
		private static void ParseServiceList(UPnPDevice uPnPDevice, XmlTextReader myReader)
		{
			while (myReader.Read())
			{
				switch (myReader.NodeType)
				{
					case XmlNodeType.Element:
						if (myReader.Name.ToUpperInvariant().Equals("SERVICE"))
						{
							UPnPService newUPnPService = ParseService(myReader);
							if (newUPnPService != null)
								uPnPDevice.ServiceList.Add(newUPnPService);
						}
						break;
					case XmlNodeType.EndElement:
						// End of the service list node..
						if (myReader.Name.ToUpperInvariant().Equals("SERVICELIST"))
							return;
						break;
				}
			}
		}

		/// <summary>
		/// Parses a specified SERVICE node into a UPnPService.
		/// </summary>
		/// <param name="myReader">The reader to read from.  Must be a reader positioned at the 
		/// service node.</param>
		/// <returns>An encapsulation of the UPnP service node.</returns>
		private static UPnPService ParseService(XmlTextReader myReader)
		{
			UPnPService uPnPService = new UPnPService();

			while (myReader.Read())
			{
				switch (myReader.NodeType)
				{
					case XmlNodeType.Element:
						// Found an element child
						switch (myReader.Name.ToUpperInvariant())
						{
							case "SERVICETYPE":
								uPnPService.ServiceType = myReader.ReadString();
								break;
							case "SERVICEID":
								uPnPService.ServiceId = myReader.ReadString();
								break;
						}
						break;
					case XmlNodeType.EndElement:
						// End of the service node..
						switch(myReader.Name.ToUpperInvariant())
						{
							case "SERVICE":
								return uPnPService;
						}
						break;
				}
			}
			// Null for a SERVICE cut off before its end tag; the caller then skips it.
			return null;
		}
	}
}
