/*
 * Defines error severity levels and the delegate signature used to handle error events.
 */
using System.IO;
using Microsoft.Win32;
using Agilent.Synthetic.DeviceDiscovery.VISAShell;

namespace Agilent.Synthetic.DeviceDiscovery
{
	#region Error Event Support
	/// <summary>
	/// Values run from Fatal as 0 to Info as 3, so a lower value means more severe.
	/// </summary>
	public enum ErrorLevel { Fatal, Error, Warning, Info}

	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
	#endregion
}
