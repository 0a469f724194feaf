using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// The six-byte hardware address of an instrument
	/// </summary>
	public class MACAddress
	{
		private byte[] bytes = new byte[6];

		/// <summary>
		/// Initializes an all-zero address
		/// </summary>
		public MACAddress()
		{
		}

		/// <summary>
		/// Initializes the address from its six bytes
		/// </summary>
		/// <param name="bytes">The six bytes of the address, most significant first</param>
		public MACAddress(byte[] bytes)
		{
			Array.Copy(bytes, 0, this.bytes, 0, 6);
		}

		/// <summary>
		/// The six bytes of the address, in the order they are sent to the instrument
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				return bytes;
			}
		}

		/// <summary>
		/// Parses an address written as six pairs of hex digits, such as 00-30-D3-01-02-03,
		/// 00:30:d3:01:02:03 or 0030D3010203
		/// </summary>
		/// <param name="str">The text of the address</param>
		/// <exception cref="FormatException">The text is not a MAC address</exception>
		public static MACAddress Parse(string str)
		{
			if (!Regex.IsMatch(str, "^[0-9A-Fa-f]{2}([-:]?[0-9A-Fa-f]{2}){5}$"))
			{
				throw new FormatException("'" + str + "' is not a MAC address");
			}
			string hex = str.Replace("-", "").Replace(":", "");
			byte[] macBytes = new byte[6];
			for (int i = 0; i < 6; i++)
			{
				macBytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
			}
			return new MACAddress(macBytes);
		}

		/// <summary>
		/// Gets the address as six dash-separated pairs of hex digits, a form <see cref="Parse"/> accepts
		/// </summary>
		public override string ToString()
		{
			return BitConverter.ToString(bytes);
		}
	}
}
