using System;

namespace Torrimex.Obdatra.DeviceManagement.Common
{
    /// <summary>
    /// Exception class for the Device Management.
    /// </summary>
    public class DeviceManagementException : System.ApplicationException
    {
        #region Constructors and Destructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceManagementException() : base() {}
        
        /// <summary>
        /// Constructor taking a message parameter.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public DeviceManagementException(string message) : base(message) {}

        /// <summary>
        /// Constructor taking a message parameter and an inner exception.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="inner">Inner exception.</param>
        public DeviceManagementException(string message, Exception inner) : base(message, inner) {}
        #endregion Constructors and Destructors
	}
}
