using System;
using System.Collections;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Agilent.Synthetic.DeviceDiscovery.VISAShell
{
	/// <summary>
	/// Registry-backed list of launch actions; each subkey of the VISAShell key becomes one
	/// command.
	/// </summary>
	public class VISAShellCommands
	{
		/// <summary>
		/// Shared cache rebuilt on every query; all access goes through its SyncRoot lock.
		/// </summary>
		private static ArrayList commands = new ArrayList();

		/// <summary>
		/// Update the default VISAShell commands on this machine (adds OpenWebpage command if
		/// it's not already there, and InteractiveIO command if it's installed. Makes OpenWebpage
		/// the default command if there is no default already specified).
		/// </summary>
		/// <remarks> Requires administrator access. </remarks>
		public static void UpdateVISAShell()
		{
			// Any registry failure, including missing rights or a missing Agilent key, leaves the
			// registry partly updated and is ignored.
			try {
				// ensure settings are there in the registry
				RegistryKey agilent = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Agilent",true);
				RegistryKey visaShell = agilent.CreateSubKey("VISAShell");
				RegistryKey webpageKey = visaShell.CreateSubKey("OpenWebpage");
				webpageKey.SetValue("","Open Webpage");
				// $(IP) is replaced with the instrument address when the command runs.
				webpageKey.SetValue("Command","http://$(IP)/");
				webpageKey.SetValue("Description","View the instrument's webpage");

				// Interactive IO is optional; a missing IO Libraries key or BaseDir value only
				// skips this command.
				try {				
					RegistryKey ioKey = agilent.OpenSubKey("IO Libraries").OpenSubKey("CurrentVersion");
					// Plain concatenation, so BaseDir must already end with a path separator.
					string ioLibPath = ioKey.GetValue("BaseDir").ToString()+"InteractiveIO.exe";
					ioKey.Close();
					if (System.IO.File.Exists(ioLibPath)) {
						RegistryKey interactiveIOKey = visaShell.CreateSubKey("InteractiveIO");
						interactiveIOKey.SetValue("","Interactive IO");
						interactiveIOKey.SetValue("Command",ioLibPath);
						interactiveIOKey.SetValue("Arguments","$(VISA)");
						interactiveIOKey.SetValue("Description","Connect to the instrument using Interactive IO");
					}
				} catch(Exception) {}


				// if the default action key isn't there then create it and make OpenWebpage the default
				string deflt = visaShell.GetValue("DefaultAction","").ToString();
				// A default naming only deleted command subkeys is reset the same way as an empty one;
				// the subkeys are opened rather than their names compared, as registry names ignore case.
				if (deflt == "" || Array.TrueForAll(deflt.Split(",".ToCharArray()), delegate(string name) { return visaShell.OpenSubKey(name) == null; }))
					visaShell.SetValue("DefaultAction","OpenWebpage");
			} catch (Exception) {}
		}

		/// <summary>
		/// Refresh the list of known commands (should be done a lot because it is pretty cheep and it is dynamic based on registry).
		/// </summary>
		public static void RefreshCommands() 
		{
			// On any registry error the cache stays empty or partly filled and callers simply see
			// fewer commands.
			try { 
				lock (commands.SyncRoot) {
					commands.Clear();

					RegistryKey visaShell = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Agilent").OpenSubKey("VISAShell");
					foreach(string name in visaShell.GetSubKeyNames()) {
						RegistryKey cmdK = visaShell.OpenSubKey(name);
						string action = cmdK.GetValue("","").ToString();
						string cmd = cmdK.GetValue("Command","").ToString();
						string arg = cmdK.GetValue("Arguments","").ToString();
						string desc = cmdK.GetValue("Description","").ToString();
						string [] models = null;

						// Without a SupportedModels subkey, models stays null and the command
						// matches every model.
						RegistryKey clist = cmdK.OpenSubKey("SupportedModels");
						if (clist != null) {
							// Model patterns are the value names; the values themselves are not
							// read.
							models = clist.GetValueNames();
							clist.Close();
						}
				
						commands.Add(new VISAShellCommand(name,cmd,arg,action,desc,models));
						cmdK.Close();
					}
					visaShell.Close();
				}
			} catch (Exception) {}
		}

		/// <summary>
		/// Get a list of all the known shell commands (general).
		/// </summary>
		/// <returns></returns>
		public static VISAShellCommand[] ShellCommands() 
		{
			// Every query rereads the registry so edits take effect without a restart.
			RefreshCommands();
			lock (commands.SyncRoot) {
				return (VISAShellCommand[])commands.ToArray(typeof(VISAShellCommand));
			}
		}

		/// <summary>
		/// Get a list of all the known shell commands that support a given model.
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		public static VISAShellCommand[] ShellCommands(string model)
		{
			RefreshCommands();
			lock (commands.SyncRoot) {
				ArrayList subSet = new ArrayList();
				foreach(VISAShellCommand c in commands) {
					if (c.SupportsModel(model))
						subSet.Add(c);
				}
				return (VISAShellCommand[])subSet.ToArray(typeof(VISAShellCommand));
			}
		}

		/// <summary>
		///  Find a value that has a name that matches the specified regular expression
		/// </summary>
		/// <param name="key"> the registry key os search </param>
		/// <param name="nameRegex"> the regular expression to wmatch the name against </param>
		/// <returns> the first value that matches the regular expression</returns>
		private static string FindMatchingValue(RegistryKey key, string nameRegex)
		{
			foreach(string name in key.GetValueNames()) {
				// Unanchored match, so the value name only needs to occur somewhere within its
				// text; the first match in enumeration order wins.
				if (Regex.IsMatch(name,nameRegex)) {
					return key.GetValue(name).ToString();
				}
			}
			return null;
		}

		/// <summary>
		/// Get the default command for a particular model (based on entries in the default action link)
		/// </summary>
		/// <param name="model"> the model </param>
		/// <returns> the first command defiend in the default action.  null if there is no supported default command.</returns>
		public static VISAShellCommand DefaultCommand(string model)
		{
			RegistryKey visaShell = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Agilent")?.OpenSubKey("VISAShell");
			if (visaShell == null)
				return null;
			
			// does it have entry for default model specific default?
			string deflt = FindMatchingValue(visaShell,model);
			if (deflt == null)
				deflt = visaShell.GetValue("DefaultAction","OpenWebpage").ToString(); // use generic default

			RegistryKey defaultAction = visaShell.OpenSubKey(deflt);
			if (defaultAction != null)
				defaultAction.Close();
			visaShell.Close();
			
			// A default may list several comma-separated commands; the first one that exists and
			// supports the model wins, e.g. "InteractiveIO,OpenWebpage".
			foreach(string cmdStr in deflt.Split(",".ToCharArray())) {
				VISAShellCommand cmd = FindCommand(cmdStr);
				if (cmd != null && cmd.SupportsModel(model))
					return cmd;
			}
			
			return null;
		}

		/// <summary>
		/// Find a specific command by name.
		/// </summary>
		/// <param name="name"> the command name </param>
		/// <returns> the matching command or null </returns>
		public static VISAShellCommand FindCommand(string name)
		{
			foreach(VISAShellCommand cmd in ShellCommands()) {
				// Names compare case-insensitively; a null name throws.
				if (cmd.Name.ToLower() == name.ToLower())
					return cmd;
			}
			return null;
		}
	}
}
