/*
 * Runs the installer's after-install step with options given as on an install command line, then
 * checks that it leaves a patch file, that applying the patch sets the shared options and that the
 * patch file is removed. The seven touched options are read first and written back and saved in
 * the finally block, so later tests start from the same values.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using BRAVAVO.Logic;
using EPGPIC;
using Xunit;

namespace Security.Tests
{
	public class InstallerTests
	{
		[Fact]
		public void AfterInstallWritesTheSettingsThatTheAddinApplies()
		{
			var o = BRAVAVO.Options.Default;
			string[] names = { "AlwaysEncrypt", "RememberPassphraseMinutes", "KeyServers", "WarnMDCInvalid", "WarnNoMDC", "WarnSignatureInvalid", "WarnNoSignature" };
			var before = names.Select(n => o[n]).ToArray();
			try
			{
				// As the install tool runs it: the options on its command line, then AfterInstall.
				var installer = new InstallerQLM { Context = new InstallContext(null, new[] { "AlwaysEncrypt=true", "RememberPassphraseMinutes=7", "KeyServers=http://127.0.0.1:1,http://127.0.0.1:2",
					"WarnMDCFailure=false", "WarnMissingMDC=false", "WarnSigFailure=false", "WarnMissingSig=false" }) };
				// OnAfterInstall is protected on Installer, so reflection calls it directly with
				// an empty saved-state table.
				typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { new Hashtable() });
				Assert.True(File.Exists(InstallTimeParams.PatchLocation));

				InstallTimeParams.ApplyPatchFile();
				Assert.False(File.Exists(InstallTimeParams.PatchLocation));
				Assert.True(o.AlwaysEncrypt);
				Assert.Equal(7, o.RememberPassphraseMinutes);
				Assert.Equal(new[] { "http://127.0.0.1:1", "http://127.0.0.1:2" }, o.KeyServers.Cast<string>());
				// The command line's Warn names differ from the option names, so this shows how
				// each flag maps to its option.
				Assert.False(o.WarnMDCInvalid || o.WarnNoMDC || o.WarnSignatureInvalid || o.WarnNoSignature);
			}
			finally
			{
				for (int i = 0; i < names.Length; i++) o[names[i]] = before[i];
				o.Save();
			}
		}
	}
}
