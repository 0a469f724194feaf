/*
 * Builds synthetic settings blobs for the tests and reads fields back out of them. Every offset
 * given to Put, Text and Address counts from Base, so tests can use the layout's own offsets. A
 * version 1 blob has no text at 280, and its later fields sit 32 bytes earlier than in other
 * versions.
 */
using System;
using System.Net;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.Synthetic.DeviceDiscovery.Tests
{
	/// <summary>
	/// Lays out and reads settings blobs byte by byte, at offsets past the base byte 0x29
	/// </summary>
	static class Blobs
	{
		/// <summary>
		/// Same base byte that DeviceMonitor.Identify uses, so the MAC lands at Base + 4 in both.
		/// </summary>
		public const int Base = 0x29;
		public static readonly byte[] Mac = { 0x00, 0x30, 0xD3, 0x12, 0x34, 0x56 };

		/// <summary>
		/// A broadcast blob of the given version: identify on, DHCP off, AutoIP on
		/// </summary>
		public static byte[] Make(int version, byte[] mac, string model, string currentIP)
		{
			bool v1 = version == 1;
			byte[] b = new byte[0x253];
			b[Base + 3] = (byte)version;
			Array.Copy(mac, 0, b, Base + 4, 6);
			b[Base + 11] = 1;
			Put(b, 12, model);
			Put(b, 76, "MY4400" + version);
			Array.Copy(IPAddress.Parse(currentIP).GetAddressBytes(), 0, b, Base + 140, 4);
			Array.Copy(new byte[] { 255, 0, 0, 0, 127, 0, 0, 1 }, 0, b, Base + 144, 8);
			Put(b, 152, "host" + version);
			if (!v1)
				Put(b, 280, "A.02.0" + version);
			b[Base + (v1 ? 312 : 344)] = 0;
			b[Base + (v1 ? 313 : 345)] = 1;
			Array.Copy(new byte[] { 10, 1, 2, 3, 255, 255, 255, 0, 10, 1, 2, 254 }, 0, b, Base + (v1 ? 316 : 348), 12);
			Put(b, v1 ? 328 : 360, "stored" + version);
			Put(b, v1 ? 456 : 488, "bench " + version);
			return b;
		}

		public static void Put(byte[] b, int offset, string text)
		{
			Encoding.ASCII.GetBytes(text, 0, text.Length, b, Base + offset);
		}

		public static string Text(byte[] b, int offset)
		{
			// Reads to the end of the blob and keeps the text before the first NUL. For example,
			// "host1" at 152 comes back as "host1".
			return Encoding.ASCII.GetString(b, Base + offset, b.Length - Base - offset).Split('\0')[0];
		}

		public static string Address(byte[] b, int offset)
		{
			return b[Base + offset] + "." + b[Base + offset + 1] + "." + b[Base + offset + 2] + "." + b[Base + offset + 3];
		}
	}
}
