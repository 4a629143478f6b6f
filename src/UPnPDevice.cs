/*
 * Holds the parsed description of a UPnP device or an embedded device, together with the
 * advertisement it came from and its expiry. The child device and service lists let devices nest
 * into a tree.
 */
using System;
using System.Net.NetworkInformation ;
using System.Runtime.CompilerServices ;
using System.Collections.Generic;

using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Toolkit.NetworkTools ;
using Torrimex.Obdatra.Common ;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Obdatra.DeviceManagement.Common;
using Torrimex.Obdatra.EventMediatorInterface ;


namespace Torrimex.Obdatra.DeviceManagement
{
    /// <summary>
    /// represent a Device or a embedded Device
    /// </summary>
    public class UPnPDevice
    {

        public DeviceAdvertisementEventArgs AdvertisementInfo;
        public DateTime ExpiryTime;

        public Uri URLBase;

        public string DeviceType ;
        public string FriendlyName ;
        public string Manufacturer ;
        public string ManufacturerURL;
        public string ModelDescription;
        public string ModelName ;
        public string ModelNumber;
        public Uri ModelURL;
        public string SerialNumber;
        public string UDN ;
        public string UPC ;
        public string PresentationURL;

        /// <summary>
        /// Both lists start empty, so callers can add to them without null checks.
        /// </summary>
        public List<UPnPDevice> DeviceList = new List<UPnPDevice>();
        public List<UPnPService> ServiceList = new List<UPnPService>();
  

    }
}
