/*
 * Keeps a singleton list of Axis network cameras found through UPnP advertisements, keyed by
 * serial number. When the search thread reports a device, its description document is fetched over
 * HTTP and parsed. If the friendly name contains "Axis", one or four camera entries are built from
 * the model number, and an added event is published for each new key. A timer, started when the
 * search thread starts, pings each distinct camera address and removes the entries of hosts that
 * do not answer, publishing a removed event for each. Every access to the list locks the
 * dictionary, while timer restart and disposal lock the instance.
 */
using System;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Data;
using Torrimex.Obdatra.Logging;
using Torrimex.Toolkit.ExceptionManagement;
using System.Threading;
using System.Collections.Generic;
using Torrimex.Obdatra.EventMediator;
using System.Diagnostics;
using Torrimex.Obdatra.EventMediatorInterface;
using System.Net.NetworkInformation;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Obdatra.SingletonManagement;
using Torrimex.Toolkit.NetworkTools;
using System.Reflection;
using System.Security.Permissions;
using System.Timers;

namespace Torrimex.Obdatra.DeviceManagement.Common
{
	/// <summary>
    /// Class to manage Axis cameras on the network
	/// </summary>
	public class AxisCameraManager
	{
		#region Shared Constructor and Static Methods
		/// <summary>
		/// Used by CanPing to log errors raised while pinging.
		/// </summary>
		public static TraceLogFilter TraceLogFilter = TraceLogFilters.AxisCameraManager;
		private static AxisCameraManager _Instance;
		/// <summary>
		/// Created with a 1000 ms interval in the constructor. Dispose sets it to null, and the
		/// Elapsed handler checks for null before restarting it.
		/// </summary>
		private System.Timers.Timer _CheckDeviceAvailabilityTimer = null;

		/// <summary>
		/// Singleton pattern instance accessor.
		/// </summary>
		public static AxisCameraManager Instance
		{
			[DebuggerStepThrough]
			get { return _Instance; }
		}

		/// <summary>
		/// Shared constructor.  Used to initialise the singleton
		/// </summary>
		static AxisCameraManager()
		{
			// The registry state is set around construction, so Instance is assigned before any
			// static member can be read.
			SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.Creating);
			_Instance = new AxisCameraManager();
			SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.Created);
		}
		#endregion Shared Constructor and Static Methods

        /// <summary>
        /// Returns a new array copied under the list lock, so callers can enumerate it without
        /// holding the lock. Later additions and removals do not show in it, but the AxisCamera
        /// objects in it are the same instances held in the dictionary.
        /// </summary>
        public AxisCamera[] AxisCameras
		{
			get
			{
				AxisCamera[] anAxisCameraArray;
                lock(_AxisCameraList)
				{
                    anAxisCameraArray = new AxisCamera[_AxisCameraList.Count];
                    _AxisCameraList.Values.CopyTo(anAxisCameraArray, 0);
				}	
		
				return anAxisCameraArray;

			}
		}

        /// <summary>
        /// private method to get the IP address from the available axis cameras
        /// </summary>
        /// <returns></returns>
        private List<IPAddress> GetAxisCameraIPAddresses()
        {
            List<IPAddress> anIPAddressList = new List<IPAddress>();
            IPAddress anIPAddress;

            // Entries that report the same address are added once, compared by IPAddress equality,
            // so each host is pinged only once per pass.
            lock (this._AxisCameraList)
            {
                foreach(AxisCamera anAxisCamera in this._AxisCameraList.Values)
                {
                    anIPAddress = anAxisCamera.IPAddress;
                    if (!anIPAddressList.Contains(anIPAddress))
                    {
                       anIPAddressList.Add(anIPAddress);
                    }
                }
            }

            return anIPAddressList;
        }

        /// <summary>List of axis cameras</summary>
        private Dictionary<string, AxisCamera> _AxisCameraList = new Dictionary<string, AxisCamera>();

		/// <summary>Component disposal flag.</summary>
		private bool _IsDisposed = false;
		private DeviceSearchThread _DeviceSearchThread;


		#region Initialisation and Disposal Methods
		/// <summary>
		/// Private constructor.
		/// </summary>
		[StrongNameIdentityPermissionAttribute(SecurityAction.Demand, PublicKey="00240000048000009400000006020000002400005253413100040000010001006F1F6A263BACCEBA23AA9400DDE9354FE7779BF2CB7B79813971BCD9A66FB23692ACA9BC3786937DBF9FAC296E6C407C4EB3B71DFD8703A10311512639EF1A18B557EC1D8E2984EDA208E4C0D41B8D779552CB4795B0958EDECE2F0969A297CA6DCEA5D1A3DB09FB9CCB0D044BBDA1654CCFFDEBF8EF5A0E0DDB57885F4394C0")]
		private AxisCameraManager()
		{
            // The handler stops the timer on entry and restarts it in its finally block. Passes
            // therefore never overlap, and each new pass begins about one second after the
            // previous one ends.
            _CheckDeviceAvailabilityTimer = new System.Timers.Timer(1000);
            _CheckDeviceAvailabilityTimer.Elapsed += new ElapsedEventHandler(_CheckDeviceAvailabilityTimer_Elapsed);

            if (_DeviceSearchThread == null)
			{
				_DeviceSearchThread = new DeviceSearchThread();
				_DeviceSearchThread.ThreadStarted +=new EventHandler(_DeviceSearchThread_ThreadStarted);
				_DeviceSearchThread.ThreadStopped +=new EventHandler(_DeviceSearchThread_ThreadStopped);
				_DeviceSearchThread.Initialise();
                _DeviceSearchThread.DeviceDiscovered += new DeviceAdvertisementEvent(_DeviceSearchThread_DeviceDiscovered);
			}
		}
        private void _CheckDeviceAvailabilityTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try 
			{
                // Stopped first because a pass can take several hundred milliseconds. Each address
                // may need three pings of up to 50 ms each.
                _CheckDeviceAvailabilityTimer.Stop();
			}
			catch {}

            // Returns before the try block, so the finally does not run and the timer stays
            // stopped until _DeviceSearchThread_ThreadStarted starts it again.
            if (!NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
			{
				return;
			}
          
			try
			{
                RemoveUnpingableCameras();
			}
			catch (ThreadInterruptedException)
			{
				// Thread interruption and abort are rethrown. Any other failure is published, and
				// the finally still restarts the timer.
				throw;
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception anException)
			{
				ExceptionManager.Publish(anException);
			}
			finally 
			{
                // Restarting only while the network is up stops cameras from being dropped merely
                // because the link is down. Dispose clears the timer under the same lock, so a pass
                // that ends after shutdown leaves it stopped.
                lock(this)
				{
                    if (_CheckDeviceAvailabilityTimer != null && NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
					{
                        _CheckDeviceAvailabilityTimer.Start();
					}
				}
			}
		}

		/// <summary>Dispose the component.</summary>
		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Dispose the component.</summary>
		/// <param name="isDisposing">Disposal indicator.</param>
		public void Dispose(bool isDisposing)
		{
			// Takes the same lock the Elapsed handler uses before restarting the timer, so the two
			// never interleave.
			lock(this)
			{
				if (!_IsDisposed)
				{
					// Ensure disposal is only run once.
					_IsDisposed = true;
					SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType,InstantiationState.Disposing);
					if (_DeviceSearchThread != null)
					{
						// A new delegate instance unsubscribes the handler because delegates
						// compare equal when their target and method match.
						_DeviceSearchThread.DeviceDiscovered -= new DeviceAdvertisementEvent(this._DeviceSearchThread_DeviceDiscovered);
						_DeviceSearchThread.Shutdown();
						_DeviceSearchThread = null;
					}

					if (_CheckDeviceAvailabilityTimer != null)
					{						
						_CheckDeviceAvailabilityTimer.Elapsed -= new ElapsedEventHandler(_CheckDeviceAvailabilityTimer_Elapsed);
						_CheckDeviceAvailabilityTimer.Stop();
						// Once this is null, an Elapsed pass still running skips the restart in
						// its finally block.
						_CheckDeviceAvailabilityTimer = null;
					}
				}
			}
		}
	
		/// <summary>
		/// Acts only while the timer is enabled. During a ping pass the timer is stopped, so a stop
		/// that arrives then leaves the list unchanged. A removed event is published for every key
		/// before the list is cleared.
		/// </summary>
		private void _DeviceSearchThread_ThreadStopped(object sender, EventArgs e)
		{
			if (_CheckDeviceAvailabilityTimer != null && _CheckDeviceAvailabilityTimer.Enabled)
			{
				_CheckDeviceAvailabilityTimer.Stop();
                lock (this._AxisCameraList)
                {
                    foreach (string aSerialNumber in this._AxisCameraList.Keys)
                    {
                        EventMediatorFacade.Publish(new AxisCameraRemovedEventArgs(aSerialNumber));
                    }
                    this._AxisCameraList.Clear();
                }
			}
		}

		private void _DeviceSearchThread_ThreadStarted(object sender, EventArgs e)
		{
			// Begins availability checks when the search thread starts, unless the timer is
			// already running or the manager has been disposed.
			if (_CheckDeviceAvailabilityTimer != null && !_CheckDeviceAvailabilityTimer.Enabled)
			{
				_CheckDeviceAvailabilityTimer.Start();
			}
		}

        private void _DeviceSearchThread_DeviceDiscovered(object sender, DeviceAdvertisementEventArgs args)
		{
			// Fetches the description document synchronously on the event's thread. Request or
			// response exceptions propagate to whoever raised DeviceDiscovered.
			HttpWebRequest documentRequest = (HttpWebRequest)WebRequest.Create(args.URI);
			
			HttpWebResponse documentResponse = (HttpWebResponse)documentRequest.GetResponse();
			TextReader sr = new StreamReader(documentResponse.GetResponseStream());
			
			// The parser closes the reader itself and returns null if parsing fails or no DEVICE
			// element is found. The advertisement's expiry time is copied onto the device.
			UPnPDevice aUPnPDevice = DeviceDescriptionDocumentReader.ParseDeviceDescriptionDocument(sr, args.ExpiryTime);
			documentResponse.Close();
			if (aUPnPDevice == null)
			{
				return;
			}
			// Attached so HandleAdvertisedUPnPDevice can take the host from the advertised URI.
			aUPnPDevice.AdvertisementInfo = args;

			HandleAdvertisedUPnPDevice(aUPnPDevice);
		}

		#endregion Initialisation and Disposal Methods
		
        #region Shutdown
		/// <summary>
		/// Shuts down the camera manager.
		/// </summary>
		public void Shutdown() 
		{
			Dispose();
		}
		#endregion Shutdown

        /// <summary>
        /// Current axis camera on the ethernet port
        /// </summary>
        /// <param name="uPnPDevice"></param>
        private void HandleAdvertisedUPnPDevice(UPnPDevice uPnPDevice)
        {
            // Check for camera details...
            DeviceAdvertisementEventArgs args = uPnPDevice.AdvertisementInfo;
            // Matches "Axis" anywhere in the friendly name, ignoring case, so "AXIS 211 Network
            // Camera" matches. A null friendly name makes IsMatch throw ArgumentNullException.
            Regex CameraRegex = new Regex("Axis", RegexOptions.IgnoreCase);

            if (CameraRegex.IsMatch(uPnPDevice.FriendlyName))
            {
				   string aCameraURI;
				   bool isMediaPlayerCompatible = false;
                   // A null model number falls to the default case, because switching on a null
                   // string selects default.
                   switch (uPnPDevice.ModelNumber)
                   {
						case "206":
						case "211":	// The 206 and 211 require the mjpeg URI
							// These models get an HTTP MJPEG address and keep
							// isMediaPlayerCompatible false.
							aCameraURI = "http://" + args.URI.Host.ToString() + "/axis-cgi/mjpg/video.cgi";
							string aSerialNumber = uPnPDevice.SerialNumber;
							AxisCamera anAxisCamera = new AxisCamera(uPnPDevice.FriendlyName, aCameraURI, uPnPDevice.ModelNumber, isMediaPlayerCompatible, aSerialNumber); 
                            AddAxisCamera(anAxisCamera);
							break;
						case "241Q":
						case "241QA":
						case "243Q":
						case "243QA":
						case "240Q":
						case "240QA":
							isMediaPlayerCompatible = true;
							for(int aChannel = 1; aChannel < 5; aChannel++)
							{
								aCameraURI = "axrtpu://" + args.URI.Host.ToString() + "/mpeg4/" + aChannel + "/media.amp";
								aSerialNumber = uPnPDevice.SerialNumber + "-" + aChannel;
                                anAxisCamera = new AxisCamera(uPnPDevice.FriendlyName, aCameraURI, uPnPDevice.ModelNumber, isMediaPlayerCompatible, aSerialNumber);
								AddAxisCamera(anAxisCamera);
							}
							break;
						default:
							// Any other model gets a single MPEG-4 entry keyed by the plain serial
							// number.
							aCameraURI = "axrtpu://" + args.URI.Host.ToString() + "/mpeg4/media.amp";

							isMediaPlayerCompatible = true;
							aSerialNumber = uPnPDevice.SerialNumber;
                            anAxisCamera = new AxisCamera(uPnPDevice.FriendlyName, aCameraURI, uPnPDevice.ModelNumber, isMediaPlayerCompatible, aSerialNumber);
							AddAxisCamera(anAxisCamera);
							break;
				   }  
             }
        }

        /// <summary>
        /// Remove axis camera discovered on the ethernet port when it has been unadvertised.
        /// </summary>
        /// <param name="uPnPDevice"></param>
        private void HandleUnadvertisedUPnPDevice(UPnPDevice uPnPDevice)
        {
            // Check for camera details...
            Regex CameraRegex = new Regex("Axis", RegexOptions.IgnoreCase);
            if (CameraRegex.IsMatch(uPnPDevice.FriendlyName))
            {
                string aSerialNumber;

                // Builds the same keys that HandleAdvertisedUPnPDevice creates. Models 206 and 211
                // fall under default because their key is the plain serial number.
                switch (uPnPDevice.ModelNumber)
                {
					case "241Q":
					case "241QA":
					case "243Q":
					case "243QA":
					case "240Q":
					case "240QA":
						for (int aChannel = 1; aChannel < 5; aChannel++)
						{
							aSerialNumber = uPnPDevice.SerialNumber + "-" + aChannel;
							RemoveAxisCamera(aSerialNumber);
						}
						break;
					default:
						aSerialNumber = uPnPDevice.SerialNumber;
						RemoveAxisCamera(aSerialNumber);
						break;
                }   
            }
        }


        /// <summary>
        /// Removes the spcecified AxisCamera
        /// </summary>
        /// <param name="serialNumber"></param>
        private void RemoveAxisCamera(string serialNumber)
        {
            lock (this._AxisCameraList)
            {
                // A removed event is published only when the key existed, so repeated removals of
                // one serial publish only once.
                if (this._AxisCameraList.ContainsKey(serialNumber))
                {
                    this._AxisCameraList.Remove(serialNumber);
                    EventMediatorFacade.Publish(new AxisCameraRemovedEventArgs(serialNumber));
                }
            }
        }

        /// <summary>
        /// Add an axis camera to the list if it is not already present
        /// </summary>
        /// <param name="axisCamera"></param>
        private void AddAxisCamera(AxisCamera axisCamera)
        {
            string key = axisCamera.SerialNumber;
            lock (this._AxisCameraList)
            {
                // The first entry for a key wins. Rediscovering the same serial keeps the existing
                // camera, even if its URI differs, and publishes nothing.
                if (!this._AxisCameraList.ContainsKey(key))
                {
                    this._AxisCameraList.Add(key, axisCamera);
                    EventMediatorFacade.Publish(new AxisCameraAddedEventArgs(key));
                }
            }
        }

        /// <summary>
        /// remove all axis cameras that cannot be pinged
        /// </summary>
        public void RemoveUnpingableCameras()
        {
            // Iterates a separate address list, so no lock is held while pinging. The network
            // check before each address ends the pass early if the link drops.
            foreach (IPAddress ipAddress in this.GetAxisCameraIPAddresses())
            {
                // check that network is still present
                if (!NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
                {
                    return;
                }

                // if the camera can no longer be pinged remove it
                if (!this.CanPing(ipAddress))
                {
                    lock (this._AxisCameraList)
                    {
                        // Serials are collected first because removing from the dictionary while
                        // enumerating Values would throw InvalidOperationException.
                        // RemoveAxisCamera takes the same lock again, which Monitor allows on the
                        // same thread.
                        List<string> aSerialNumberList = new List<string>();

                        foreach (AxisCamera anAxisCamera in this._AxisCameraList.Values)
                        {
                            // The static Equals handles null addresses and otherwise uses
                            // IPAddress value equality.
                            if (Equals(anAxisCamera.IPAddress, ipAddress))
                            {
                                aSerialNumberList.Add(anAxisCamera.SerialNumber);
                            }
                        }

                        foreach (string aSerialNumber in aSerialNumberList)
                        {
                            RemoveAxisCamera(aSerialNumber);
                        }

                    }

                }
            }

        }

        /// <summary>
        /// returns true if the specified IP address can be pinged
        /// </summary>
        /// <param name="ipAddress"></param>
        private bool CanPing(IPAddress ipAddress)
        {
            // Sends up to three echo requests with a 50 ms timeout each and returns true on the
            // first success. The worst case is about 150 ms of waiting before false.
            int ipAddressPings = 3;
            Ping ping = new Ping();

            try
            {
                for (int i = 0; i < ipAddressPings; i++)
                {
                    PingReply pingReply = ping.Send(ipAddress, 50);
                    if (pingReply.Status == IPStatus.Success)
                    {
                        return true;
                    }
                }
            }
            catch (ThreadInterruptedException iEx)
            {
                throw iEx;
            }
            catch (ThreadAbortException taEx)
            {
                throw taEx;
            }
            catch (Exception)
            {
                // Any other exception is logged and the method returns false, so a ping error
                // counts the host as unreachable and its cameras are removed.
                TraceLogFilter.WriteLine(TraceLevel.Error,"Ping Exception when pinging Could not ping {0}",ipAddress);
            }
            finally
            {
                // Runs on the early true return as well as on failure.
                ping.Dispose();
            }
			
            return false;
        }
 
    }
}
