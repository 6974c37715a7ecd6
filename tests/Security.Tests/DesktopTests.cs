using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using BRAVAVO.GUI;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using EOPGPTray;
using EOPGPWin;
using Microsoft.Win32;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Support;
using Xunit;

namespace Security.Tests
{
	// The desktop service's port is fixed: its tests run one after another, apart from other tests.
	[CollectionDefinition("DesktopService", DisableParallelization = true)]
	public class DesktopServiceCollection : ICollectionFixture<DesktopServiceCollection.Stop>
	{
		// Afterwards the tray's loop ends, so its key-list refreshes don't read the key store while other tests write it.
		public class Stop : IDisposable
		{
			public void Dispose() => DesktopApp.Stop();
		}
	}

	// The desktop app started in this process as `EOPGPWin.exe ImportKeys <file>` starts it, its tray on a thread of its own.
	// Its service is opened on the tray's thread, as the start opens it.
	static class DesktopApp
	{
		public static readonly PgpPublicKeyRing StartKey = TestKeys.MakePublicRing("start@example.org");
		static Thread _thread;

		// Mono's machine registry (the context menu's exe location) goes to the test home; it is read at the first registry use.
		[ModuleInitializer]
		internal static void Init() => Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(TestHome.Path, "registry"));

		public static void Start()
		{
			lock (StartKey)
				if (_thread == null)
				{
					// Fails here when another running copy holds the port and would take this one's calls.
					var port = new TcpListener(IPAddress.Loopback, 9182);
					port.Start();
					port.Stop();
					string[] args = { "ImportKeys", KeyFile(StartKey) };
					_thread = new Thread(() =>
					{
						// As in KeyManagementTests.Ui, the tray's background work (the key manager's commands) completes on the tray's own thread;
						// Mono's auto-installed context would post it to the thread of the first (perhaps ended) test. It stays off while the tray runs.
						WindowsFormsSynchronizationContext.AutoInstall = false;
						var pump = new Control();
						pump.CreateControl();
						SynchronizationContext.SetSynchronizationContext(new KeyManagementTests.ThreadContext(pump));
						CommandParamProcessor.Instance.Process(args);
					}) { IsBackground = true };
					_thread.SetApartmentState(ApartmentState.STA);
					_thread.Start();
					WaitFor(() => Imported(StartKey));
				}
			// The tray first works off the key-list refreshes that key-store changes queued.
			TrayApplicationContext.Instance.HiddenForm.Invoke(new Action(() => { }));
		}

		public static void Stop()
		{
			if (_thread == null) return;
			TrayApplicationContext.Instance.HiddenForm.Invoke(new Action(TrayApplicationContext.Instance.ExitThread));
			_thread.Join(10000);
			WindowsFormsSynchronizationContext.AutoInstall = true;
		}

		public static void WithoutService(Action action)
		{
			if (_thread != null) ServiceController.Instance.ShutDownService();
			try { action(); }
			finally { if (_thread != null) TrayApplicationContext.Instance.HiddenForm.Invoke(new Action(ServiceController.Instance.InitService)); }
		}

		public static string KeyFile(PgpPublicKeyRing ring)
		{
			string file = Path.Combine(TestKeys.TempFolder(), "key.asc");
			File.WriteAllText(file, TestKeys.Armor(ring));
			return file;
		}

		public static bool Imported(PgpPublicKeyRing ring) => KeysUtility.GetExistingKeyrings(true, false).Any(k => k.LongKeyId == ring.GetPublicKey().KeyId);

		public static bool WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
			return done();
		}
	}

	// The code opens key files unshared: the file jobs run apart from other tests that use the key store.
	[CollectionDefinition("DesktopFiles", DisableParallelization = true)]
	public class DesktopFilesCollection { }

	[Collection("DesktopFiles")]
	public class DesktopTests
	{
		internal const string Pass = "secret";
		static readonly string User = "desk-" + Guid.NewGuid().ToString("N") + "@example.org";
		internal static readonly string SecretPath;
		internal static readonly List<KeyInfo> Recipients;

		static DesktopTests()
		{
			KeyRings rings = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "RSA", MasterKeyStrength = 1024, SubKeyType = "RSA", SubKeyStrength = 1024, Passphrase = Pass, UserIds = new[] { User } });
			SecretPath = KeysUtility.SaveKeyRing(rings.PgpSecretKeyRing, rings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
			KeysUtility.SaveKeyRing(rings.PgpPublicKeyRing, rings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
			Recipients = KeysUtility.GetExistingKeyrings(true, false).Where(k => k.UserId.Contains(User)).ToList();
		}

		// The logic as the forms join it; the test answers the passphrase prompts in turn.
		internal static EncDecLogic Logic(params string[] passphrases)
		{
			var logic = new EncDecLogic();
			int asked = 0;
			logic.OnPassphraseRequired += (s, e) =>
			{
				e.Passphrases = new Dictionary<long, char[]> { { e.KeyIds[0], passphrases[Math.Min(asked++, passphrases.Length - 1)].ToCharArray() } };
				e.Resume = true;
			};
			return logic;
		}

		// A text file and a binary file in folder "src", and an output folder.
		static string[] Inputs(out string outDir)
		{
			string root = TestKeys.TempFolder(), src = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
			outDir = Directory.CreateDirectory(Path.Combine(root, "out")).FullName;
			File.WriteAllText(Path.Combine(src, "a.txt"), "text");
			File.WriteAllBytes(Path.Combine(src, "b.bin"), new byte[] { 0, 1, 2, 255 });
			return Directory.GetFiles(src);
		}

		static List<string> SignEncrypt(EncDecLogic logic, string[] files, string outDir)
		{
			bool report = true;
			logic.SignAndEncrypt(files, Recipients, outDir, SecretPath, out var results, ref report, true);
			return results;
		}

		[Fact]
		public void SignEncryptPutsSeveralFilesIntoOneArchive()
		{
			string[] files = Inputs(out string outDir);
			var results = SignEncrypt(Logic(Pass), files, outDir);
			Assert.Equal(new[] { Path.Combine(outDir, "src.tar.pgp") }, results);
			Assert.Equal(results, Directory.GetFiles(outDir));
			Assert.False(File.Exists(Path.Combine(FileSystemUtility.TempPath, "src.tar")));
		}

		[Fact]
		public void DecryptVerifyUnpacksTheArchive()
		{
			string[] files = Inputs(out string outDir);
			var result = Logic(Pass).Decrypt(SignEncrypt(Logic(Pass), files, outDir)).Single();
			Assert.True(result.Success && result.Verified == true, result.Message);
			Assert.Equal(outDir, result.OutputFilePath);
			foreach (string file in files)
				Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(outDir, "src", Path.GetFileName(file))));
		}

		[Fact]
		public void LoneFolderArchiveTakesTheFolderName()
		{
			string[] files = Inputs(out string outDir);
			var archive = SignEncrypt(Logic(Pass), new[] { Path.GetDirectoryName(files[0]) }, outDir);
			Assert.Equal(new[] { Path.Combine(outDir, "src.tar.pgp") }, archive);
			Assert.True(Logic(Pass).Decrypt(archive).Single().Success);
			Assert.Equal(File.ReadAllBytes(files[0]), File.ReadAllBytes(Path.Combine(outDir, "src", Path.GetFileName(files[0]))));
		}

		[Fact]
		public void MessageWithoutFileNameDecryptsToTheInputLessItsExtension()
		{
			string piped = Path.Combine(TestKeys.TempFolder(), "piped.txt.gpg");
			using (var output = File.Create(piped))
				StreamEncryptor.ProcessStream(true, false, null, output, new MemoryStream(new byte[] { 104, 105 }), "", DateTime.Now, null, KeysUtility.SelectPublicSubKeys(Recipients));
			var result = Logic(Pass).Decrypt(new List<string> { piped }).Single();
			Assert.Equal(Path.Combine(Path.GetDirectoryName(piped), "piped.txt"), result.OutputFilePath);
			Assert.Equal("hi", File.ReadAllText(result.OutputFilePath));
		}

		[Fact]
		public void DetachedSignatureIsValidUntilTheFileChanges()
		{
			string file = Inputs(out _)[0];
			bool report = true;
			Logic(Pass).Sign(new[] { file }, Path.GetDirectoryName(file), SecretPath, out var signatures, ref report, false);
			Func<bool?> verified = () => Logic().Verify(signatures).Single().Verified;
			Assert.True(verified());
			File.AppendAllText(file, "!");
			Assert.False(verified());
		}

		[Fact]
		public void SignedArchiveIsKeptBesideItsSignature()
		{
			string[] files = Inputs(out string outDir);
			bool report = true;
			Logic(Pass).Sign(files, outDir, SecretPath, out var results, ref report, true);
			Assert.Equal(new[] { Path.Combine(outDir, "src.tar"), Path.Combine(outDir, "src.tar.sig") }, results);
			Assert.True(Logic().Verify(results.Skip(1)).Single().Verified);
		}

		// A signer whose key is not in the key store is named in the results, signature and signed archive alike.
		[Fact]
		public void UnknownSignerIsReported()
		{
			KeyRings stranger = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "RSA", MasterKeyStrength = 1024, SubKeyType = "RSA", SubKeyStrength = 1024, Passphrase = Pass, UserIds = new[] { "stranger@example.org" } });
			string[] files = Inputs(out string outDir);
			string secret = Path.Combine(outDir, "stranger.skr");
			File.WriteAllBytes(secret, stranger.PgpSecretKeyRing.GetEncoded());
			bool report = true;
			Logic(Pass).Sign(files.Take(1), Path.GetDirectoryName(files[0]), secret, out var signature, ref report, false);
			Logic(Pass).SignAndEncrypt(files, Recipients, outDir, secret, out var archive, ref report, true);
			var results = Logic().Verify(signature).Concat(Logic(Pass).Decrypt(archive)).ToList();
			Assert.Equal(new bool?[] { false, false }, results.Select(r => r.Verified));
			Assert.All(results, r => Assert.Equal(stranger.PgpSecretKeyRing.GetPublicKey().KeyId, Convert.ToInt64(r.SignatureInfo.KeyId, 16)));
			Assert.True(results[1].Decrypted);
		}

		[Fact]
		public void StartWithWindowsWritesTheRunValue()
		{
			const string run = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";
			object was = Registry.GetValue(run, "EOPGPWin", null);
			try
			{
				SettingsLogic.Instance.StartWithWindows = true;
				Assert.Equal("\"" + Application.ExecutablePath + "\"", Registry.GetValue(run, "EOPGPWin", null));
				SettingsLogic.Instance.StartWithWindows = false;
				Assert.False(SettingsLogic.Instance.StartWithWindows);
			}
			finally
			{
				if (was != null) Registry.SetValue(run, "EOPGPWin", was);
			}
		}

		[Fact]
		public void WrongPassphraseOffersRetryAndFailsDecryption()
		{
			string[] files = Inputs(out string outDir);
			var logic = Logic("wrong", Pass);
			int offered = 0;
			logic.OnWrongPassphraseProvided += (s, e) => e.TryAgain = ++offered == 1;
			var archive = SignEncrypt(logic, files, outDir);
			Assert.Equal(1, offered);
			Assert.True(Logic("wrong").Decrypt(archive).Single().PassphraseError);
			Assert.False(Directory.Exists(Path.Combine(outDir, "src")));
		}

		[Fact]
		public void ExistingOutputAsksAndCancelKeepsIt()
		{
			string[] files = Inputs(out string outDir);
			var archive = SignEncrypt(Logic(Pass), files, outDir);
			byte[] first = File.ReadAllBytes(archive[0]);
			var logic = Logic(Pass);
			string asked = null;
			logic.FileAlreadyExists += (s, e) => { asked = e.FullPath; e.Cancel = true; };
			logic.FolderAlreadyExists += (s, e) => e.Cancel = true;
			Assert.Empty(SignEncrypt(logic, files, outDir));
			Assert.Equal(archive[0], asked);
			Assert.Equal(first, File.ReadAllBytes(archive[0]));
			Directory.CreateDirectory(Path.Combine(outDir, "src"));
			Assert.False(logic.Decrypt(archive).Single().Success);
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(outDir, "src")));
		}

		[Fact]
		public void TamperedArchiveFailsItsChecks()
		{
			string[] files = Inputs(out string outDir);
			var archive = SignEncrypt(Logic(Pass), files, outDir);
			byte[] data = File.ReadAllBytes(archive[0]);
			data[data.Length - 30] ^= 1;
			File.WriteAllBytes(archive[0], data);
			var result = Logic(Pass).Decrypt(archive).Single();
			Assert.False(result.Success);
			Assert.False(result.IntegrityVerified);
		}
	}

	// The jobs that need the running app, apart from the file jobs: its tray reads the key store on every change.
	[Collection("DesktopService")]
	public class DesktopServiceTests
	{
		[Fact]
		public void StartCarriesOutTheCommandLineOperation()
		{
			DesktopApp.Start();
			Assert.True(DesktopApp.Imported(DesktopApp.StartKey));
		}

		[Fact]
		public void ClipboardSignEncryptDecryptsBack()
		{
			DesktopApp.Start();
			var logic = DesktopTests.Logic(DesktopTests.Pass);
			string encrypted = null, decrypted = null;
			DecryptionVerificationResult result = null;
			// On the tray's thread, where the clipboard form runs.
			TrayApplicationContext.Instance.HiddenForm.Invoke(new Action(() =>
			{
				Clipboard.SetText("clipboard text");
				bool report = true;
				logic.SignAndEncryptClipboard(DesktopTests.Recipients, DesktopTests.SecretPath, ref report);
				encrypted = Clipboard.GetText();
				result = logic.DecryptClipboard();
				decrypted = Clipboard.GetText();
			}));
			Assert.Contains("BEGIN PGP MESSAGE", encrypted);
			Assert.True(result.Success && result.Verified == true, result.Message);
			Assert.Equal("clipboard text", decrypted);
		}

		static T OnTray<T>(Func<T> read) => (T)TrayApplicationContext.Instance.HiddenForm.Invoke(read);

		// Clicks the button of the tray's open dialog (not another test's) whose type name holds the given part.
		static void Answer(string dialog, string button)
		{
			Form form = null;
			Assert.True(DesktopApp.WaitFor(() => (form = OnTray(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !f.InvokeRequired && f.Visible && f.GetType().FullName.Contains(dialog)))) != null), dialog);
			form.Invoke(new Action(() => KeyManagementTests.All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick()));
		}

		// The context menu's Decrypt on a .pgp file: the user lets it be copied to the folder picked (the home folder);
		// decryption works on the copy, which goes afterwards, and the user's own file stays.
		[Fact]
		public void DecryptOfPgpFileKeepsTheUsersFile()
		{
			DesktopApp.Start();
			string file = Path.Combine(TestKeys.TempFolder(), Guid.NewGuid().ToString("N") + ".txt.pgp");
			string copy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetFileName(file));
			File.WriteAllText(file, "no message");
			try
			{
				new WcfServiceLibraryEOPGP.DesktopService().Decrypt(new[] { file });
				Answer("MessageBox", "Yes");
				Answer("DialogForm", "OK");
				Answer("DecVerReportDialog", "Continue");
				Assert.True(DesktopApp.WaitFor(() => !File.Exists(copy)));
				Assert.True(File.Exists(file));
			}
			finally { File.Delete(copy); }
		}

		// Sign and Encrypt locks "Files in archive" for a lone folder; the reused form unlocks it for files.
		[Fact]
		public void ArchiveChoiceIsLockedForALoneFolderOnly()
		{
			DesktopApp.Start();
			string folder = TestKeys.TempFolder(), file = Path.Combine(folder, "a.txt");
			File.WriteAllText(file, "text");
			var form = TrayApplicationContext.Instance.SignEncryptForm;
			var archive = KeyManagementTests.All(form).OfType<CheckBox>().Single(c => c.Name == "cbFilesInArchive");
			Assert.False(OnTray(() => { form.InputFileList = new[] { folder }; return archive.Enabled; }));
			Assert.True(OnTray(() => { form.InputFileList = new[] { file }; return archive.Enabled; }));
		}

		// Job 15 in the tray: while the key manager's work writes key files, the tray's Sign/Encrypt list doesn't read them
		// (a save meeting a reader fails and leaves its file empty); once the work ends, the list shows the key store.
		[Fact]
		public void TrayKeyListWaitsForTheKeyManagersWork()
		{
			DesktopApp.Start();
			// A key server that holds the search while a key is saved.
			var server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			BRAVAVO.Options.Default.KeyServers = new System.Collections.Specialized.StringCollection { "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port };
			new WcfServiceLibraryEOPGP.DesktopService().DisplayKeyManagementWindow();
			KeyManagementForm manager = null;
			DesktopApp.WaitFor(() => (manager = OnTray(() => Application.OpenForms.OfType<KeyManagementForm>().FirstOrDefault())) != null);
			manager.BeginInvoke(new Action(() =>
			{
				KeyManagementTests.All(manager).OfType<TextBox>().Single().Text = "held";
				KeyManagementTests.All(manager).OfType<Button>().Single(b => b.Text == "Search and download").PerformClick();
			}));
			var saved = TestKeys.MakePublicRing("saved@example.org");
			Func<bool> listed = () => OnTray(() => KeyManagementTests.All(TrayApplicationContext.Instance.SignEncryptForm).OfType<CheckedListBox>().Single()
				.Items.Cast<KeyInfo>().Any(k => k.LongKeyId == saved.GetPublicKey().KeyId));
			var search = server.AcceptTcpClientAsync();
			Assert.True(search.Wait(30000), "the key manager doesn't search");
			using (search.Result)
			{
				KeysUtility.SaveKeyRing(saved, saved.GetPublicKey().KeyId.ToString("X16"), null);
				// The key store's watcher reports the save to the tray meanwhile.
				Thread.Sleep(2000);
				Assert.False(listed());
			}
			server.Stop();
			Assert.True(DesktopApp.WaitFor(listed));
			Form box = null;
			DesktopApp.WaitFor(() => (box = OnTray(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null);
			box.Invoke(new Action(box.Close));
			manager.Invoke(new Action(manager.Hide));
		}
	}
}
