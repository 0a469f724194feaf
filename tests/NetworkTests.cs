/*
 * Runs discovery, settings, identify and firmware update over loopback, with the test itself
 * acting as the instruments. The constructor points DiscoverClient at loopback and at spare ports,
 * and empties the process-wide DeviceMonitor.Devices. It then binds a socket on
 * DiscoverClient.Port, so whatever the library sends can be read back with Received. Broadcast
 * sends blobs from Blobs.Make to DeviceMonitor.Port, and Discover waits until the monitor has
 * stored one. Dispose stops the monitor so that the next test's Start opens a new listener: Start
 * returns at once while a listener is still set.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Agilent.Synthetic.DeviceDiscovery.Tests
{
	/// <summary>
	/// Discovery, sending, identify and firmware update over loopback: the test plays the instruments
	/// </summary>
	public class NetworkTests : IDisposable
	{
		/// <summary>
		/// Bound to loopback on DiscoverClient.Port, it gets every datagram DiscoverClient sends
		/// once BroadcastAddress is loopback. The 5000 ms timeout makes Received throw instead of
		/// hanging when nothing arrives.
		/// </summary>
		UdpClient instruments;
		/// <summary>
		/// Record adds to this list while WaitFor polls its Count, so it is wrapped by
		/// ArrayList.Synchronized.
		/// </summary>
		ArrayList events = ArrayList.Synchronized(new ArrayList());

		public NetworkTests()
		{
			// These are static and shared by every test, so each test sets them again and clears
			// Devices left by an earlier test. Discover relies on that, because it waits for a
			// Count of exactly 1.
			DiscoverClient.BroadcastAddress = IPAddress.Loopback;
			DiscoverClient.Port = 45333;
			DeviceMonitor.Port = 45334;
			DeviceMonitor.Devices.Clear();
			// Bound before any test sends, because a UDP datagram that reaches an unbound port is
			// dropped.
			instruments = new UdpClient(new IPEndPoint(IPAddress.Loopback, DiscoverClient.Port));
			instruments.Client.ReceiveTimeout = 5000;
		}

		public void Dispose()
		{
			DeviceMonitor.Stop();
			instruments.Close();
		}

		void Record(object sender, ErrorEventArgs e)
		{
			events.Add(e);
		}

		static void Broadcast(byte[] blob, string from)
		{
			UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0));
			udp.Send(blob, blob.Length, new IPEndPoint(IPAddress.Loopback, DeviceMonitor.Port));
			udp.Close();
		}

		static void WaitFor(Func<bool> condition)
		{
			// Tries up to 100 times with 50 ms pauses, about 5 s in all, then checks once more so
			// that a condition still false fails the test.
			for (int i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(50);
			Assert.True(condition());
		}

		byte[] Received()
		{
			IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
			return instruments.Receive(ref from);
		}

		ReceivedSettings Discover(int version, string model)
		{
			DeviceMonitor.Start();
			Broadcast(Blobs.Make(version, Blobs.Mac, model, "127.0.0.9"), "127.0.0.9");
			WaitFor(delegate { return DeviceMonitor.Devices.Count == 1; });
			// DeviceMonitor keys by settings.MAC, the dash form of Blobs.Mac that SettingsTests
			// checks.
			return (ReceivedSettings)DeviceMonitor.Devices["00-30-D3-12-34-56"];
		}

		[Fact]
		public void MonitorFindsInstrumentsAndRefreshesKnownOnes()
		{
			byte[] other = { 0x00, 0x30, 0xD3, 0x00, 0x00, 0x02 };
			ReceivedSettings first = Discover(1, "N8201A");
			Broadcast(Blobs.Make(2, other, "N8241A", "127.0.0.8"), "127.0.0.8");
			WaitFor(delegate { return DeviceMonitor.Devices.Count == 2; });
			Assert.Equal("N8241A", ((ReceivedSettings)DeviceMonitor.Devices["00-30-D3-00-00-02"]).Model);
			Assert.Equal(IPAddress.Loopback, first.InterfaceAddress);

			int changes = 0;
			first.SettingsChanged += delegate { changes++; };
			DateTime seen = first.GetLastSeen();
			// The pause makes the next sighting's time strictly later than seen.
			Thread.Sleep(20);
			// Same MAC, now a version 2 blob: DeviceMonitor.Received calls UpdateFrom on the
			// stored object instead of replacing it. So the instance stays the same,
			// SettingsChanged fires once, and Version and FirmwareRevision take the new values.
			Broadcast(Blobs.Make(2, Blobs.Mac, "N8201A", "127.0.0.9"), "127.0.0.9");
			WaitFor(delegate { return changes == 1; });
			Assert.Same(first, DeviceMonitor.Devices["00-30-D3-12-34-56"]);
			Assert.Equal(2, first.Version);
			Assert.Equal("A.02.02", first.FirmwareRevision);
			Assert.True(first.GetLastSeen() > seen);
		}

		[Fact]
		public void ChangedSettingsOfADiscoveredInstrumentAreSent()
		{
			ReceivedSettings settings = Discover(2, "N8241A");
			settings.Error += new ErrorEventHandler(Record);
			settings.Password = "secret";
			settings.DHCP = true;
			settings.AutoIP = false;
			settings.DefaultIP = "10.0.0.5";
			settings.DefaultSubnetMask = "255.0.0.0";
			settings.DefaultGateway = "10.0.0.1";
			settings.StoredHostname = "lab-5";
			settings.Name = "arb";
			settings.SendSettings();

			// In the version 2 layout the password sits at 312, the flags at 344/345, the
			// addresses at 348–356, the stored hostname at 360 and the name at 488, all past
			// Blobs.Base.
			byte[] b = Received();
			Assert.Equal("LXI", Encoding.ASCII.GetString(b, 0, 3));
			Assert.Equal("DIS2", Encoding.ASCII.GetString(b, 4, 4));
			Assert.Equal(2, b[Blobs.Base + 3]);
			Assert.Equal(Blobs.Mac, new ArraySegment<byte>(b, Blobs.Base + 4, 6));
			Assert.Equal("secret", Blobs.Text(b, 312));
			Assert.Equal(1, b[Blobs.Base + 344]);
			Assert.Equal(0, b[Blobs.Base + 345]);
			Assert.Equal("10.0.0.5", Blobs.Address(b, 348));
			Assert.Equal("255.0.0.0", Blobs.Address(b, 352));
			Assert.Equal("10.0.0.1", Blobs.Address(b, 356));
			Assert.Equal("lab-5", Blobs.Text(b, 360));
			Assert.Equal("arb", Blobs.Text(b, 488));
			Assert.Equal(new ErrorEventArgs(ErrorLevel.Info, "Sent Settings to 00-30-D3-12-34-56"), events[0]);
		}

		[Fact]
		public void ManualSettingsAreSentAsVersion1()
		{
			// Built by hand with no received blob, so it goes out in the version 1 layout:
			// password at 280, flags at 312, addresses from 316, hostname at 328, name at 456.
			ManualSettings settings = new ManualSettings();
			settings.Error += new ErrorEventHandler(Record);
			settings.MAC = "00:30:d3:12:34:56";
			settings.Model = "N8201A";
			settings.SerialNumber = "MY123";
			settings.DefaultIP = "10.0.0.5";
			settings.StoredHostname = "lab-5";
			settings.SendSettings();

			byte[] b = Received();
			Assert.Equal(1, b[Blobs.Base + 3]);
			Assert.Equal(Blobs.Mac, new ArraySegment<byte>(b, Blobs.Base + 4, 6));
			Assert.Equal("N8201A", Blobs.Text(b, 12));
			Assert.Equal("MY123", Blobs.Text(b, 76));
			// The password was never set, so "agilent" is sent. The name was never set either, so
			// it goes out as "*".
			Assert.Equal("agilent", Blobs.Text(b, 280));
			Assert.Equal(1, b[Blobs.Base + 312]);
			Assert.Equal("10.0.0.5", Blobs.Address(b, 316));
			Assert.Equal("lab-5", Blobs.Text(b, 328));
			Assert.Equal("*", Blobs.Text(b, 456));
			Assert.Equal(new ErrorEventArgs(ErrorLevel.Info, "Sent Settings to 00-30-D3-12-34-56"), events[0]);
		}

		[Fact]
		public void IdentifySwitchesTheInstrumentsLight()
		{
			ReceivedSettings settings = Discover(2, "N8241A");
			// Setting IdentifyOn sends an identify datagram at once, and the next Received reads
			// it.
			settings.IdentifyOn = false;
			byte[] b = Received();
			Assert.Equal("LXI", Encoding.ASCII.GetString(b, 0, 3));
			Assert.Equal(Blobs.Mac, new ArraySegment<byte>(b, Blobs.Base + 4, 6));
			Assert.Equal(0, b[Blobs.Base + 10]);

			// TempIdentify sends "on" now and "off" about 300 ms later. Received reads the two in
			// order, each within the 5 s timeout, and the flag drops once the second has been
			// sent.
			settings.TempIdentify(300);
			Assert.True(settings.TempIdentifyActive);
			Assert.Equal(1, Received()[Blobs.Base + 10]);
			Assert.Equal(0, Received()[Blobs.Base + 10]);
			Assert.False(settings.TempIdentifyActive);
			Assert.False(settings.IdentifyOn);
			settings.Dispose();
		}

		[Fact]
		public void FirmwareUpdateReportsWhatTheInstrumentsPageSays()
		{
			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.9:80/");
			http.Start();
			try
			{
				// Built directly, without DeviceMonitor, since only the web request is under test.
				ReceivedSettings settings = new ReceivedSettings(Blobs.Make(2, Blobs.Mac, "N8241A", "127.0.0.9"), IPAddress.Loopback);
				settings.Error += new ErrorEventHandler(Record);

				// "LATEST" turns into ./latest_firmware.hex, and the FTP user and password go out
				// as "arb". The outcome comes from the page text: "Update done" reports Info
				// "Succeeded", while a page containing "has failed" reports Error "Failed".
				settings.UpdateFirmware("127.0.0.1", "LATEST");
				Assert.Equal("/update_firmware.html?ftpServer=127.0.0.1&ftpUserPW=arb&ftpUser=arb&ftpFirmwareFile=.%2Flatest_firmware.hex&Update=1", Answer(http, "Update done"));
				WaitFor(delegate { return events.Count == 1; });
				Assert.Equal(new ErrorEventArgs(ErrorLevel.Info, "Firmware Update Succeeded"), events[0]);

				settings.UpdateFirmware("", "fw.hex");
				Assert.Contains("ftpFirmwareFile=fw.hex&", Answer(http, "The update has failed"));
				WaitFor(delegate { return events.Count == 2; });
				Assert.Equal(new ErrorEventArgs(ErrorLevel.Error, "Firmware Update Failed"), events[1]);

				// For model E4440A no request reaches the server within 500 ms.
				ReceivedSettings unknown = new ReceivedSettings(Blobs.Make(2, Blobs.Mac, "E4440A", "127.0.0.9"), IPAddress.Loopback);
				unknown.UpdateFirmware("127.0.0.1", "latest");
				IAsyncResult request = http.BeginGetContext(null, null);
				Assert.False(request.AsyncWaitHandle.WaitOne(500));
			}
			finally
			{
				http.Close();
			}
		}

		/// <summary>
		/// Replies with the given page text and returns the path and query the library requested.
		/// </summary>
		static string Answer(HttpListener http, string page)
		{
			HttpListenerContext context = http.GetContext();
			byte[] bytes = Encoding.ASCII.GetBytes(page);
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
			return context.Request.Url.PathAndQuery;
		}
	}
}
