using System;
using System.Net ;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Threading;
using System.Collections ;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text ;

using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common ;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.TraceLoggingFilters;
using Torrimex.Toolkit.NetworkTools;
using Torrimex.Obdatra.DeviceManagement.Common;

namespace Torrimex.Obdatra.DeviceManagement
{
	/// <summary>
	/// Listens for discovery packets of torrimex devices
	/// </summary>
	public class DeviceSearchThread
	{
		#region UPNP Members

		/// <summary>
		/// Backing value for UPNPMaximumWait; the setter keeps it between 1 and 60, except that 0
		/// is stored as given.
		/// </summary>
		private int _UPNPMaximumWait = 5;

		/// <summary>
		/// Max length of time that a device can take to respond to an M-SEARCH request.
		/// The default value is 5 seconds and the maximum value is capped at 60 seconds.
		/// </summary>
		public int UPNPMaximumWait 
		{
			get
			{
				return _UPNPMaximumWait;
			}
			set
			{
				// A negative value becomes 1 and anything over 60 becomes 60, so -5 gives 1 and 90
				// gives 60.
				if (value < 0) 
				{
					_UPNPMaximumWait = 1 ;
				} 
				else if (value > 60) 
				{
					_UPNPMaximumWait = 60 ;
				}
				else
				{
					_UPNPMaximumWait = value ;
				}
			}
		}
		/// <summary>
		/// The multicast network address where the UPNP data is sent
		/// </summary>
		private static readonly IPEndPoint myUPnPMulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

		#endregion /* UPNP Members */

		#region Members
		/// <summary>
		/// is the task running
		/// </summary>
		private bool myKeepRunning = true;
		private System.Threading.Thread myListeningThread = null;
		/// <summary>
		/// Wait event for whole class
		/// </summary>
		protected ManualResetEvent myShutdownHandle = new  ManualResetEvent(false);

		/// <summary>
		/// delegate called for device discovery
		/// </summary>
		private DeviceAdvertisementEvent DeviceDiscoveredHandler ;
		/// <summary>
		/// delegate called for service discovery
		/// </summary>
		private ServiceAdvertisementEvent ServiceDiscoveredHandler;
		/// <summary>
		/// Passed by ref to ReceiveFrom, which overwrites it with each sender's address, so after
		/// the first reply it no longer holds the multicast address.
		/// </summary>
		private EndPoint _RemoteEndPoint = null;

		public NetworkAvailabilityHandler _NetworkAvailabilityHandler;

		#endregion /* Members */ 

		#region Events

		/// <summary>
		/// This event is triggered when a new Device is detected on the local Network
		/// </summary>
		public event Torrimex.Obdatra.DeviceManagement.DeviceAdvertisementEvent DeviceDiscovered
		{
			add 
			{
				lock(this) 
				{
					DeviceDiscoveredHandler += value;
				}
			}
			remove 
			{
				lock(this) 
				{
					DeviceDiscoveredHandler -= value;
				}
			}
		}
		/// <summary>
		/// This event is triggered when a new Service is detected on the local Network
		/// </summary>
		public event Torrimex.Obdatra.DeviceManagement.ServiceAdvertisementEvent ServiceDiscovered
		{
			add 
			{
				lock(this) 
				{
					ServiceDiscoveredHandler += value;
				}
			}
			remove 
			{
				lock(this) 
				{
					ServiceDiscoveredHandler -= value;
				}
			}
		}

		public EventHandler ThreadStarted;
		public EventHandler ThreadStopped;

		#endregion // end of Events

		#region Public Methods


		/// <summary>
		/// Subscribes to availability changes before the first check, so a change arriving just
		/// after subscribing still reaches this object.
		/// </summary>
		public void Initialise()
		{
            _RemoteEndPoint = new IPEndPoint(myUPnPMulticastEndPoint.Address, myUPnPMulticastEndPoint.Port);
			_NetworkAvailabilityHandler = NetworkAvailabilityHandler.Instance ;
			// Removed first, so that Initialise called again subscribes each handler only once.
			_NetworkAvailabilityHandler.NetworkAvailable -= new NetworkAvailabilityHandler.AvailabilityChangedHandler(this.HandleNetworkAvailable);
			_NetworkAvailabilityHandler.NetworkUnavailable -= new NetworkAvailabilityHandler.AvailabilityChangedHandler(this.HandleNetworkUnavailable);
			_NetworkAvailabilityHandler.NetworkAvailable += new NetworkAvailabilityHandler.AvailabilityChangedHandler(this.HandleNetworkAvailable);
			_NetworkAvailabilityHandler.NetworkUnavailable += new NetworkAvailabilityHandler.AvailabilityChangedHandler(this.HandleNetworkUnavailable);

			if ( _NetworkAvailabilityHandler.IsNetworkAvailable)
			{
				// Starts the listener at once when the network is already up, because the
				// NetworkAvailable event will not fire for a state that already holds.
				HandleNetworkAvailable();
			}

		}

		private void HandleNetworkAvailable() 
		{
			myKeepRunning = true;

			// A thread is only created when none is held or the one held has ended; after Shutdown
			// the field is cleared by ThreadKiller.Kill, so a fresh thread is made on the next
			// availability. A listener that is still running is left as it is.
			if ( myListeningThread == null || !myListeningThread.IsAlive)
			{
				myListeningThread = new Thread(new ThreadStart(this.UPNPSearchOnAddress));
				myListeningThread.Name = "UPnP Search Listener";
				myListeningThread.IsBackground = true;
				
			}
			else
			{
				return;
			}

			myListeningThread.Start();
			TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Info, "UPnP Search Listener started up");

            if (ThreadStarted != null)
            {
                ThreadStarted(this, EventArgs.Empty);
            }

		}

		private void HandleNetworkUnavailable() 
		{
			TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Info, "Handle Network Unavailable called in UPnP Search Listener");
			Shutdown();

		}

        /// <summary>
		/// Stops the Search Listener thread
		/// </summary>
		public void Shutdown()
		{
			TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Info, "UPnP Search Listener being shut down");            			
            // Locks on the instance, the same lock the event add and remove accessors take.
            lock(this)
			{
				if (myListeningThread != null)
				{
					// Clears the loop flag and sets the handle before the thread is killed, so a
					// loop that checks either one can end on its own.
					myKeepRunning = false;
					this.myShutdownHandle.Set() ;
					ThreadKiller.Kill(ref myListeningThread);

                    if (ThreadStopped != null)
                    {
                        ThreadStopped(this, EventArgs.Empty);
                    }
				}

			}		
		}

		#endregion /* Public Methods */
		
		#region Multicast Search Methods

		

		#region Thread Entry Points and Core Thread Routines (UPnPSearchOnAddress())

		/// <summary>
		/// thread entry point to perform SSDP search on each local IP address
		/// </summary>
		internal void UPNPSearchOnAddress()
		{	
            
			ThreadMonitor.LogThreadID(Thread.CurrentThread);
			// The lock on the type lets only one instance at a time run a search pass in the
			// process, even with several DeviceSearchThread objects.
			lock(typeof(DeviceSearchThread))
			{
				if ( !NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
				{
					return ;
				}

				IList<IPAddress> iplist = IPAddressListHelper.IPAddressList;

                // The loopback address is appended so devices on this machine answer too; this
                // changes the list returned by IPAddressListHelper.IPAddressList.
                iplist.Add(IPAddress.Loopback);

                // The while has no braces, so its body is the whole try statement below; each pass
                // searches every address, then sleeps two minutes.
                while (myKeepRunning)

				try
				{
					foreach( IPAddress address in iplist)
					{

                        SearchParameters searchParameters = new SearchParameters(address, "ssdp:all");
                        searchParameters.MaximumWait = UPNPMaximumWait;
						Socket socket = null ;
						Timer searchTimer = null ;
						searchParameters.SearchComplete = false;
					
						try
						{
                       		// Loop receiving on the socket until the timer expires. 
							int numberOfReplies = 0 ;
							byte[] data = new byte[2048];
						
							// Prepare the socket
							socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            SocketManager.Instance.RegisterSocket(socket);
							socket.Bind(new IPEndPoint(searchParameters.LocalAddress,0));
						
							MulticastOption multicastOption = new MulticastOption(myUPnPMulticastEndPoint.Address , searchParameters.LocalAddress);
							socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,multicastOption);
							// A multicast TTL of 4 lets the search cross up to four routers.
							socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive,4);
							// Sends the multicast out through the adapter this socket is bound to,
							// not through the default route.
							socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,searchParameters.LocalAddress.GetAddressBytes());
						
							socket.Blocking = false;		// non-blocking receive
						
							// Set off the UPnP search
							SendUPNPDeviceSearchMessage(socket, searchParameters.SearchString ,searchParameters.MaximumWait);					
						
							// The timer fires after twice (MX + 1) seconds; with the default MX of
							// 5 that is (5 + 1) * 1000 * 2 = 12000 ms, after which OnTimerEvent
							// ends the receive loop.
							searchTimer = new Timer(new TimerCallback(this.OnTimerEvent), searchParameters , (searchParameters.MaximumWait+1)*1000*2 , Timeout.Infinite);
							while ( !searchParameters.SearchComplete)//we are searching Forever on the address
							{
								// each message may contain multiple searchReplies, in multicast datagrams
							
								// allow sleep to reduce CPU load
								// this is ok for UPnP search as replies may take several hundred ms
								if ( socket.Poll(200, SelectMode.SelectRead))
								{
									while ( socket.Available>0)
									{

										// Any datagram longer than the 2048-byte buffer makes a
										// non-blocking UDP ReceiveFrom throw, and the catch below
										// skips the rest of that address.
										int numBytes = socket.ReceiveFrom(data,ref _RemoteEndPoint);
								
										// ensure we don't go beyond the end of the receive buffer!
                                        int nRead = numBytes < data.Length ? numBytes : data.Length;
										// A datagram over 512 bytes is skipped, and the search goes
										// on with the next one.
										if (nRead>512) // OH&S don't x date w/ huge datagrams (packets)
										{
											continue ;
										}
										if (nRead > 0)
										{
											MemoryStream msData = new MemoryStream(data, 0 , nRead , false);
										
											// A datagram can hold several replies in a row, so
											// parsing goes on until the stream is used up.
											while ( msData.Position < nRead)
											{
												// construct a search reply object and add to the search reply list
												ProcessSearchMessage(ParseSearchMessage(msData));
												Thread.Sleep(10);
											}
										
										
											numberOfReplies++;
										}
									}
								}
							}
							
							TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Info, "Device search from LocalEndpoint {0} : Complete" , searchParameters.LocalAddress.ToString()) ;
						}
						catch(ThreadInterruptedException tiex)
						{
							// Rethrows interrupt and abort so the outer handler can end the
							// thread; the bare catch below would otherwise swallow them.
							throw tiex;
						}
						catch(ThreadAbortException taex)
						{
							throw taex ;
						}
						catch(Exception ex)
						{
							ExceptionManager.Publish( new DeviceManagementException( "Error searching for devices..", ex )) ;
						}
						finally
						{
							// stop the timer
							if ( searchTimer !=null)
							{
								// Disposed before the socket is closed, so the callback cannot
								// mark a later search complete.
								searchTimer.Dispose();
							}

							if ( socket != null)
							{
								SocketManager.Instance.UnregisterSocket(socket);
								try
								{
									if ( socket != null)
									{
										socket.Shutdown(SocketShutdown.Both);
									}

								}
								catch
								{
								}
								try
								{
									if ( socket != null)
									{
										socket.Close();
									}

								}
								catch
								{
								}
							}
						}
					}
					// Waits two minutes between passes over all addresses; an interrupt or abort
					// during the wait ends the thread.
					Thread.Sleep(new TimeSpan(0,2,0));
				}
				catch(ThreadInterruptedException)
				{
					return ;
				}
				catch (ThreadAbortException)
				{
					return ;
				}
				catch
				{

				}					

			}
		}

		#endregion /* Thread Entry Points and Core Thread Routines */
		#region Device Advertisement Routines

		/// <summary>
		/// Scoped device search with specific search string
		/// </summary>
		/// <param name="socket">Socket bound to the local adapter</param>
		/// <param name="queryString">Valid UPnP Search string</param>
		/// <param name="replyIntervalSeconds">Max timeout in seconds that a device can wait</param>
		private void SendUPNPDeviceSearchMessage(Socket socket , string queryString, int replyIntervalSeconds)
		{

			// format and send a multicast datagram to discover devices on the net
			
			byte[] bData = new byte[128];
			// The request is written into a fixed 128-byte buffer; a MemoryStream over a fixed
			// array cannot grow, so a longer search string makes the write fail.
			MemoryStream msData = new MemoryStream(bData);
			StreamWriter tw = new StreamWriter(msData, Encoding.ASCII);
			
			tw.WriteLine("M-SEARCH * HTTP/1.1");
			tw.WriteLine("MX: {0}",replyIntervalSeconds);
			tw.WriteLine("ST: {0}",queryString);
			tw.WriteLine("HOST: {0}",myUPnPMulticastEndPoint.ToString());					// must be specified
			tw.WriteLine("MAN: \"ssdp:discover\"");
			// The two blank lines end the request; the first empty line closes the header block.
			tw.WriteLine("");						// end
			tw.WriteLine("");						// end
			tw.Flush();

			// The search is sent twice because UDP may drop a datagram; DontRoute keeps it on the
			// local link.
			socket.SendTo(bData, (int)msData.Position , SocketFlags.DontRoute, myUPnPMulticastEndPoint);
			socket.SendTo(bData, (int)msData.Position , SocketFlags.DontRoute, myUPnPMulticastEndPoint);


            TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Info, "Device search sent from LocalEndpoint {0}:{1} " ,
                                                          ((IPEndPoint) socket.LocalEndPoint).Address.ToString(), ((IPEndPoint) socket.LocalEndPoint).Port) ;


		}
		/// <summary>
		/// Our device search interval elapsed
		/// </summary>
		/// <param name="state"></param>
		private void OnTimerEvent(object state)
		{
	
			SearchParameters searchParameters = state as SearchParameters ;
			// Runs on a timer thread; the receive loop reads SearchComplete from another thread to
			// know it should stop.
			searchParameters.SearchComplete = true ;
		}
	
		#endregion /* Device Advertisement Routines */
	

		#region SSDP Message Parsing and Handling

		/// <summary>
		/// Parses an SSDP message into a dictionary of key/value pairs.
		/// </summary>
		/// <param name="message">Stream containing the message</param>
		/// <returns>Dictionary of the key/value items - value may be null</returns>
		private static IDictionary ParseSearchMessage(Stream message)
		{
			IDictionary ssdpMessage = null;

			// Returns null for an empty stream; the caller ignores null messages.
			if (message.Length < 1) 
			{
			    return null;
			}

			StreamReader stream = new StreamReader(message , Encoding.ASCII );

			// read the first line (the header) and analyze
			string headerText = stream.ReadLine();

			// Only HTTP 200 replies are parsed; anything else is logged with the rest of the
			// stream and dropped.
			if ( headerText.StartsWith ("HTTP/1.1 200 OK"))
			{

				string ssdpExtensionString = null;
				// Returns the map only when a blank line ends the header block; if the stream runs
				// out first, null is returned below and the headers are dropped.
				while((ssdpExtensionString = stream.ReadLine()) != null)
				{
					int length = ssdpExtensionString.Length;
					// sanity check the SSDP response
					if (length == 0)
					{
						// found end of search
						return ssdpMessage;
					}
					else
					{
					    // Splits on the first colon, so a value such as a URL that contains colons
					    // keeps them.
					    int index = ssdpExtensionString.IndexOf(':', 0);
					
					    if (index > 0)
					    {
						    if ( ssdpMessage == null)
						    {
							    ssdpMessage = new ListDictionary();
						    }

						    // generic header/value -- add to a neutral dictionary
						    // Keys are upper-cased, so USN, LOCATION, ST and CACHE-CONTROL match
						    // whatever case the device sent; a repeated header makes Add throw.
						    ssdpMessage.Add(ssdpExtensionString.Substring(0 ,index).Trim().ToUpperInvariant() , ssdpExtensionString.Substring(index+1,ssdpExtensionString.Length-(index+1)).Trim());
					    }
					}
				}
			}
			else
			{
				TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Warning, "Unexpected Search response {0}\n{1} " , headerText , stream.ReadToEnd());
			}

			
			return null;
		}

		/// <summary>
		/// Process the parsed SSDP messages. This discover specifically SSDP messages that
		/// are responses to M-SEARCH messages that this object sent.
		/// </summary>
		/// <param name="message">Parsed SSDP message</param>
		private void ProcessSearchMessage(IDictionary message)
		{
			if (message == null) 
			{
				return ;
			}
			
			// USN - Unique Service Name - follows the form of:
			// uuid:device-UUID::upnp:rootdevice
			char[] arrColon = new char[] {':'};
			// "uuid:abc::upnp:rootdevice" splits into "uuid", "abc", "", "upnp", "rootdevice", so
			// index 1 is the device UUID.
			string[] parsedUsn = ((string)message["USN"]).Split(arrColon);

			string uuid = parsedUsn[1] ; 
			string uriBaseURL = message["LOCATION"].ToString();
			// A device on this machine may report a loopback location; it is rewritten to the
			// first local address so the URI can be used from other hosts.
			if ( uriBaseURL.StartsWith("http://127.0.0.1"))
			{
			    IPAddress parentIpAddress = IPAddressListHelper.IPAddressList[0];
                message["LOCATION"] = uriBaseURL.Replace("http://127.0.0.1" , "http://" + parentIpAddress.ToString());
			}
			Uri uri = new Uri((string)message["LOCATION"]) ;
            // "max-age=1800" splits on '=' into "max-age" and "1800", giving an expiry 1800
            // seconds from now.
            string cacheControl = ((string)message["CACHE-CONTROL"]).Split(new[] { '=' })[1];
			
			DateTime expiryTime = DateTime.UtcNow.AddSeconds(double.Parse(cacheControl)) ;

            string DeviceType = ((string)message["ST"]).Trim();
      
			bool isRootDevice = false ;
			
			TraceLogFilters.DeviceSearch.WriteLine(TraceLevel.Verbose, "M-SEARCH response Type: {0} UUID: {1}: " , DeviceType , uuid) ;
			if ( DeviceType != null && DeviceType.Equals("upnp:rootdevice"))
			{
				isRootDevice = true ;
			}
		

            // A service type contains ":service:"; root devices are always reported as devices.
            if (!isRootDevice && DeviceType.IndexOf(":service:") != -1)
            {
				ServiceAdvertisementEventArgs serviceAdvertisementEventArgs = new ServiceAdvertisementEventArgs(uuid, DeviceType , uri);
				// Yep a service
				OnServiceDiscovered(serviceAdvertisementEventArgs);
			}		
			else
			{
				// it's something else, probably a device ...
				string deviceType = "";
				// Only types containing ":device:" are kept, so a UUID-only search target gives an
				// empty DeviceType.
				if (DeviceType.IndexOf(":device:") != -1)
				{
					deviceType = DeviceType;
				}

				DeviceAdvertisementEventArgs deviceAdvertisementEventArgs = new DeviceAdvertisementEventArgs();
				deviceAdvertisementEventArgs.UUID			= uuid ;
				deviceAdvertisementEventArgs.DeviceType		= deviceType ;
				deviceAdvertisementEventArgs.ExpiryTime		= expiryTime ;
				deviceAdvertisementEventArgs.IsRootDevice	= isRootDevice;
				deviceAdvertisementEventArgs.URI			= uri;
	
				OnDeviceDiscovered(deviceAdvertisementEventArgs);
			}
	
			
		}

		#endregion /* SSDP Message Parsing and Handling */
		#region Event Handlers For Services and Devices

		/// <summary>
		/// Event raised when a Device Advertisement has been detected
		/// </summary>
		/// <param name="args">DeviceAdvertisementEventArgs</param>
		protected virtual void OnDeviceDiscovered(DeviceAdvertisementEventArgs args)
		{
			// Handler exceptions are published and not rethrown, so a failing subscriber does not
			// stop the search loop; interrupt and abort still pass through.
			try
			{
				if ( DeviceDiscoveredHandler != null)
				{
					DeviceDiscoveredHandler(this , args);
				}

			}
			catch(ThreadInterruptedException tiex)
			{
				throw tiex;
			}
			catch(ThreadAbortException taex)
			{
				throw taex ;
			}
			catch( Exception ex)
			{

				ExceptionManager.Publish( new DeviceManagementException( "Error reporting new Device..", ex )) ;
			}
		}

		/// <summary>
		/// Raised when a Service has been discovered.
		/// </summary>
		/// <param name="args">ServiceAdvertisementEventArgs</param>
		protected virtual void OnServiceDiscovered(ServiceAdvertisementEventArgs args)
		{
			try
			{
				if ( ServiceDiscoveredHandler != null)
				{
					ServiceDiscoveredHandler(this , args);
				}

			}
			catch(ThreadInterruptedException tiex)
			{
				throw tiex;
			}
			catch(ThreadAbortException taex)
			{
				throw taex ;
			}
			catch( Exception ex)
			{
				ExceptionManager.Publish( new DeviceManagementException( "Error reporting new Service..", ex )) ;
			}					
		}

		#endregion /* Event Handlers For Services and Devices */

		#endregion /* Multicast Search Methods */
	}

}
