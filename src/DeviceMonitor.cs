using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Listens for the settings blobs that the instruments broadcast and keeps the instruments found
	/// </summary>
	public class DeviceMonitor
	{
		/// <summary>
		/// The instruments found, <see cref="ReceivedSettings"/> keyed by their MAC string
		/// </summary>
		private static Hashtable devices = Hashtable.Synchronized(new Hashtable());
		private static int port = 3334;
		private static UdpClient listener = null;

		/// <summary>
		/// The instruments found so far, <see cref="ReceivedSettings"/> keyed by their MAC string
		/// </summary>
		public static Hashtable Devices
		{
			get
			{
				return devices;
			}
		}

		/// <summary>
		/// The UDP port on which the instruments' broadcasts are received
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
		/// Starts listening for the instruments' broadcasts
		/// </summary>
		public static void Start()
		{
			lock (devices.SyncRoot)
			{
				if (listener != null)
					return;
				listener = new UdpClient(new IPEndPoint(IPAddress.Any, port));
				Thread thread = new Thread(new ParameterizedThreadStart(Listen));
				thread.IsBackground = true;
				thread.Start(listener);
			}
		}

		/// <summary>
		/// Stops listening; the instruments found stay in <see cref="Devices"/>
		/// </summary>
		public static void Stop()
		{
			lock (devices.SyncRoot)
			{
				if (listener != null)
				{
					listener.Close();
					listener = null;
				}
			}
		}

		private static void Listen(object listening)
		{
			UdpClient client = (UdpClient)listening;
			while (true)
			{
				IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
				byte[] bytes;
				try
				{
					bytes = client.Receive(ref sender);
				}
				catch (Exception)
				{
					// Stop closes the client, which ends the receive
					return;
				}
				try
				{
					Received(new ReceivedSettings(bytes, InterfaceTo(sender.Address)));
				}
				catch (Exception) {}
			}
		}

		/// <summary>
		/// Adds a newly found instrument, or refreshes the one already known by that MAC
		/// </summary>
		private static void Received(ReceivedSettings settings)
		{
			lock (devices.SyncRoot)
			{
				ReceivedSettings known = (ReceivedSettings)devices[settings.MAC];
				if (known == null)
					devices[settings.MAC] = settings;
				else
					known.UpdateFrom(settings);
			}
		}

		/// <summary>
		/// Gets the local IP address the system would use to reach a given address
		/// </summary>
		private static IPAddress InterfaceTo(IPAddress address)
		{
			// Connecting a UDP socket sends nothing; it only picks the route and so the local address
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.Connect(new IPEndPoint(address, port));
				return ((IPEndPoint)socket.LocalEndPoint).Address;
			}
			finally
			{
				socket.Close();
			}
		}

		/// <summary>
		/// Tells an instrument to switch its identification on or off
		/// </summary>
		/// <param name="mac">The MAC address of the instrument</param>
		/// <param name="on">Whether identification should be on</param>
		public static void Identify(MACAddress mac, bool on)
		{
			// Laid out like the settings blob: the same header, a tag of its own, the MAC at
			// base + 4 and the flag at base + 10, where the broadcast reports identifyOn
			byte[] bytes = new byte[0x253];
			int baseByte = 0x29;
			Encoding.ASCII.GetBytes("LXI", 0, 3, bytes, 0);
			bytes[3] = 0xFF;
			Encoding.ASCII.GetBytes("IDNT", 0, 4, bytes, 4);
			Array.Copy(mac.Bytes, 0, bytes, baseByte + 4, 6);
			bytes[baseByte + 10] = on ? (byte)0x01 : (byte)0x00;

			ReceivedSettings known = (ReceivedSettings)devices[mac.ToString()];
			if (known != null)
				DiscoverClient.Send(bytes, bytes.Length, known.InterfaceAddress);
			else
				DiscoverClient.Send(bytes, bytes.Length);
		}
	}
}
