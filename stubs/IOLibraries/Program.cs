// Stand-in for the IO Libraries installation (host software, not rebuilt).
//   mono InteractiveIO.exe --install   leaves the registry keys that the installation leaves:
//                                      HKLM\Software\Agilent, and HKLM\Software\Agilent\IO Libraries\CurrentVersion
//                                      with BaseDir, the folder of this program
//   mono InteractiveIO.exe <address>   shows the VISA address it was started with, as Interactive IO
//                                      would connect to it
// Under Mono, MONO_REGISTRY_PATH names the folder of the registry (/etc/mono/registry by default).
using System;
using System.IO;
using Microsoft.Win32;

namespace InteractiveIO
{
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length == 1 && args[0] == "--install")
			{
				string baseDir = Path.GetDirectoryName(Path.GetFullPath(typeof(Program).Assembly.Location)) + Path.DirectorySeparatorChar;
				RegistryKey current = Registry.LocalMachine.CreateSubKey(@"Software\Agilent\IO Libraries\CurrentVersion");
				current.SetValue("BaseDir", baseDir);
				current.Close();
				Console.WriteLine("IO Libraries stand-in installed, BaseDir " + baseDir);
				return;
			}
			Console.WriteLine("Interactive IO connected to " + string.Join(" ", args));
		}
	}
}
