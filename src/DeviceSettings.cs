using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// An abstract class that provides basic device settings (and their serializations) required for device discovery
	/// </summary>
	public abstract class DeviceSettings : ErrorCreator, ICustomTypeDescriptor, IDisposable
	{
		#region ICustomTypeDescriptor Members
		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}
		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}
		/// <summary>
		/// Gets the properties for this class.  Uses <see cref="SortAttributeComparer"/> to sort the returned properties.
		/// </summary>
		/// <param name="attributes">The attributes for the properties to be returned from this call</param>
		/// <returns>All properties not in the "Hide" category, sorted by their <see cref="SortAttribute"/></returns>
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// Descriptors are collected into a fresh collection so that the hidden ones can be
			// dropped and each kept one can be wrapped before sorting.
			PropertyDescriptorCollection col = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(this, attributes, true))
			{
				// The category match ignores case, so "Hide", "hide" and "HIDE" all keep a
				// property out of the grid; IdentifyOn and TempIdentifyActive are left out this
				// way.
				if (!pd.Category.ToLower().Equals("hide"))
				{
					//The reason to create a new property is to ensure that ShouldSerialize<property> gets called on all properties
					col.Add(new CustomPropertyDescriptor(pd));
				}
			}

			// Properties without a SortAttribute fall back to string order in the comparer, so a
			// new editable property needs a Sort placement to land in a predictable spot.
			return col.Sort(new SortAttributeComparer());
		}

		/// <summary>
		/// The parameterless overload returns the unfiltered, unwrapped and unsorted set, so hidden
		/// properties show up here.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			return TypeDescriptor.GetProperties(this, true);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}


		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}


		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}
		#endregion
		#region Version Constants
		/// <summary>  
		/// A byte that indicates that the data blob should be treated as of version 1<br/>
		/// Use in header before sending to instrument
		/// </summary>
		public const byte NETWORK_SETTINGS_VERSION = 1;
		/// <summary>
		///  A byte that indicates that the data blob should be treated as of version 2<br/>
		///  Use in header before sending to instrument
		/// </summary>
		public const byte NETWORK_SETTINGS_VERSION_2 = 2;
		#endregion
		/// <summary>
		/// Holds the blob as received, padded or cut to dataLength; it stays null for objects built
		/// by the parameterless constructor.
		/// </summary>
		private byte[] receivedBytes = null;
		private EventHandler settingsChanged;
		/// <remarks>Used to determine if the device is still on the network</remarks>
		private DateTime lastSeenTime;

		/// <summary>
		/// The MAC address of the instrument
		/// </summary>
		public abstract string MAC
		{
			get;
			set;
		}

		/// <summary>
		/// The model number of the instrument
		/// </summary>
		public abstract string Model
		{
			get;
			set;
		}

		/// <summary>
		/// The serial number of the instrument
		/// </summary>
		public abstract string SerialNumber
		{
			get;
			set;
		}

		/// <summary>
		/// Every offset handed to GetString, SetString and GetLong is relative to this base, so a
		/// field at offset 12 lives at absolute index 0x29 + 12 = 53.
		/// </summary>
		private int baseByte = 0x29;
		/// <summary>
		/// Both the received and the sent blob are exactly this many bytes, whatever length
		/// actually arrived.
		/// </summary>
		private int dataLength = 0x253;
		/// <summary>
		/// Whether the instrument's identification is on
		/// </summary>
		protected bool identifyOn = false;
		/// <summary>
		/// The network settings version
		/// </summary>
		protected int version = NETWORK_SETTINGS_VERSION;
		/// <summary>
		/// The MAC address of the instrument
		/// </summary>
		protected MACAddress mac = new MACAddress();
		/// <summary/>
		protected string model = "";
		/// <summary/>
		protected string serialNumber = "";
		/// <summary/>
		protected IPAddress currentIP = IPAddress.Parse("0.0.0.0");
		/// <summary/>
		protected IPAddress currentSubnetMask = IPAddress.Parse("0.0.0.0");
		/// <summary/>
		protected IPAddress currentGateway = IPAddress.Parse("0.0.0.0");
		/// <summary/>
		protected string hostname = "";
		/// <summary/>
		protected string firmwareRevision = "";
		/// <summary/>
		protected string password = "agilent";
		/// <summary> Whether the device should use DHCP to get an IP address</summary>
		protected bool dhcp = true;
		/// <summary> Whether the device should use AutoIP and limited broadcast to get an IP address</summary>
		/// <remarks>Good for LANs which don't include a DHCP server</remarks>
		protected bool autoIP = true;
		/// <summary> The IP address to use if the device is unable to get one by some other method</summary>
		protected IPAddress defaultIP = IPAddress.Parse("192.168.10.10");
		/// <summary> The subnet mask to use if the device is unable to get one by some other method</summary>
		protected IPAddress defaultSubnet = IPAddress.Parse("255.255.0.0");
		/// <summary> The gateway to use if the device is unable to get one by some other method</summary>
		protected IPAddress defaultGateway = IPAddress.Parse("0.0.0.0");
		/// <summary/>
		protected string storedHostname = "*";
		/// <summary>
		/// Created lazily on the first TempIdentify call and reused afterwards, so repeated calls
		/// restart one timer instead of stacking several.
		/// </summary>
		private System.Timers.Timer tmrTempIdent = null;
		private bool tempIdentifyActive = false;
		/// <summary>
		/// An instrument-non-volatile name
		/// </summary>
		protected string name = "*";

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceSettings"/> class.
		/// </summary>
		/// <remarks>Should only be used by manual settings dialog, to provide a clean start<br />
		/// For this use it should be followed by a call to <see cref="ManualSettings.MAC">MAC</see>
		/// </remarks>
		protected DeviceSettings()
		{
			version = NETWORK_SETTINGS_VERSION;
			password = "agilent";
			MakeCurrent();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceSettings"/> class.
		/// </summary>
		/// <param name="bytes">The data blob with which to initialize</param>
		public DeviceSettings(byte[] bytes)
		{
			// A short blob is zero-padded up to dataLength and a long one is truncated, so the
			// field reads below never run past the end of the array.
			receivedBytes = new byte[dataLength];
			Array.Copy(bytes, 0, receivedBytes, 0, Math.Min(bytes.Length, dataLength));
			// The version is read big-endian from the 4 bytes at base offset 0; bytes 00 00 00 02
			// give version 2.
			version = (int)GetLong(receivedBytes, 0, 4);
			// An unknown version leaves every field at its default value.
			if (IsValid())
			{
				if (version == NETWORK_SETTINGS_VERSION)
				{
					byte[] macBytes = new byte[6];
					// The MAC sits at absolute base + 4 in both layouts, while the text and IP
					// fields are addressed as "layout offset - 4".
					Array.Copy(receivedBytes, baseByte + 4, macBytes, 0, 6);
					mac = new MACAddress(macBytes);
					identifyOn = receivedBytes[baseByte + 10] != 0 || receivedBytes[baseByte + 11] != 0;
					model = GetString(receivedBytes, 16 - 4, 64);
					serialNumber = GetString(receivedBytes, 80 - 4, 64);
					// IP fields are reversed before decoding because IPAddress(long) takes network
					// byte order in the low-order bytes of the long.
					currentIP = new IPAddress(GetLongFlip(receivedBytes, 144 - 4, 4));
					currentSubnetMask = new IPAddress(GetLongFlip(receivedBytes, 148 - 4, 4));
					currentGateway = new IPAddress(GetLongFlip(receivedBytes, 152 - 4, 4));
					hostname = GetString(receivedBytes, 156 - 4, 128);
					password = "agilent";
					// The flag bytes are absolute positions past the base, not "- 4" offsets like
					// the string fields around them.
					dhcp = (receivedBytes[baseByte + 312] != 0);
					autoIP = (receivedBytes[baseByte + 313] != 0);
					defaultIP = new IPAddress(GetLongFlip(receivedBytes, 320 - 4, 4));
					defaultSubnet = new IPAddress(GetLongFlip(receivedBytes, 324 - 4, 4));
					defaultGateway = new IPAddress(GetLongFlip(receivedBytes, 328 - 4, 4));
					storedHostname = GetString(receivedBytes, 332 - 4, 128);
					name = GetString(receivedBytes, 460 - 4, 64);
					firmwareRevision = "";//Not avail. in version 1 settings
				}
				else if (version == NETWORK_SETTINGS_VERSION_2)
				{
					byte[] macBytes = new byte[6];
					Array.Copy(receivedBytes, baseByte + 4, macBytes, 0, 6);
					mac = new MACAddress(macBytes);
					identifyOn = receivedBytes[baseByte + 10] != 0 || receivedBytes[baseByte + 11] != 0;
					model = GetString(receivedBytes, 16 - 4, 64);
					serialNumber = GetString(receivedBytes, 80 - 4, 64);
					currentIP = new IPAddress(GetLongFlip(receivedBytes, 144 - 4, 4));
					currentSubnetMask = new IPAddress(GetLongFlip(receivedBytes, 148 - 4, 4));
					currentGateway = new IPAddress(GetLongFlip(receivedBytes, 152 - 4, 4));
					hostname = GetString(receivedBytes, 156 - 4, 128);
					firmwareRevision = GetString(receivedBytes, 284 - 4, 32);
					password = "agilent";
					// The version 2 layout inserts a 32-byte firmware revision field, which moves
					// the flags and the default addresses further on than in version 1.
					dhcp = (receivedBytes[baseByte + 344] != 0);
					autoIP = (receivedBytes[baseByte + 345] != 0);
					// Unlike the version 1 branch, these offsets are used as given, without
					// subtracting 4.
					defaultIP = new IPAddress(GetLongFlip(receivedBytes, 348, 4));
					defaultSubnet = new IPAddress(GetLongFlip(receivedBytes, 352, 4));
					defaultGateway = new IPAddress(GetLongFlip(receivedBytes, 356, 4));
					storedHostname = GetString(receivedBytes, 360, 128);
					name = GetString(receivedBytes, 488, 64);
				}
				// Marks the device as seen only when the blob is valid, so an invalid blob keeps
				// the default last-seen time.
				MakeCurrent();
			}
		}

		#region LAN Methods
		/// <summary>
		/// Builds the data blob for sending the network configuration (this object) to the instrument.
		/// </summary>
		protected byte[] GetSendSettingsBytes()
		{
			// Fields that are not set below are copied from the received blob when there is one,
			// and are zero otherwise.
			byte[] sendBytes = new byte[dataLength];
			if (version == NETWORK_SETTINGS_VERSION)//version 1
			{
				// With no received blob, the fields that are not written below go out as zeros.
				if (receivedBytes != null)
				{
					Array.Copy(receivedBytes, 0, sendBytes, 0, dataLength);
				}
				// This writes the fixed header: three ASCII bytes, a 0xFF byte, then a four-byte
				// ASCII tag.
				Encoding.ASCII.GetBytes("LXI", 0, 3, sendBytes, 0);
				sendBytes[3] = 0xFF;
				Encoding.ASCII.GetBytes("DIS2", 0, 4, sendBytes, 4);
				// i runs from 4 to 15, so this clears absolute bytes 8 to 19, the part of the
				// 16-byte header after the tag.
				for (int i = 4; i < 16; i++)
				{//The rest of the 16 bytes
					sendBytes[4 + i] = 0;
				}
				sendBytes[baseByte] = 0;//Configuration type is 0 ("DHCP, LLA, Hardware Defaults")
				sendBytes[baseByte + 1] = 0;//Reserved
				sendBytes[baseByte + 2] = 0;//""
				sendBytes[baseByte + 3] = NETWORK_SETTINGS_VERSION;
				Array.Copy(mac.Bytes, 0, sendBytes, baseByte + 4, 6);//MAC address
				SetString(sendBytes, model, 16 - 4, 64);
				SetString(sendBytes, serialNumber, 80 - 4, 64);
				SetString(sendBytes, password, 284 - 4, 32);

				sendBytes[baseByte + 312] = dhcp ? (byte)0x01 : (byte)0x00;//Enable DHCP
				sendBytes[baseByte + 313] = autoIP ? (byte)0x01 : (byte)0x00;//Enable Auto-IP

				sendBytes[baseByte + 320] = 0;//Disable Manual Gateway

				sendBytes[baseByte + 321] = identifyOn ? (byte)0x01 : (byte)0x00;//Enable Identification (as in lan.identify)

				// These address bytes are written after the gateway flag byte above, so the
				// default subnet copy on the next line lands on top of that flag.
				Array.Copy(defaultIP.GetAddressBytes(), 0, sendBytes, baseByte + 316, 4);
				Array.Copy(defaultSubnet.GetAddressBytes(), 0, sendBytes, baseByte + 320, 4);
				Array.Copy(defaultGateway.GetAddressBytes(), 0, sendBytes, baseByte + 324, 4);

				// The stored hostname is written at base + 328, while the version 1 reader takes
				// it from offset 332 - 4, which is the same place.
				SetString(sendBytes, storedHostname, 328, 128);
				SetString(sendBytes, name, 460 - 4, 64);
			}
			else//version 2
			{
				if (receivedBytes != null)
				{
					Array.Copy(receivedBytes, 0, sendBytes, 0, dataLength);
				}
				Encoding.ASCII.GetBytes("LXI", 0, 3, sendBytes, 0);
				sendBytes[3] = 0xFF;
				Encoding.ASCII.GetBytes("DIS2", 0, 4, sendBytes, 4);
				for (int i = 4; i < 16; i++)
				{//The rest of the 16 bytes
					sendBytes[4 + i] = 0;
				}
				sendBytes[baseByte] = 0;//Configuration type is 0 ("DHCP, LLA, Hardware Defaults")
				sendBytes[baseByte + 1] = 0;//Reserved
				sendBytes[baseByte + 2] = 0;//""
				sendBytes[baseByte + 3] = NETWORK_SETTINGS_VERSION_2;
				Array.Copy(mac.Bytes, 0, sendBytes, baseByte + 4, 6);//MAC address
				SetString(sendBytes, model, 16 - 4, 64);
				SetString(sendBytes, serialNumber, 80 - 4, 64);
				SetString(sendBytes, password, 312, 32);//After the firmware revision

				sendBytes[baseByte + 344] = dhcp ? (byte)0x01 : (byte)0x00;//Enable DHCP
				sendBytes[baseByte + 345] = autoIP ? (byte)0x01 : (byte)0x00;//Enable Auto-IP
				
				sendBytes[baseByte + 352] = 0;//Disable Manual Gateway

				sendBytes[baseByte + 353] = identifyOn ? (byte)0x01 : (byte)0x00;//Enable Identification (as in lan.identify)


				Array.Copy(defaultIP.GetAddressBytes(), 0, sendBytes, baseByte + 348, 4);
				Array.Copy(defaultSubnet.GetAddressBytes(), 0, sendBytes, baseByte + 352, 4);
				Array.Copy(defaultGateway.GetAddressBytes(), 0, sendBytes, baseByte + 356, 4);

				SetString(sendBytes, storedHostname, 360, 128);
				SetString(sendBytes, name, 488, 64);
			}
			return sendBytes;
		}
		/// <summary>
		/// Sends this dataBlob over UDP via <see cref="DiscoverClient"/>
		/// </summary>
		/// <remarks>Useful for changing settings on a multiple device network</remarks>
		/// <example>The following changes the hostname on two devices that have an IP address of 203.0.113.36 and 203.0.113.37
		/// <code>
		/// foreach (ReceivedSettings settings in DeviceMonitor.Devices.Values)
		/// {
		///		if (settings.IsValid())
		///		{
		///			settings.StoredHostname = "mysettings_" + settings.MAC;
		///			settings.SendSettings();
		///		}
		/// }
		/// </code>
		/// </example>
		public virtual void SendSettings()
		{
			byte[] sendBytes = GetSendSettingsBytes();
			DiscoverClient.Send(sendBytes, sendBytes.Length);
			RaiseInfo("Sent Settings to " + MAC);
		}
		#endregion

		#region Serialization Methods
		/// <summary>
		/// The copy is cut to length - 1 characters and the rest is zero-filled, so at least one
		/// NUL always ends the field; a 64-byte field therefore holds at most 63 characters.
		/// </summary>
		private void SetString(byte[] bytes, string str, int offset, int length)
		{
			if (str.Length > length - 1)
			{
				str = str.Substring(0, length - 1);
			}
			// ASCII encoding turns characters outside 7-bit ASCII into '?'.
			Encoding.ASCII.GetBytes(str, 0, str.Length, bytes, baseByte + offset);
			for (int i = str.Length; i < length; i++)
			{
				bytes[baseByte + offset + i] = 0;
			}
		}

		/// <summary>
		/// The text is cut at the first NUL; when a field has no NUL, all maxLength characters are
		/// returned.
		/// </summary>
		private string GetString(byte[] bytes, int offset, int maxLength)
		{
			string substr = Encoding.ASCII.GetString(bytes, baseByte + offset, maxLength);
			int loc = substr.IndexOf('\0');
			int end = maxLength;
			if (loc != -1)
			{
				end = loc;
			}

			return substr.Substring(0, end);
		}

		private long GetLongFlip(byte[] bytes, int offset, int length)
		{
			byte[] newBytes = new byte[length];
			Array.Copy(bytes, baseByte + offset, newBytes, 0, length);
			Array.Reverse(newBytes, 0, length);
			return GetLong(newBytes, length);
		}

		/// <summary>
		/// This overload reads from the given offset past baseByte; the two-argument overload below
		/// reads from index 0 of the array it is given.
		/// </summary>
		private long GetLong(byte[] bytes, int offset, int length)
		{
			byte[] newBytes = new byte[length];
			Array.Copy(bytes, baseByte + offset, newBytes, 0, length);
			return GetLong(newBytes, length);
		}

		/// <summary>
		/// Bytes are taken most significant first; with length 8 or more, the earlier bytes are
		/// shifted out of the long.
		/// </summary>
		private long GetLong(byte[] bytes, int length)
		{
			long result = 0;
			for (int i = 0; i < length; i++)
			{
				result <<= 8;
				result |= bytes[i];
			}
			return result;
		}
		#endregion

		/// <summary>
		///  Whether the dataBlob is one which this class can serialize and deserialize
		/// </summary>
		/// <value>If this is false, then the device is older than the library and should update its firmware.</value>
		public bool IsValid()
		{
			return version == NETWORK_SETTINGS_VERSION || version == NETWORK_SETTINGS_VERSION_2;
		}
		/// <summary>
		///  Event which fires whenever a local property is changed
		/// </summary>
		public event EventHandler SettingsChanged
		{
			add { settingsChanged += value; }
			remove { settingsChanged -= value; }
		}
		/// <summary>
		/// The handler is invoked on the calling thread, which can be a timer thread when this is
		/// reached through TempIdentify.
		/// </summary>
		protected void Changed()
		{
			if (settingsChanged != null)
			{
				settingsChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Gets the time a broadcast was observed from this device
		/// </summary>
		/// <value>Returns the time to which <see cref="MakeCurrent">MakeCurrent</see> was last called.</value>
		public DateTime GetLastSeen()
		{
			return lastSeenTime;
		}

		/// <summary>
		/// Make the current object's <see cref="GetLastSeen">time last seen</see> the current time
		/// </summary>
		/// <remarks>Called in constructor</remarks>
		protected void MakeCurrent()
		{
			lastSeenTime = DateTime.Now;
		}

		/// <summary/>
		[Category("Hide")]
		public bool IdentifyOn
		{
			get
			{
				return identifyOn;
			}
			set
			{
				// An unchanged value sends nothing to the device and raises no event.
				if (identifyOn != value)
				{
					identifyOn = value;
					// The MAC string is parsed back into a MACAddress each time, so the MAC getter
					// has to give a form that MACAddress.Parse accepts.
					DeviceMonitor.Identify(MACAddress.Parse(MAC), identifyOn);
					Changed();
				}
			}
		}

		#region Settable properties
		/// <summary/>
		[Sort(0), Category("Read-Only Settings"), DisplayName("Settings Version"), Description("The version number of the settings read from the instrument")]
		public int Version
		{
			get
			{
				return version;
			}
		}

		/// <summary/>
		[Sort(8), Category("Settings"), DisplayName("Password"), Description("The password used to verify authorization to change network settings.  The default password is 'agilent'.")]
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		/// <summary/>
		/// <see cref="DHCP"/>
		[Sort(10), Category("Settings"), DisplayName("DHCP Enabled"), Description("Whether the device should attempt to use DHCP to get its network settings")]
		public bool DHCP
		{
			get
			{
				return dhcp;
			}
			set
			{
				dhcp = value;
			}
		}

		/// <summary/>
		[Sort(11), Category("Settings"), DisplayName("Auto IP Enabled"), Description("Whether the device should attempt to use Auto IP to get its network settings")]
		public bool AutoIP
		{
			get
			{
				return autoIP;
			}
			set
			{
				autoIP = value;
			}
		}
		/// <summary/>
		[Sort(12), Category("Settings"), DisplayName("Default IP Address"), Description("The IP address the device will attempt to use if it is not assigned one automatically")]
		public string DefaultIP
		{
			get
			{
				return defaultIP.ToString();
			}
			set
			{
				defaultIP = IPAddress.Parse(value);
			}
		}
		/// <summary/>
		[Sort(13), Category("Settings"), DisplayName("Default Subnet Mask"), Description("The Subnet Mask the device will attempt to use if it is not assigned one automatically")]
		public string DefaultSubnetMask
		{
			get
			{
				return defaultSubnet.ToString();
			}
			set
			{
				defaultSubnet = IPAddress.Parse(value);
			}
		}
		/// <summary/>
		[Sort(14), Category("Settings"), DisplayName("Default Gateway"), Description("The Gateway the device will attempt to use if it is not assigned one automatically")]
		public string DefaultGateway
		{
			get
			{
				return defaultGateway.ToString();
			}
			set
			{
				defaultGateway = IPAddress.Parse(value);
			}
		}
		/// <summary/>
		[Sort(15), Category("Settings"), DisplayName("Stored Hostname"), Description("The hostname the instrument will report.  Use * to keep the current value.")]
		public string StoredHostname
		{
			get
			{
				return storedHostname;
			}
			set
			{
				// "*" is kept exactly as it is; any other value loses every character that is not
				// a letter, a digit or '-', and if nothing is left it becomes "*".
				if (value.Equals("*"))
				{
					storedHostname = value;
					return;
				}
				storedHostname = Regex.Replace(value, @"[^-a-zA-Z0-9]", "").Trim();
				// A length over 128 is cut here, but SetString keeps at most 127 characters when
				// the value is sent.
				if (storedHostname.Length > 128)
				{
					storedHostname = storedHostname.Substring(0, 128).Trim();
				}
				if (storedHostname == "")
				{
					storedHostname = "*";
				}
			}
		}
		/// <summary/>
		/// <seealso cref="StoredHostname"/>
		[Sort(16), Category("Settings"), DisplayName("Name"), Description("A description of the instrument.  Use * to keep the current value.")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// A null value throws; a longer name is cut to 64 here and to 63 characters when
				// SetString writes it.
				name = value.Trim();
				if (name.Length > 64)
				{
					name = name.Substring(0, 64).Trim();
				}
			}
		}

		/// <summary>
		/// Gets whether the temporary identification started by <see cref="TempIdentify"/>
		/// has not yet elapsed
		/// </summary>
		[Category("Hide")]
		public bool TempIdentifyActive
		{
			get
			{
				return tempIdentifyActive;
			}
		}
		/// <summary>
		/// Turns on <see cref="IdentifyOn">Identification mode</see> for a given milliseconds and then turns it back off
		///Aggregates/resets the timer if it is called multiple times in succession
		/// Guarantees that identification will run for at least timeoutMs
		/// </summary>
		/// <param name="timeoutMs"></param>
		public void TempIdentify(int timeoutMs)
		{
			if (tmrTempIdent == null)
			{
				tmrTempIdent = new System.Timers.Timer();
				tmrTempIdent.AutoReset = false;
				tmrTempIdent.Elapsed += new ElapsedEventHandler(tmrTempIdent_Elapsed);
			}
			// Every call resets the interval and restarts the timer, so identification lasts
			// timeoutMs from the last call.
			tmrTempIdent.Interval = timeoutMs;
			tempIdentifyActive = true;
			IdentifyOn = true;
			tmrTempIdent.Start();
		}
		#endregion

		/// <summary>
		/// Runs on a thread-pool thread; switching IdentifyOn off from here sends the identify
		/// command and raises SettingsChanged on that thread.
		/// </summary>
		private void tmrTempIdent_Elapsed(object sender, ElapsedEventArgs e)
		{
			tempIdentifyActive = false;
			IdentifyOn = false;
		}

		/// <summary>
		/// Stops any timer events
		/// </summary>
		public void Dispose()
		{
			// IdentifyOn is not switched back off here, so disposing during a temporary identify
			// leaves the light in whatever state it was last sent.
			if (tmrTempIdent != null)
			{
				tmrTempIdent.Stop();
				tmrTempIdent.Dispose();
			}
		}
	}
}
