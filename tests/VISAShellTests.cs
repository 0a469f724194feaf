/*
 * Tests VISAShellCommands against a Mono registry kept in a temporary folder. The static
 * constructor sets MONO_REGISTRY_PATH before any test touches Registry. Each test's constructor
 * rebuilds Software\Agilent with only IO Libraries\CurrentVersion\BaseDir, and deletes
 * InteractiveIO.exe from BaseDir. AddCommand writes a VISAShell command key with its label,
 * command, arguments and any SupportedModels patterns. The tests then check which commands are
 * registered, listed and chosen as default for a model, and how a command's arguments are
 * expanded.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Agilent.Synthetic.DeviceDiscovery.VISAShell;
using Microsoft.Win32;
using Xunit;

namespace Agilent.Synthetic.DeviceDiscovery.Tests
{
	/// <summary>
	/// Keeps Mono's registry in a temporary folder, set up as the IO Libraries installation leaves it
	/// </summary>
	public class VISAShellTests
	{
		/// <summary>
		/// The Guid gives each run its own folder and registry.
		/// </summary>
		static readonly string folder = Path.Combine(Path.GetTempPath(), "visashell-tests-" + Guid.NewGuid().ToString("N"));
		static readonly string baseDir = folder + Path.DirectorySeparatorChar;
		RegistryKey agilent;

		static VISAShellTests()
		{
			Directory.CreateDirectory(folder);
			// Set in the static constructor, so it takes effect before any instance constructor
			// opens Registry.LocalMachine.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
		}

		public VISAShellTests()
		{
			// Passing false means the delete does not throw when the tree is missing. Each test
			// then starts from the same tree.
			Registry.LocalMachine.CreateSubKey("Software").DeleteSubKeyTree("Agilent", false);
			agilent = Registry.LocalMachine.CreateSubKey(@"Software\Agilent");
			agilent.CreateSubKey(@"IO Libraries\CurrentVersion").SetValue("BaseDir", baseDir);
			// Without this file, UpdateVISAShell registers only OpenWebpage.
			File.Delete(baseDir + "InteractiveIO.exe");
		}

		RegistryKey AddCommand(string name, string command, string arguments, params string[] models)
		{
			RegistryKey key = agilent.CreateSubKey(@"VISAShell\" + name);
			// SupportedModels holds one value per model pattern. A command without that key is
			// offered for every model, as OpenWebpage is below.
			key.SetValue("", name);
			key.SetValue("Command", command);
			key.SetValue("Arguments", arguments);
			if (models.Length > 0)
			{
				RegistryKey supported = key.CreateSubKey("SupportedModels");
				foreach (string model in models)
					supported.SetValue(model, "");
			}
			return key;
		}

		[Fact]
		public void UpdateVISAShellRegistersTheDefaultCommands()
		{
			// With no InteractiveIO.exe present, exactly one command is registered and it becomes
			// DefaultAction.
			VISAShellCommands.UpdateVISAShell();
			Assert.Single(VISAShellCommands.ShellCommands());
			Assert.Equal("Open Webpage", VISAShellCommands.FindCommand("OpenWebpage").Action);
			Assert.Equal("OpenWebpage", agilent.OpenSubKey("VISAShell").GetValue("DefaultAction"));

			// An empty file is enough for InteractiveIO to be registered, with "$(VISA)" as its
			// argument. The DefaultAction that names it is kept.
			File.WriteAllText(baseDir + "InteractiveIO.exe", "");
			agilent.OpenSubKey("VISAShell", true).SetValue("DefaultAction", "InteractiveIO");
			VISAShellCommands.UpdateVISAShell();
			RegistryKey interactive = agilent.OpenSubKey(@"VISAShell\InteractiveIO");
			Assert.Equal(baseDir + "InteractiveIO.exe", interactive.GetValue("Command"));
			Assert.Equal("$(VISA)", interactive.GetValue("Arguments"));
			Assert.Equal("InteractiveIO", agilent.OpenSubKey("VISAShell").GetValue("DefaultAction"));

			// A DefaultAction naming a command that does not exist is reset to OpenWebpage.
			agilent.OpenSubKey("VISAShell", true).SetValue("DefaultAction", "Removed");
			VISAShellCommands.UpdateVISAShell();
			Assert.Equal("OpenWebpage", agilent.OpenSubKey("VISAShell").GetValue("DefaultAction"));
		}

		[Fact]
		public void CommandsAreListedAndFoundForAModel()
		{
			// With no VISAShell key at all there is no default command.
			Assert.Null(VISAShellCommands.DefaultCommand("N8241A"));
			AddCommand("OpenWebpage", "http://$(IP)/", "");
			AddCommand("ArbTool", "arb", "$(VISA)", "N824[0-9]A");
			AddCommand("DcTool", "dc", "$(VISA)", "N8201A", "N821.A");
			RegistryKey visaShell = agilent.OpenSubKey("VISAShell", true);
			// A value named after the model overrides the list, so N8201A gets DcTool. Otherwise
			// the first command in DefaultAction that supports the model is chosen: N8211A does
			// not match N824[0-9]A and falls to OpenWebpage.
			visaShell.SetValue("DefaultAction", "ArbTool,OpenWebpage");
			visaShell.SetValue("N8201A", "DcTool");

			Assert.Equal(3, VISAShellCommands.ShellCommands().Length);
			Assert.Equal(2, VISAShellCommands.ShellCommands("N8241A").Length);
			Assert.Equal(2, VISAShellCommands.ShellCommands("N8211A").Length);
			// Patterns match the whole model name, so "N8241AB" matches no pattern and only
			// OpenWebpage remains.
			Assert.Single(VISAShellCommands.ShellCommands("N8241AB"));
			// Names are looked up without regard to case.
			Assert.Equal("arbtool", VISAShellCommands.FindCommand("ARBTOOL").Name.ToLower());
			Assert.Null(VISAShellCommands.FindCommand("Scope"));

			Assert.Equal("dctool", VISAShellCommands.DefaultCommand("N8201A").Name.ToLower());
			Assert.Equal("arbtool", VISAShellCommands.DefaultCommand("N8241A").Name.ToLower());
			Assert.Equal("openwebpage", VISAShellCommands.DefaultCommand("N8211A").Name.ToLower());
		}

		[Fact]
		public void ExecuteDelegateStartsTheCommandWithTheInstrumentsAddress()
		{
			string program = Path.Combine(folder, "record.sh");
			string record = Path.Combine(folder, "args.txt");
			// The script writes each argument it receives on a line of its own.
			File.WriteAllText(program, "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + record + "\n");
			Process.Start("chmod", "+x " + program).WaitForExit();
			AddCommand("Record", program, "$(VISA) --ip=$(IP) \"model $(MODEL)\" $(MODEL)");

			// $(VISA) becomes TCPIP0::<ip>::inst0::instr and $(IP) the address. A model containing
			// a space and quotes stays a single argument, both alone and inside a quoted argument.
			VISAShellCommands.FindCommand("Record").ExecuteDelegate("127.0.0.2", "N8241 \"A\"")(this, EventArgs.Empty);
			for (int i = 0; i < 100 && !File.Exists(record); i++)
				Thread.Sleep(50);
			// The file can exist before printf has finished writing it, hence the extra pause.
			Thread.Sleep(100);
			Assert.Equal(new string[] { "TCPIP0::127.0.0.2::inst0::instr", "--ip=127.0.0.2", "model N8241 \"A\"", "N8241 \"A\"" }, File.ReadAllLines(record));
		}
	}
}
