// Replacement for the maker's toolkit network availability handler, which this library cannot
// have: it follows System.Net.NetworkInformation.
using System.Net.NetworkInformation;

namespace Torrimex.Toolkit.NetworkTools
{
	public class NetworkAvailabilityHandler
	{
		public delegate void AvailabilityChangedHandler();

		public static readonly NetworkAvailabilityHandler Instance = new NetworkAvailabilityHandler();

		private bool _IsNetworkAvailable;

		/// <summary>Raised when the network becomes available.</summary>
		public event AvailabilityChangedHandler NetworkAvailable;
		/// <summary>Raised when the network stops being available.</summary>
		public event AvailabilityChangedHandler NetworkUnavailable;

		private NetworkAvailabilityHandler()
		{
			_IsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
			NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
		}

		/// <summary>The availability that the events last announced.</summary>
		public bool IsNetworkAvailable
		{
			get { return _IsNetworkAvailable; }
		}

		private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			// The runtime may report the same availability again: only a change is announced.
			if (e.IsAvailable == _IsNetworkAvailable)
			{
				return;
			}
			_IsNetworkAvailable = e.IsAvailable;
			AvailabilityChangedHandler handler = e.IsAvailable ? NetworkAvailable : NetworkUnavailable;
			if (handler != null)
			{
				handler();
			}
		}
	}
}
