using System;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// An Attribute class that specifies a display name for a given property
	/// </summary>
	public class DisplayNameAttribute : Attribute
	{
		/// <summary>
		/// Holds the text the property grid shows in place of the property name.
		/// </summary>
		private string name = "";
		/// <summary>
		/// Initializes the class with a specified name for the property
		/// </summary>
		/// <param name="name" />
		public DisplayNameAttribute(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// The name to be displayed in e.g. <see cref="SettingsDialog">The dialog for manual selection of instrument</see>
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}
	}
}
