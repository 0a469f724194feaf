using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Text;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// A class which represents the configuration of an instrument on the LAN
	/// </summary>
	public class ReceivedSettings : DeviceSettings
	{
		#region GetWebPageThread
		/// <summary>
		/// Downloads a page from the instrument and passes its text to a handler on a thread-pool
		/// thread.
		/// </summary>
		private class GetWebPageThread
		{
			string baseAddress;
			string page;
			HandleHTML handler;
			public GetWebPageThread(string baseAddress, string page, HandleHTML handler)
			{
				this.baseAddress = baseAddress;
				this.page = page;
				this.handler = handler;
			}
			public void GetWebPage(object o)
			{
				try
				{
					using (System.Net.WebClient wc = new System.Net.WebClient())
					{
						wc.BaseAddress = baseAddress;
						byte[] b = wc.DownloadData(page);
						// The response is decoded as ASCII, which is enough for the substring
						// search GotFWUpdateStatus does.
						handler(System.Text.Encoding.ASCII.GetString(b));
					}
				}
				catch (Exception) { handler(null); }
			}
		}
		#endregion
		private delegate void HandleHTML(string html);
		
		/// <summary/>
		protected IPAddress interfaceAddress = new IPAddress(0);
		
		/// <summary>
		/// Creates a class to represent the configuration settings of an instrument
		/// </summary>
		/// <param name="bytes">The bytes of which the configuration settings are composed</param>
		/// <param name="interfaceAddress">The local IP address to use to access the network</param>
		public ReceivedSettings(byte[] bytes, IPAddress interfaceAddress) : base(bytes)
		{
			this.interfaceAddress = interfaceAddress;
		}
		/// <summary>
		/// Sends this configuration to this instrument through broadcast
		/// </summary>
		public override void SendSettings()
		{
			byte[] sendBytes = GetSendSettingsBytes();
			// The send is limited to the local interface the device was found on, so it can still
			// reach a device that is not on the default route.
			DiscoverClient.Send(sendBytes, sendBytes.Length, interfaceAddress);
			RaiseInfo("Sent Settings to " + MAC);

		}
		#region Read-Only Proeprties
		/// <summary/>
		[Sort(1), Category("Read-Only Settings"), DisplayName("MAC Address"), Description("The instrument's MAC address"), ReadOnly(true)]
		public override string MAC
		{
			get
			{
				return mac.ToString();
			}
			// The setter is left empty so that the discovered identity cannot be changed through
			// the property grid.
			set
			{

			}
		}

		/// <summary/>
		[Sort(2), Category("Read-Only Settings"), DisplayName("Model Number"), Description("The instrument's model number"), ReadOnly(true)]
		public override string Model
		{
			get
			{
				return model;
			}
			set
			{

			}
		}

		/// <summary/>
		[Sort(3), Category("Read-Only Settings"), DisplayName("Serial Number"), Description("The instrument's serial number"), ReadOnly(true)]
		public override string SerialNumber
		{
			get
			{
				return serialNumber;
			}
			set
			{

			}
		}
		/// <summary/>
		[Sort(4), Category("Read-Only Settings"), DisplayName("Current IP Address"), Description("The IP address that the instrument is currently using.")]
		public IPAddress CurrentIP
		{
			get
			{
				return currentIP;
			}
		}

		/// <summary/>
		[Sort(5), Category("Read-Only Settings"), DisplayName("Current Subnet Mask"), Description("The Subnet Mask that the instrument is currently using.")]
		public IPAddress CurrentSubnetMask
		{
			get
			{
				return currentSubnetMask;
			}
		}

		/// <summary/>
		[Sort(6), Category("Read-Only Settings"), DisplayName("Current Gateway"), Description("The Gateway that the instrument is currently using.")]
		public IPAddress CurrentGateway
		{
			get
			{
				return currentGateway;
			}
		}

		/// <summary/>
		[Sort(7), Category("Read-Only Settings"), DisplayName("Current Hostname"), Description("The hostname that resolves to the instrument's IP address")]
		public string CurrentHostname
		{
			get
			{
				return hostname;
			}
		}

		/// <summary/>
		[Sort(8), Category("Read-Only Settings"), DisplayName("Firmware Revision"), Description("The instrument firmware revision.")]
		public string FirmwareRevision
		{
			get
			{
				return firmwareRevision;
			}
		}

		/// <summary/>
		[Sort(9), Category("Read-Only Settings"), DisplayName("Local Interface"), Description("The local IP address that can communicate with the instrument.")]
		public IPAddress InterfaceAddress
		{
			get
			{
				return interfaceAddress;
			}
		}
		#endregion
		#region Update methods

		/// <summary>
		/// Updates the values of the fields in the current object with those of another settings object
		/// </summary>
		/// <param name="ds">The settings to copy from</param>
		public void UpdateFrom(ReceivedSettings ds)
		{
			// interfaceAddress is not copied here, so it keeps the value this object already had.
			version = ds.Version;
			firmwareRevision = ds.FirmwareRevision;
			mac = MACAddress.Parse(ds.MAC);
			model = ds.Model;
			serialNumber = ds.SerialNumber;
			currentIP = ds.CurrentIP;
			currentSubnetMask = ds.CurrentSubnetMask;
			currentGateway = ds.CurrentGateway;
			hostname = ds.CurrentHostname;
			// The field is set directly, bypassing the IdentifyOn setter, so no identify command
			// goes back to the device.
			identifyOn = ds.IdentifyOn;
			dhcp = ds.DHCP;
			autoIP = ds.AutoIP;
			defaultIP = IPAddress.Parse(ds.DefaultIP);
			defaultSubnet = IPAddress.Parse(ds.DefaultSubnetMask);
			defaultGateway = IPAddress.Parse(ds.DefaultGateway);
			storedHostname = ds.StoredHostname;
			name = ds.Name;
			MakeCurrent();
			Changed();
		}
		#endregion
		/// <summary>
		/// Only the listed models are mapped; with any other model, UpdateFirmware does nothing and
		/// raises no event.
		/// </summary>
		private bool UserFromModel(string model, out string user)
		{
			switch (model.ToLower())
			{
				case "n8201a":
					user = "dc";
					return true;
				case "n8211a":
				case "n8212a":
					user = "uc";
					return true;
				case "n8221a":
					user = "dig";
					return true;
				case "n8241a":
					user = "arb";
					return true;
				default:
					user = "";
					return false;
			}
		}

		/// <summary>
		/// Instructs the instrument to get the firmware update from a ftp server
		/// </summary>
		public void UpdateFirmware(string server, string filePath)
		{
			string file = "";
			string user;
			if (UserFromModel(Model, out user))
			{
				// The FTP password is the same string as the user name.
				string pass = user;
				// "latest" in any case is replaced by a fixed, already URL-encoded path; any other
				// value goes into the query exactly as given.
				if (filePath.ToLower() == "latest")
					file = ".%2Flatest_firmware.hex";
				else
					file = filePath;
				if (file != null)
				{
					string page = "update_firmware.html?";

					page = page + "ftpServer=" + server;
					page = page + "&ftpUserPW=" + pass;
					page = page + "&ftpUser=" + user;
					page = page + "&ftpFirmwareFile=" + file;
					page = page + "&Update=1";
					GetWebPage(page, new HandleHTML(GotFWUpdateStatus));
				}

			}
		}
		private void GotFWUpdateStatus(string html)
		{
			// A failed request (null) or a response containing "has failed" is reported as failure;
			// any other response as success.
			if (html == null || html.IndexOf("has failed") != -1)
			{
				RaiseError("Firmware Update Failed");
			}
			else
			{
				RaiseInfo("Firmware Update Succeeded");
			}
		}

		private void GetWebPage(string page, HandleHTML handler)
		{
			GetWebPageThread getweb = 
				new GetWebPageThread("http://" + CurrentIP.ToString() + "/", page, handler);
			ThreadPool.QueueUserWorkItem(new WaitCallback(getweb.GetWebPage));
		}
	}


}
