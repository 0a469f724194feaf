using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using Agilent.Synthetic.DeviceDiscovery;

namespace Example
{
	/// <summary>
	/// Lists the instruments found on the LAN with their settings, as a property grid shows them.
	/// Usage: mono Example.exe [broadcast address, 255.255.255.255 by default]
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length > 0)
				DiscoverClient.BroadcastAddress = IPAddress.Parse(args[0]);
			Console.WriteLine("Listening on UDP port " + DeviceMonitor.Port + " for 3 seconds...");
			DeviceMonitor.Start();
			Thread.Sleep(3000);
			DeviceMonitor.Stop();

			foreach (ReceivedSettings settings in DeviceMonitor.Devices.Values)
			{
				Console.WriteLine();
				Console.WriteLine(settings.Model + " " + settings.MAC + (settings.IsValid() ? "" : " (settings not readable: update its firmware)"));
				foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(settings, new Attribute[] { BrowsableAttribute.Yes }))
				{
					Console.WriteLine("  {0,-20} {1,-22} {2}", pd.Category, pd.DisplayName, pd.GetValue(settings));
				}
			}
			Console.WriteLine();
			Console.WriteLine(DeviceMonitor.Devices.Count + " instrument(s) found");
		}
	}
}
