using System;
using System.IO;
using System.Runtime.CompilerServices;

// The tests share one key store, whose files the code opens unshared: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Security.Tests
{
	// Settings, key store, logs, the install-time folder and the temporary folders point at a temporary home, so tests never touch the user's own
	// nor another run's; the home goes when the run ends.
	static class TestHome
	{
		// The project's run settings start the test host with a new home as its temporary folder (TMPDIR, which Mono reads once, before the
		// tests load): the add-in keeps its store there (FileSystemUtility.TempPath). Run otherwise, the home is made in the temporary folder.
		static readonly string Temp = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath());
		public static readonly string Path = System.IO.Path.GetFileName(Temp).StartsWith("security-home-") ? Temp : System.IO.Path.Combine(Temp, "security-home-" + Guid.NewGuid().ToString("N"));

		[ModuleInitializer]
		internal static void Init()
		{
			// The temporary folder of the programs the tests start.
			Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(System.IO.Path.Combine(Path, "tmp")).FullName);
			// xunit runs the tests in an AppDomain of their own, unloaded at the end of the run (ProcessExit is not raised there).
			AppDomain.CurrentDomain.DomainUnload += (s, e) => Directory.Delete(Path, true);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, "config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, "data"));
			BRAVAVO.Logic.InstallTimeParams.BRAVAVOProgramDataDir = System.IO.Path.Combine(Path, "programdata");
		}
	}
}
