// Stand-in for the LAN instruments (a device, not rebuilt): plays one or more instruments on
// loopback addresses so that the library and its example run on this machine. Each one
// broadcasts a version 2 settings blob every second to DeviceMonitor's port, applies the
// settings and identify datagrams that DiscoverClient sends for its MAC, and answers the
// firmware update page on port 80 of its own address.
//
// Usage: mono Instruments.exe <broadcast address> <MAC>,<model>,<serial>,<own address>,<firmware> ...
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Agilent.Synthetic.DeviceDiscovery;

namespace Instruments
{
	class Instrument
	{
		const int baseByte = 0x29;
		public byte[] Mac;
		public string MacText, Model, Serial, Firmware, Hostname;
		public IPAddress Address;
		public bool Identify = false, Dhcp = true, AutoIP = true;
		public IPAddress DefaultIP = IPAddress.Parse("192.168.10.10"), DefaultSubnet = IPAddress.Parse("255.255.0.0"), DefaultGateway = IPAddress.Any;
		public string StoredHostname, Name = "", Password = "agilent";

		public Instrument(string spec)
		{
			string[] parts = spec.Split(',');
			Mac = MACAddress.Parse(parts[0]).Bytes;
			MacText = parts[0];
			Model = parts[1];
			Serial = parts[2];
			Address = IPAddress.Parse(parts[3]);
			Firmware = parts[4];
			Hostname = StoredHostname = "inst-" + Serial;
		}

		public byte[] Blob()
		{
			byte[] b = new byte[0x253];
			b[baseByte + 3] = 2;
			Array.Copy(Mac, 0, b, baseByte + 4, 6);
			b[baseByte + 10] = Identify ? (byte)1 : (byte)0;
			Put(b, 12, Model, 64);
			Put(b, 76, Serial, 64);
			Array.Copy(Address.GetAddressBytes(), 0, b, baseByte + 140, 4);
			Array.Copy(IPAddress.Parse("255.0.0.0").GetAddressBytes(), 0, b, baseByte + 144, 4);
			Put(b, 152, Hostname, 128);
			Put(b, 280, Firmware, 32);
			b[baseByte + 344] = Dhcp ? (byte)1 : (byte)0;
			b[baseByte + 345] = AutoIP ? (byte)1 : (byte)0;
			Array.Copy(DefaultIP.GetAddressBytes(), 0, b, baseByte + 348, 4);
			Array.Copy(DefaultSubnet.GetAddressBytes(), 0, b, baseByte + 352, 4);
			Array.Copy(DefaultGateway.GetAddressBytes(), 0, b, baseByte + 356, 4);
			Put(b, 360, StoredHostname, 128);
			Put(b, 488, Name, 64);
			return b;
		}

		/// <summary>Applies a datagram from DiscoverClient when it carries this instrument's MAC</summary>
		public void Apply(byte[] b)
		{
			for (int i = 0; i < 6; i++)
				if (b[baseByte + 4 + i] != Mac[i])
					return;
			string tag = Encoding.ASCII.GetString(b, 4, 4);
			if (tag == "IDNT")
			{
				Identify = b[baseByte + 10] != 0;
				Console.WriteLine(MacText + ": identify " + (Identify ? "on" : "off"));
				return;
			}
			// Offsets of the version 1 and version 2 layouts; in version 2 the password follows the firmware revision
			bool v1 = b[baseByte + 3] == 1;
			int flags = v1 ? 312 : 344, addresses = v1 ? 316 : 348;
			if (Get(b, v1 ? 280 : 312, 32) != Password)
			{
				Console.WriteLine(MacText + ": settings refused, wrong password");
				return;
			}
			Dhcp = b[baseByte + flags] != 0;
			AutoIP = b[baseByte + flags + 1] != 0;
			DefaultIP = new IPAddress(BitConverter.ToUInt32(b, baseByte + addresses));
			DefaultSubnet = new IPAddress(BitConverter.ToUInt32(b, baseByte + addresses + 4));
			DefaultGateway = new IPAddress(BitConverter.ToUInt32(b, baseByte + addresses + 8));
			string stored = Get(b, v1 ? 328 : 360, 128), name = Get(b, v1 ? 456 : 488, 64);
			if (stored != "*")
				StoredHostname = stored;
			if (name != "*")
				Name = name;
			Console.WriteLine(MacText + ": settings applied, stored hostname " + StoredHostname + ", name " + Name);
		}

		/// <summary>Answers update_firmware.html: it fails when no FTP server is given</summary>
		public void ServeWebPages()
		{
			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://" + Address + ":80/");
			http.Start();
			while (true)
			{
				HttpListenerContext context = http.GetContext();
				string server = context.Request.QueryString["ftpServer"];
				Console.WriteLine(MacText + ": " + context.Request.Url.PathAndQuery);
				// Success is reported whenever ftpServer is non-empty, without contacting that
				// server or loading any file, whereas a real instrument's result depends on the
				// download itself.
				string html = "<html><body>Firmware update " + (server == null || server == "" ? "has failed: no FTP server" : "succeeded") + "</body></html>";
				byte[] page = Encoding.ASCII.GetBytes(html);
				context.Response.OutputStream.Write(page, 0, page.Length);
				context.Response.Close();
			}
		}

		static void Put(byte[] b, int offset, string s, int length)
		{
			Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, length - 1), b, baseByte + offset);
		}

		static string Get(byte[] b, int offset, int length)
		{
			return Encoding.ASCII.GetString(b, baseByte + offset, length).Split('\0')[0];
		}
	}

	class Program
	{
		static void Main(string[] args)
		{
			IPAddress broadcast = IPAddress.Parse(args[0]);
			ArrayList instruments = new ArrayList();
			for (int i = 1; i < args.Length; i++)
			{
				Instrument instrument = new Instrument(args[i]);
				instruments.Add(instrument);
				Thread web = new Thread(new ThreadStart(instrument.ServeWebPages));
				web.IsBackground = true;
				web.Start();
			}

			UdpClient commands = new UdpClient();
			commands.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			commands.Client.Bind(new IPEndPoint(IPAddress.Any, DiscoverClient.Port));
			Thread listen = new Thread(delegate()
			{
				while (true)
				{
					IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
					byte[] b = commands.Receive(ref from);
					if (b.Length < 0x253)
						continue;
					lock (instruments)
						foreach (Instrument instrument in instruments)
							instrument.Apply(b);
				}
			});
			listen.IsBackground = true;
			listen.Start();

			Console.WriteLine("Broadcasting " + instruments.Count + " instrument(s) to " + broadcast + ":" + DeviceMonitor.Port + "; Ctrl+C stops");
			while (true)
			{
				lock (instruments)
					foreach (Instrument instrument in instruments)
					{
						UdpClient udp = new UdpClient(new IPEndPoint(instrument.Address, 0));
						udp.EnableBroadcast = true;
						byte[] blob = instrument.Blob();
						udp.Send(blob, blob.Length, new IPEndPoint(broadcast, DeviceMonitor.Port));
						udp.Close();
					}
				Thread.Sleep(1000);
			}
		}
	}
}
