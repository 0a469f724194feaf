using System.Net;
using System.Net.Sockets;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Sends data blobs to the instruments on the LAN through UDP broadcast
	/// </summary>
	public class DiscoverClient
	{
		private static int port = 3333;
		private static IPAddress broadcastAddress = IPAddress.Broadcast;

		/// <summary>
		/// The UDP port the instruments listen on
		/// </summary>
		public static int Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
			}
		}

		/// <summary>
		/// The address the blobs are sent to; the limited broadcast address 255.255.255.255 by default
		/// </summary>
		public static IPAddress BroadcastAddress
		{
			get
			{
				return broadcastAddress;
			}
			set
			{
				broadcastAddress = value;
			}
		}

		/// <summary>
		/// Broadcasts a data blob from any local interface
		/// </summary>
		/// <param name="bytes">The data blob</param>
		/// <param name="length">The number of bytes of the blob to send</param>
		public static void Send(byte[] bytes, int length)
		{
			Send(bytes, length, IPAddress.Any);
		}

		/// <summary>
		/// Broadcasts a data blob from a given local interface
		/// </summary>
		/// <param name="bytes">The data blob</param>
		/// <param name="length">The number of bytes of the blob to send</param>
		/// <param name="interfaceAddress">The local IP address to send from</param>
		public static void Send(byte[] bytes, int length, IPAddress interfaceAddress)
		{
			UdpClient client = new UdpClient(new IPEndPoint(interfaceAddress, 0));
			try
			{
				client.EnableBroadcast = true;
				client.Send(bytes, length, new IPEndPoint(broadcastAddress, port));
			}
			finally
			{
				client.Close();
			}
		}
	}
}
