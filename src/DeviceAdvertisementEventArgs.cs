using System;

namespace Torrimex.Obdatra.DeviceManagement
{
    /// <summary>
    /// Extension of the .NET EventArgs object to hodl device advertisement information
    /// </summary>
    public partial class DeviceAdvertisementEventArgs : System.EventArgs
    {
        /// <summary>
        /// The UDN of the device. UDN is a globally unique identifier for a device and may be used to identify devices
        ///</summary>
        public string UUID;

        /// <summary>
        /// The device type. The device type is a string identifier for the class of device being advertised. e.g. urn:schemas-torrimex-com:device:tp2broadband:1
        /// This property will be null if this event relates to a Service that has been discovered
        ///</summary>
        public string DeviceType;

        /// <summary>
        /// This time after which this device advertisement can no longer be considered current without being renewed.
        ///</summary>
        public DateTime ExpiryTime;

        /// <summary>
        /// True if the advertised device is a root device (has no parent)
        ///</summary>
        public bool IsRootDevice;

        /// <summary>
        /// The URI that can be used to navigate to the device description descriptions or it's embedded sercices. 
        /// This is also the base URI that serivces within the root device use when composing service control messages.
        ///</summary>
        public Uri URI;

        /// <summary>
        /// Each accepted device advertisement message comes from a root device either directly as a root device or
        /// via one of it's embedded devices or services. This field identifies the root device that this device or
        /// service is connected to.
        ///</summary>
        public string RootUUID;

        /// <summary>
        /// Friendly Name for the device.
        ///</summary>
        public string FriendlyName;

        /// <summary>
        /// Manufacture's model number for the device. Must be less than or equal to 32 characters in length.
        ///</summary>
        public string ModelNumber;

        /// <summary>
        /// Manufacture's serial number from the device. Warning: this is populated by the root device ! 
        ///</summary>
        public string SerialNumber;


        public DeviceAdvertisementEventArgs() {}

        /// <summary>
        /// Sets every field; the search code uses the empty constructor instead and fills only the
        /// advertisement fields.
        /// </summary>
        public DeviceAdvertisementEventArgs(string uuid, string deviceType, DateTime expiryTime, bool isRootDevice, Uri uri, 
                                            string rootUUID, string friendlyName, string modelNumber, string serialNumber)
        {
           UUID = uuid;
           DeviceType = deviceType;
            ExpiryTime = expiryTime;
            IsRootDevice = isRootDevice;
            URI = uri;
            RootUUID = rootUUID;
            FriendlyName = friendlyName;
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
        }
    }

}
