// Replacement for the maker's toolkit socket manager, which this library cannot have: it keeps
// the set of the program's open sockets.
using System.Collections.Generic;
using System.Net.Sockets;

namespace Torrimex.Toolkit.NetworkTools
{
	public class SocketManager
	{
		public static readonly SocketManager Instance = new SocketManager();

		private readonly HashSet<Socket> _Sockets = new HashSet<Socket>();

		public void RegisterSocket(Socket socket)
		{
			lock (_Sockets)
			{
				_Sockets.Add(socket);
			}
		}

		public void UnregisterSocket(Socket socket)
		{
			lock (_Sockets)
			{
				_Sockets.Remove(socket);
			}
		}
	}
}
