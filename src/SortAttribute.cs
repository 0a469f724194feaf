using System;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// An Attribute class that specifies a sort order for a given property and a place within that order in which it should appear
	/// </summary>
	public class SortAttribute : Attribute
	{
		/// <summary>
		/// Holds the sort position; lower numbers come first.
		/// </summary>
		private int placement = 0;
		/// <summary>
		///  Intializes the class with a placement within the sort order in which it should appear
		/// </summary>
		/// <param name="placement"/>
		public SortAttribute(int placement)
		{
			this.placement = placement;
		}

		/// <summary>
		/// The placement within the sort order in which it should appear
		/// </summary>
		/// <value>Lower numbers come first</value>
		public int Placement
		{
			get
			{
				return placement;
			}
		}
	}
}
