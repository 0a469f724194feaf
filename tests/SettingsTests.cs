/*
 * Checks ReceivedSettings and ManualSettings without any network. It decodes version 1 and 2 blobs
 * from Blobs.Make and rejects version 3. It checks the browsable properties a property grid shows,
 * with their order and display names, and how the setters trim and filter values before they are
 * sent. It also checks that ErrorEventArgs compare by level and message, and how VersionInfo reads
 * a version out of an assembly full name.
 */
using System;
using System.ComponentModel;
using System.Net;
using Xunit;

namespace Agilent.Synthetic.DeviceDiscovery.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void DecodesVersion1And2Blobs()
		{
			// Blobs.Make puts the version into the serial number, hostnames and name ("MY44001",
			// "host2"…), so one loop checks both layouts.
			ReceivedSettings v1 = new ReceivedSettings(Blobs.Make(1, Blobs.Mac, "N8201A", "127.0.0.9"), IPAddress.Loopback);
			ReceivedSettings v2 = new ReceivedSettings(Blobs.Make(2, Blobs.Mac, "N8241A", "127.0.0.9"), IPAddress.Loopback);
			foreach (ReceivedSettings s in new ReceivedSettings[] { v1, v2 })
			{
				Assert.True(s.IsValid());
				Assert.Equal("00-30-D3-12-34-56", s.MAC);
				Assert.Equal("MY4400" + s.Version, s.SerialNumber);
				Assert.Equal("127.0.0.9", s.CurrentIP.ToString());
				Assert.Equal("255.0.0.0", s.CurrentSubnetMask.ToString());
				Assert.Equal("127.0.0.1", s.CurrentGateway.ToString());
				Assert.Equal("host" + s.Version, s.CurrentHostname);
				Assert.True(s.IdentifyOn);
				Assert.False(s.DHCP);
				Assert.True(s.AutoIP);
				Assert.Equal("10.1.2.3", s.DefaultIP);
				Assert.Equal("255.255.255.0", s.DefaultSubnetMask);
				Assert.Equal("10.1.2.254", s.DefaultGateway);
				Assert.Equal("stored" + s.Version, s.StoredHostname);
				Assert.Equal("bench " + s.Version, s.Name);
				Assert.Equal(IPAddress.Loopback, s.InterfaceAddress);
			}
			Assert.Equal(1, v1.Version);
			Assert.Equal("N8201A", v1.Model);
			// The version 1 layout carries no firmware revision, so it decodes as an empty string.
			Assert.Equal("", v1.FirmwareRevision);
			Assert.Equal(2, v2.Version);
			Assert.Equal("N8241A", v2.Model);
			Assert.Equal("A.02.02", v2.FirmwareRevision);

			// An unknown version is rejected: IsValid is false, and the MAC and model are left at
			// their defaults of all zero and empty.
			ReceivedSettings v3 = new ReceivedSettings(Blobs.Make(3, Blobs.Mac, "N8241A", "127.0.0.9"), IPAddress.Loopback);
			Assert.False(v3.IsValid());
			Assert.Equal("00-00-00-00-00-00", v3.MAC);
			Assert.Equal("", v3.Model);
		}

		[Fact]
		public void PropertyGridListsVisibleSettingsInSortOrderWithDisplayNames()
		{
			ReceivedSettings settings = new ReceivedSettings(Blobs.Make(2, Blobs.Mac, "N8241A", "127.0.0.9"), IPAddress.Loopback);
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(settings, new Attribute[] { BrowsableAttribute.Yes });

			// Both properties are left out of the browsable set that a property grid and the
			// example program list.
			Assert.Null(props.Find("IdentifyOn", false));
			Assert.Null(props.Find("TempIdentifyActive", false));
			int last = -1;
			foreach (PropertyDescriptor pd in props)
			{
				// Every browsable property carries a SortAttribute. The collection must come back
				// ordered by Placement, and equal placements are allowed.
				int placement = ((SortAttribute)pd.Attributes[typeof(SortAttribute)]).Placement;
				Assert.True(placement >= last, pd.Name + " is out of order");
				last = placement;
			}
			Assert.Equal("Version", props[0].Name);
			Assert.Equal("Settings Version", props[0].DisplayName);
			Assert.Equal("Name", props[props.Count - 1].Name);

			PropertyDescriptor hostname = props.Find("StoredHostname", false);
			Assert.Equal("Stored Hostname", hostname.DisplayName);
			// False until a value is set through the grid, so only values that have been changed
			// count as modified.
			Assert.False(hostname.ShouldSerializeValue(settings));
			hostname.SetValue(settings, "lab-1");
			Assert.True(hostname.ShouldSerializeValue(settings));
			Assert.Equal("lab-1", settings.StoredHostname);
		}

		[Fact]
		public void SettersCleanUpWhatIsSent()
		{
			ManualSettings settings = new ManualSettings();
			// Underscores, dots and spaces are dropped, so "my_host.lab 1" becomes "myhostlab1".
			// "__" leaves nothing and falls back to "*". 130 characters are cut to 128, the size
			// of the blob's hostname field.
			settings.StoredHostname = "my_host.lab 1";
			Assert.Equal("myhostlab1", settings.StoredHostname);
			settings.StoredHostname = "*";
			Assert.Equal("*", settings.StoredHostname);
			settings.StoredHostname = "__";
			Assert.Equal("*", settings.StoredHostname);
			settings.StoredHostname = new string('h', 130);
			Assert.Equal(128, settings.StoredHostname.Length);

			// Names are trimmed and cut to 64 characters, the size of the name field.
			settings.Name = "  bench  ";
			Assert.Equal("bench", settings.Name);
			settings.Name = new string('n', 70);
			Assert.Equal(64, settings.Name.Length);

			settings.MAC = "00:30:d3:ab:cd:ef";
			Assert.Equal("00-30-D3-AB-CD-EF", settings.MAC);
			// A malformed MAC throws FormatException and leaves the previous value in place.
			Assert.Throws<FormatException>(delegate { settings.MAC = "00-30-D3-AB-CD"; });
			Assert.Throws<FormatException>(delegate { settings.MAC = "instrument"; });
			Assert.Equal("00-30-D3-AB-CD-EF", settings.MAC);
		}

		[Fact]
		public void ErrorEventsCompareByLevelAndMessage()
		{
			Assert.Equal(new ErrorEventArgs(ErrorLevel.Error, "Firmware Update Failed"), new ErrorEventArgs(ErrorLevel.Error, "Firmware Update Failed"));
			Assert.NotEqual(new ErrorEventArgs(ErrorLevel.Info, "Firmware Update Failed"), new ErrorEventArgs(ErrorLevel.Error, "Firmware Update Failed"));
			// A WarningEventArgs equals an ErrorEventArgs of level Warning with the same message.
			Assert.Equal(new ErrorEventArgs(ErrorLevel.Warning, "slow"), new WarningEventArgs("slow"));
			Assert.NotEqual(new WarningEventArgs("slow"), new WarningEventArgs("late"));
		}

		[Fact]
		public void VersionComesFromTheAssemblyFullName()
		{
			// Takes the text after "Version=" in the assembly full name, or "Unknown" when there
			// is none.
			Assert.Equal("1.7.3.0", VersionInfo.GetVersionFromFullName("Lib, Version=1.7.3.0, Culture=neutral, PublicKeyToken=null"));
			Assert.Equal("Unknown", VersionInfo.GetVersionFromFullName("Lib"));
			Assert.Equal("1.0.0.0", VersionInfo.Version);
		}
	}
}
