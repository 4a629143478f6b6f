/*
 * Holds one camera's name, URL, model, MPEG-4 flag and serial number, and derives the camera's IP
 * address from the URL each time the URL is set. The camera-added and camera-removed event-args
 * classes publish a camera by its serial number alone.
 */
using System;
using System.Net;
using System.Net.NetworkInformation ;
using System.Runtime.CompilerServices ;

using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Toolkit.NetworkTools ;
using Torrimex.Obdatra.Common ;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Obdatra.DeviceManagement.Common;
using Torrimex.Obdatra.EventMediatorInterface;

namespace Torrimex.Obdatra.DeviceManagement
{
    [Serializable]
    public class AxisCamera
    {
        private string _CameraName = String.Empty;
        private string _CameraURL = String.Empty;
        private string _CameraModel = String.Empty;
        private IPAddress _IPAddress;
        private bool _MPEG4Available;
        private string _SerialNumber = String.Empty;

        public string CameraName
        {
            get { return _CameraName; }
            set { _CameraName = value; }
        }

        public string CameraURL
        {
            get { return _CameraURL; }
            // Setting the URL also recomputes the IP address. A null value is stored first and
            // then makes GetIPAddressString throw.
            set
            {
                _CameraURL = value;
                string IPAddressString = GetIPAddressString(_CameraURL);
                // If the host is a name rather than a literal address, TryParse fails and
                // IPAddress becomes null.
                IPAddress.TryParse(IPAddressString, out _IPAddress);
            }
        }
        private string GetIPAddressString(string deviceURI)
        {
	        int startIndex, endIndex;
	        // device URI
	        // http://10.1.1.123:80/desc
	        // When "://" is missing, IndexOf gives -1 and the start becomes 2, so the result is
	        // not a host.
	        startIndex = deviceURI.IndexOf("://") + "://".Length ;
	        endIndex = deviceURI.IndexOfAny( new char[]{ '/' , ':'} , startIndex);
	        if (endIndex < 0)
	        {
	            endIndex = deviceURI.Length;
	        }
	        return deviceURI.Substring(startIndex , endIndex - startIndex);


        }

        /// <summary>
        /// This has no setter, so it changes only through CameraURL.
        /// </summary>
        public IPAddress IPAddress
        {
            get { return _IPAddress; }
        }

        public string CameraModel
        {
            get { return _CameraModel; }
            set { _CameraModel = value; }
        }

        public bool MPEG4Available
        {
            get { return _MPEG4Available; }
            set { _MPEG4Available = value; }
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; }
        }

        public AxisCamera(string name, string url, string model, bool mpeg4, string serialnumber)
        {
            // This goes through the property rather than the field so that _IPAddress is filled
            // in.
            CameraURL = url;
            _CameraName = name;
            _MPEG4Available = mpeg4;
            _CameraModel = model;
            _SerialNumber = serialnumber;
        }
    }



    [Serializable]
    public class AxisCameraAddedEventArgs : PublishableEventArgs
    {
        /// <summary>
        /// The camera's serial number travels as the only element of the published argument array.
        /// </summary>
        public AxisCameraAddedEventArgs(string serialNumber) : base(new object[] { serialNumber }) 
        { }
    }

    /// <summary>
    /// Uses the same argument layout as AxisCameraAddedEventArgs.
    /// </summary>
    [Serializable]
    public class AxisCameraRemovedEventArgs : PublishableEventArgs
    {
        public AxisCameraRemovedEventArgs(string serialNumber) : base(new object[] { serialNumber }) 
        { }
    }
}
