/*
 * Settings for an instrument entered by hand; MAC, model and serial number are editable here, and
 * with no received blob the base sends a version 1 blob built from zeros.
 */
using System.ComponentModel;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Device settings for Manual Configuration (through <see cref="SettingsDialog"/>)
	/// </summary>
	public class ManualSettings : DeviceSettings
	{
		/// <summary/>
		[Sort(1), Category("Manual Settings"), DisplayName("MAC Address"), Description("The instrument's MAC address")]
		public override string MAC
		{
			get
			{
				return mac.ToString();
			}
			set
			{
				// Set this after construction, as the outgoing blob copies these six bytes as the
				// target MAC.
				mac = MACAddress.Parse(value);
			}
		}

		/// <summary/>
		[Sort(2), Category("Manual Settings"), DisplayName("Model Number"), Description("The instrument's model number")]
		public override string Model
		{
			get
			{
				return model;
			}
			set
			{
				// Stored untrimmed; sending truncates to 63 characters.
				model = value;
			}
		}

		/// <summary/>
		[Sort(3), Category("Manual Settings"), DisplayName("Serial Number"), Description("The instrument's serial number")]
		public override string SerialNumber
		{
			get
			{
				return serialNumber;
			}
			set
			{
				serialNumber = value;
			}
		}
	}
}
