using System;
using System.Collections;
using System.ComponentModel;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// A comparer that orders properties by the placement given in their <see cref="SortAttribute"/>
	/// </summary>
	public class SortAttributeComparer : IComparer
	{
		#region IComparer Members

		/// <summary>
		/// Compares two objects, favoring the placement specified in the Sort attribute, falling back on string compare
		/// </summary>
		/// <param name="x"/>
		/// <param name="y"/>
		/// <returns></returns>
		public int Compare(object x, object y)
		{
			if (x is PropertyDescriptor && y is PropertyDescriptor)
			{
				PropertyDescriptor px = (PropertyDescriptor)x;
				PropertyDescriptor py = (PropertyDescriptor)y;
				// Placements are compared only when both descriptors carry the attribute; if
				// either one lacks it, both are compared by their string form.
				if (px.Attributes[typeof(SortAttribute)] != null && py.Attributes[typeof(SortAttribute)] != null)
				{
					int ix = ((SortAttribute)px.Attributes[typeof(SortAttribute)]).Placement;
					int iy = ((SortAttribute)py.Attributes[typeof(SortAttribute)]).Placement;
					// Equal placements compare as 0, so their relative order is left to the sort.
					return ix.CompareTo(iy);
				}
				else
				{
					return x.ToString().CompareTo(y.ToString());
				}
			}
			else
			{
				return x.ToString().CompareTo(y.ToString());
			}
		}

		#endregion
	}
}
