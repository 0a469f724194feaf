namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// A base class for the library's objects which report problems and information to the caller
	/// through the <see cref="Error"/> event
	/// </summary>
	public abstract class ErrorCreator
	{
		/// <summary>
		/// Fires whenever this object reports an error or a piece of information
		/// </summary>
		public event ErrorEventHandler Error;

		/// <summary>
		/// Reports an error to the handlers of <see cref="Error"/>
		/// </summary>
		/// <param name="message">A human-readable description of the error</param>
		protected void RaiseError(string message)
		{
			Raise(new ErrorEventArgs(ErrorLevel.Error, message));
		}

		/// <summary>
		/// Reports a piece of information to the handlers of <see cref="Error"/>
		/// </summary>
		/// <param name="message">A human-readable description of what happened</param>
		protected void RaiseInfo(string message)
		{
			Raise(new ErrorEventArgs(ErrorLevel.Info, message));
		}

		private void Raise(ErrorEventArgs e)
		{
			ErrorEventHandler handler = Error;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
