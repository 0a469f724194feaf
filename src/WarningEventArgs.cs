namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Event arguments for indicating a problem from the Device Discovery Library which is never critical.
	/// </summary>
	public class WarningEventArgs : ErrorEventArgs
	{
		///	<param name="message">The human-readable description of the error</param>
		public WarningEventArgs(string message) : base(ErrorLevel.Warning, message)
		{
		}
	}
}
