using System;
using System.Net;

namespace Torrimex.Obdatra.DeviceManagement
{
    /// <summary>
    /// A delegate to be called when an advertisement has been received.
    /// </summary>
    public delegate void DeviceAdvertisementEvent(object sender, DeviceAdvertisementEventArgs args);

    /// <summary>
    /// Encapsulates data from an advertisement.
    /// </summary>
    public partial class DeviceAdvertisementEventArgs : EventArgs
    {
        /// <summary>IP Address.</summary>
        public IPAddress IPAddress;
        /// <summary>Encryption indicator.</summary>
        public Boolean Encryption;
        /// <summary>Connection indicator.</summary>
        public int Connection;
        /// <summary>MAC home address.</summary>
        public string MACHomeAddress;
        /// <summary>Subnet name.</summary>
        public string Subnet;
        /// <summary>MAC soft.</summary>
        public string MACSoft;
        /// <summary>MAC automat.</summary>
        public string MACAutomat;
        /// <summary>MAC wireless.</summary>
        public string MACWireless;
        /// <summary>Advertisement type.</summary>
        public string Type;
        /// <summary>DHCP indicator.</summary>
        public bool DHCP;
        /// <summary>Ethernet indicator.</summary>
        public bool Ethernet;
        /// <summary>Advertisement free text.</summary>
        public string FreeText;
        /// <summary>Advertisement name.</summary>
        public string Name;
        /// <summary>Advertisement version.</summary>
        public string Version;
        /// <summary>Advertisement class.</summary>
        public int Class;
        /// <summary>Advertisement class version.</summary>
        public string ClassVersion;
    }
}
