using System;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Event arguments for indicating a problem from the Device Discovery Library
	/// </summary>
	public class ErrorEventArgs
	{
		/// <summary/>
		protected ErrorLevel mLevel;
		/// <summary/>
		protected string mMsg;
		/// <summary>
		/// Initliazes this object to describe a given error at a given severity level
		/// </summary>
		/// <param name="level">How severe the error is</param>
		/// <param name="message">A human-readable description of the error</param>
		public ErrorEventArgs(ErrorLevel level, string message)
		{
			mLevel = level;
			mMsg = message;
		}
		/// <summary>
		/// The level of severity for this error
		/// </summary>
		public ErrorLevel Level
		{
			get
			{
				return mLevel;
			}
		}
		/// <summary>
		/// A human-readable description of this error
		/// </summary>
		public string Message
		{
			get
			{
				return mMsg;
			}
		}
		/// <summary>
		///  Gets whether this error is equal to another given error (compares message and level)
		/// </summary>
		/// <param name="obj">The error to compare against</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj is ErrorEventArgs)
			{
				ErrorEventArgs evt = (ErrorEventArgs) obj;
				// Equality is by value, so two separately created events with the same message and
				// level are equal, and a WarningEventArgs can equal a plain ErrorEventArgs.
				return evt.Message == Message && evt.Level == Level;
			}
			else
				return base.Equals (obj);
		}

		/// <summary>
		/// Gets a hashcode based on the error's message and level
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// A null Message throws here, though Equals would accept it.
			return Message.GetHashCode() + Level.GetHashCode();
		}
	}
}
