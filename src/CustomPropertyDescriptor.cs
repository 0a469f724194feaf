using System;
using System.ComponentModel;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// A wrapper class upon <see cref="System.ComponentModel.PropertyDescriptor"/> to provide support for <see cref="ShouldSerializeValue">
	/// ShouldSerializeValue</see>
	/// </summary>
	public class CustomPropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor pd;
		private bool shouldSerialize = false;
		/// <remarks>For the sake of performance, this object wraps the Property Desriptor object
		///  instead of creating a new object</remarks>
		/// <param name="pd">The PropertyDescriptor object to wrap</param>
		public CustomPropertyDescriptor(PropertyDescriptor pd)
			: base(pd)
		{
			this.pd = pd;
			// Every descriptor starts out reporting that nothing needs serializing, until SetValue
			// or ResetValue is called on it.
			shouldSerialize = false;
		}
		
		/// <summary>
		/// If a <see cref="DisplayNameAttribute"/> is available, uses it; otherwise uses default value
		/// </summary>		
		public override string DisplayName
		{

			get
			{
				// The attribute is looked up by this library's type, so the framework's own
				// DisplayNameAttribute is not picked up here.
				if (pd.Attributes[typeof(DisplayNameAttribute)] != null)
				{
					return ((DisplayNameAttribute)pd.Attributes[typeof(DisplayNameAttribute)]).Name;
				}
				return base.DisplayName;
			}
		}
		#region Passthroughs
		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.CanResetValue"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>
		/// <param name="component"/>
		public override bool CanResetValue(object component)
		{
			return pd.CanResetValue(component);
		}

		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.ComponentType"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>
		public override Type ComponentType
		{
			get
			{
				return pd.ComponentType;
			}
		}
		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.GetValue"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>
		/// <param name="component"/>
		public override object GetValue(object component)
		{
			return pd.GetValue(component);
		}

		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.IsReadOnly"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>
		public override bool IsReadOnly
		{
			get
			{
				return pd.IsReadOnly;
			}
		}

		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.PropertyType"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>	
		public override Type PropertyType
		{
			get
			{
				return pd.PropertyType;
			}
		}

		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.ResetValue"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>
		/// <param name="component"/>

		public override void ResetValue(object component)
		{
			// The flag is set before delegating, so it reads true even if the reset that follows
			// throws.
			shouldSerialize = true;
			pd.ResetValue(component);
		}

		/// <summary>
		///  Wraps <see cref="PropertyDescriptor.SetValue"/> to provide <see cref="ShouldSerializeValue"/> support
		/// </summary>
		/// <param name="component"/>
		/// <param name="value"/>
		public override void SetValue(object component, object value)
		{
			shouldSerialize = true;
			pd.SetValue(component, value);
		}
		#endregion

		/// <summary>
		/// Gets whether a given (set) property should be serialized
		/// </summary>
		/// <param name="component"/>
		/// <returns>Returns true if the property has been set or reset through this descriptor</returns>
		public override bool ShouldSerializeValue(object component)
		{
			// The flag belongs to this wrapper instance; GetProperties creates new wrappers on
			// every call, so it does not carry over from one call to the next.
			return shouldSerialize;
		}

	}
}
