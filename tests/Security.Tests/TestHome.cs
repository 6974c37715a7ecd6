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
	// Settings, key store, logs and the install-time folder point at a temporary home, so tests never touch the user's own.
	static class TestHome
	{
		public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "security-home-" + Guid.NewGuid().ToString("N"));

		[ModuleInitializer]
		internal static void Init()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, "config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, "data"));
			BRAVAVO.Logic.InstallTimeParams.BRAVAVOProgramDataDir = System.IO.Path.Combine(Path, "programdata");
		}
	}
}
