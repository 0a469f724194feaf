using System.Reflection;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// A module for version information tracking.
	/// </summary>
	/// <remarks>See http://www.informit.com/articles/article.asp?p=606584&amp;rl=1 for information on
	///	.NET versioning under COM Interop.
	///	</remarks>
	public class VersionInfo
	{
		/// <summary>
		/// Gets the version number of the current dll, 
		/// such as 1.7.3 or 1.0.1045.0
		/// </summary>
		public static string Version
		{
			get 
			{
				return GetVersionFromFullName(Assembly.GetAssembly(typeof(VersionInfo)).FullName);
			}
		}

		/// <summary>
		/// Gets the version number of the DLL which generated the given asesembly fullname
		/// </summary>
		/// <param name="fullname"></param>
		/// <returns></returns>
		public static string GetVersionFromFullName(string fullname)
		{
			string[] pieces = fullname.Split(",".ToCharArray());   
			if (pieces.Length > 2 && pieces[1].IndexOf("=") != -1)   
			{   
				return pieces[1].Split("=".ToCharArray())[1].Trim();  
			}
			return "Unknown";
		}
    }
}
