using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Agilent.Synthetic.DeviceDiscovery.VISAShell
{
	/// <summary>
	/// This classes handles the service provided by the VISA Shell and also instantiates the web browser to show the instrument webpage .
	/// </summary>
	public class VISAShellCommand
	{
		private string name;
		private string action;
		private string command;
		private string arguments;
		private string description;
		/// <summary>
		/// Null means no restriction; an empty list would match no model.
		/// </summary>
		private ArrayList supportedModels;
		
		public VISAShellCommand(string name, string command, string arguments, string action, string description, string[] supportedModels) 
		{
			this.name = name;
			this.action = action;
			this.command = command;
			this.arguments = arguments;
			this.description = description;
			if (supportedModels != null) 
				this.supportedModels = new ArrayList(supportedModels);
			else
				this.supportedModels = null;
		}

		public string Name { get { return name; } }
		public string Action { get { return action; } }

		/// <summary>
		/// Get a instance of a delegate that will execute this command for a specific IP and model.
		/// </summary>
		/// <param name="ip"> the IP</param>
		/// <param name="model"> the model </param>
		/// <returns> a delagte that when invoked will execute the command for the given IP and model </returns>
		public EventHandler ExecuteDelegate(string ip, string model)
		{
			// The executor captures the values at this moment so the handler can be attached to a
			// menu item and run later.
			return new EventHandler(new VisaExecutor(command,arguments,ip,model).Execute);
		}

		private class VisaExecutor {
			string ip;
			string model;
			string command;
			string arguments;

			public VisaExecutor(string command, string arguments, string ip, string model) 
			{
				this.command = command;
				this.arguments = arguments;
				this.ip = ip;
				this.model = model;
			}

			private string ResolveVars(string source) 
			{
				// Plain substitution for the file name, where no quoting is applied.
				source = source.Replace("$(VISA)","TCPIP0::"+ip+"::inst0::instr");
				source = source.Replace("$(IP)",ip);
				source = source.Replace("$(MODEL)",model);
				return source;
			}

			private string ResolveArguments(string source)
			{
				StringBuilder result = new StringBuilder();
				bool inQuotes = false;
				int i = 0;
				while (i < source.Length) {
					string value = null;
					int length = 0;
					// Scans left to right so substituted text is never scanned again for further
					// placeholders.
					if (string.CompareOrdinal(source, i, "$(VISA)", 0, 7) == 0) {
						value = "TCPIP0::"+ip+"::inst0::instr";
						length = 7;
					} else if (string.CompareOrdinal(source, i, "$(IP)", 0, 5) == 0) {
						value = ip;
						length = 5;
					} else if (string.CompareOrdinal(source, i, "$(MODEL)", 0, 8) == 0) {
						value = model;
						length = 8;
					}
					if (length > 0) {
						string escaped = EscapeArgument(value == null ? "" : value);
						// Outside quotes the value is wrapped in its own quotes; inside an
						// existing quoted section only escaping is added, e.g. "$(IP)" stays a
						// single argument.
						result.Append(inQuotes ? escaped : "\"" + escaped + "\"");
						i += length;
					} else {
						// Tracks whether the template itself has opened a quoted section.
						if (source[i] == '"')
							inQuotes = !inQuotes;
						result.Append(source[i]);
						i++;
					}
				}
				return result.ToString();
			}

			/// <summary>
			/// Escapes for the usual Windows command-line parsing: backslashes count as escapes
			/// only before a quote.
			/// </summary>
			private static string EscapeArgument(string value)
			{
				StringBuilder sb = new StringBuilder();
				int backslashes = 0;
				foreach (char c in value) {
					if (c == '\\') {
						backslashes++;
						continue;
					}
					// Backslashes before a quote are doubled and one more escapes the quote, e.g.
					// a\" becomes a\\\".
					if (c == '"')
						sb.Append('\\', backslashes * 2 + 1);
					else
						sb.Append('\\', backslashes);
					backslashes = 0;
					sb.Append(c);
				}
				// Trailing backslashes are doubled so they cannot escape the closing quote added
				// by the caller.
				sb.Append('\\', backslashes * 2);
				return sb.ToString();
			}
			
			public void Execute(object sender, EventArgs e) {
				try {
					System.Diagnostics.Process proc = new System.Diagnostics.Process();
					proc.StartInfo.FileName = ResolveVars(command);
					proc.StartInfo.Arguments = ResolveArguments(arguments);
					proc.StartInfo.UseShellExecute = true;
					proc.Start(); 
				} catch(Exception) {}
			}

		}
		
		/// <summary>
		/// Does this command support a model.  We do this by comparing the VISA compatable identification of the model with the
		/// Supported models patterns.
		/// </summary>
		/// <param name="model">the model returned from *IDN?</param>
		/// <returns>true if this command should used to interact with the specified model</returns>
		public bool SupportsModel(string model) 
		{
			if (supportedModels == null)
				return true; // no restrictions defined

			foreach(string modelPat in supportedModels) {
				// Patterns are anchored, so they must match the entire model string.
				if (Regex.IsMatch(model,"^"+modelPat+"$"))
					return true;
			}
			return false;
		}


	}
}
