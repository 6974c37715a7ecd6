/*
 * Tests the key manager by first putting keys into the key store directly and then driving
 * KeyManagementForm on its own STA thread, clicking its toolbar commands as a user would. Each
 * test instance starts a local key server on a free port and points the key server options at it.
 * While a test runs, a timer on the UI thread finds each modal dialog and fills it in from the
 * fields userId, file and cancel, which the test must set before the click that opens the dialog.
 * Results are read back from the key store, from files the dialogs wrote, or from the list rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using BRAVAVO.GUI;
using BRAVAVO.Logic.PGP;
using EHKP;
using HkpServer;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Support;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// Parallel runs are turned off because these tests share the key store, the global options and
	/// the add-in module setting.
	/// </summary>
	[CollectionDefinition("KeyManagement", DisableParallelization = true)]
	public class KeyManagementCollection { }

	// Jobs 10 to 15: the desktop app's key manager, its commands clicked on the selected key and each dialog answered as a user would.
	[Collection("KeyManagement")]
	public class KeyManagementTests : IDisposable
	{
		const string Pass = "secret123";
		/// <summary>
		/// tag is unique for each test instance, so user IDs made from it never match keys that
		/// other runs left in the key store.
		/// </summary>
		readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8), serverFolder = TestKeys.TempFolder(), files = TestKeys.TempFolder(), host;
		readonly KeyServer server;
		/// <summary>
		/// Read by Answer and by the passphrase handler on the UI thread: file is the path typed
		/// into file dialogs, userId is the ID typed into key dialogs, and cancel makes passphrase
		/// prompts give up.
		/// </summary>
		string file, userId;
		bool cancel;

		public KeyManagementTests()
		{
			int port = TestKeys.FreePort();
			server = new KeyServer(port, serverFolder);
			host = "http://127.0.0.1:" + port;
			BRAVAVO.Options.Default.KeyServers = new System.Collections.Specialized.StringCollection { host };
			BRAVAVO.Options.Default.DefaultKeyServer = host;
			// The desktop app has no add-in module (one left by the add-in's tests would prompt on its own thread).
			typeof(ADXAddinModule).GetProperty("CurrentInstance").GetSetMethod(true).Invoke(null, new object[] { null });
		}

		public void Dispose() => server.Dispose();

		static long Pair(string user)
		{
			KeyRings rings = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "RSA", MasterKeyStrength = 1024, SubKeyType = "RSA", SubKeyStrength = 1024, Passphrase = Pass, UserIds = new[] { user } });
			KeysUtility.SaveKeyRing(rings.PgpSecretKeyRing, rings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
			KeysUtility.SaveKeyRing(rings.PgpPublicKeyRing, rings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
			return rings.PgpPublicKeyRing.GetPublicKey().KeyId;
		}

		/// <summary>
		/// Single throws unless exactly one public ring in the key store has this ID.
		/// </summary>
		static PgpPublicKey PublicKey(long id) => KeysUtility.GetPublicKeyRingFromPath(KeysUtility.GetExistingKeyrings(true, false).Single(k => k.LongKeyId == id).FilePath).GetPublicKey();

		static PgpPublicKey KeyIn(string path)
		{
			using (var stream = File.OpenRead(path)) return new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(stream)).GetPublicKey();
		}

		internal static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items) => items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? Items(d.DropDownItems) : new ToolStripItem[0]));

		static void Click(Form form, string command) => Items(form.Controls.OfType<ToolStrip>().Single().Items).Single(i => i.Text == command).PerformClick();

		/// <summary>
		/// Returns null when no row has the key, which the filter tests use to tell hidden keys
		/// from shown ones.
		/// </summary>
		static ListViewItem Row(Form form, long id) => All(form).OfType<ListView>().Single().Items.Cast<ListViewItem>().FirstOrDefault(r => ((KeyInfo)r.Tag).LongKeyId == id);

		/// <summary>
		/// Throws NullReferenceException when the key is not listed.
		/// </summary>
		static void Select(Form form, long id) => Row(form, id).Selected = true;

		// The key manager shown on a UI thread of its own; each modal window it opens is answered by Answer.
		void Ui(Action<KeyManagementForm> steps)
		{
			// The exception is captured on the UI thread and rethrown on the test thread with its
			// first stack, so xunit reports the real failure.
			ExceptionDispatchInfo error = null;
			var thread = new Thread(() =>
			{
				// Mono's WindowsFormsSynchronizationContext posts to the thread that made the first one (perhaps another test's),
				// so background work started here (progress dialogs) completes through a context of this thread.
				WindowsFormsSynchronizationContext.AutoInstall = false;
				var pump = new Control();
				pump.CreateControl();
				SynchronizationContext.SetSynchronizationContext(new ThreadContext(pump));
				// busy.Add is false for a form that is already being answered, so a dialog is
				// answered only once while its BeginInvoke is pending.
				var busy = new HashSet<Form>();
				var answerer = new System.Windows.Forms.Timer { Interval = 100 };
				answerer.Tick += (s, e) =>
				{
					// InvokeRequired leaves out forms from other threads, Modal leaves out
					// modeless windows the test drives itself, and ProgressDialog is left alone
					// because it closes on its own.
					foreach (var f in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Modal && f.Visible && !(f is ProgressDialog) && busy.Add(f)).ToList())
						f.BeginInvoke((Action)(() => { Answer(f); busy.Remove(f); }));
				};
				answerer.Start();
				var form = new KeyManagementForm(HostApps.EOPGPWin);
				// With cancel false the prompt resumes with Pass; with cancel true it gives up, so
				// the operation should not change the key.
				form.OnPassphraseRequired += (s, e) => { e.Passphrases = new Dictionary<long, char[]> { { e.KeyIds[0], Pass.ToCharArray() } }; e.Resume = !cancel; };
				try { form.Show(); steps(form); }
				catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
				answerer.Dispose();
				form.Dispose();
				WindowsFormsSynchronizationContext.AutoInstall = true;
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// After 120 seconds the thread is treated as hung, which is usually a dialog that no
			// branch of Answer could close.
			Assert.True(thread.Join(120000), "the key manager hangs");
			error?.Throw();
		}

		/// <summary>
		/// Post queues the callback on the pump control's thread without waiting, and Send runs it
		/// there and waits, so continuations return to the UI thread that created the pump.
		/// </summary>
		internal class ThreadContext : SynchronizationContext
		{
			readonly Control pump;
			public ThreadContext(Control pump) { this.pump = pump; }
			public override void Post(SendOrPostCallback d, object state) => pump.BeginInvoke(d, new[] { state });
			public override void Send(SendOrPostCallback d, object state) => pump.Invoke(d, new[] { state });
		}

		// The user fills what the dialog asks (key generation, user ID, file name), then takes its default button.
		void Answer(Form form)
		{
			var controls = All(form).ToList();
			if (form is GenerateNewKeyForm)
			{
				// Every text box gets the passphrase except UserIds_textBox, so the passphrase and
				// its confirmation match.
				foreach (var box in controls.OfType<TextBox>()) box.Text = box.Name == "UserIds_textBox" ? userId : Pass;
				controls.OfType<ComboBox>().Single(c => c.Name == "KeyType_comboBox").SelectedIndex = 0;
			}
			if (form is AddUserIDDialog)
				controls.OfType<TextBox>().Single().Text = userId;
			if (form is KeyEntryDetailsDialog)
			{
				// The button only works once its tab is selected; any modal dialog the click opens
				// is caught by a later timer tick, because that dialog is not in the busy set.
				var add = controls.OfType<Button>().Single(b => b.Name == "btAddUser");
				((TabControl)add.Parent.Parent).SelectedTab = (TabPage)add.Parent;
				add.PerformClick();
			}
			if (form.GetType().Name == "DialogForm")
			{
				// The type must equal ComboBox exactly, which leaves out derived combo boxes; the
				// last plain combo box takes the path.
				controls.Where(c => c.GetType() == typeof(ComboBox)).Last().Text = file;
				controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
			}
			else if (form.AcceptButton != null && form.Visible)
				form.AcceptButton.PerformClick();
			else if (form.Visible)
				form.Close();
		}

		[Fact]
		public void GenerateListsThePairAndBacksUpItsSecretKey()
		{
			userId = "gen-" + tag + "@example.org";
			file = Path.Combine(files, "backup.asc");
			long id = 0;
			Ui(form =>
			{
				// The chain of dialogs ends in a save dialog, so the secret key backup is written
				// to file and its key ID shows which key was generated.
				form.ShowKeyGenerationDialog(form);
				id = KeysUtility.GetSecretKeyRingFromPath(file).GetSecretKey().KeyId;
				Assert.Equal("pair", Row(form, id).SubItems[5].Text);
			});
			Assert.Equal(userId, PublicKey(id).GetUserIds().Cast<string>().Single());
		}

		[Fact]
		public void ViewFiltersHidePublicKeysAndKeyPairs()
		{
			long pair = Pair("filter-" + tag);
			var ring = TestKeys.MakePublicRing("public-" + tag);
			string message = null;
			KeysUtility.ImportKeyRingFromString(TestKeys.Armor(ring), ref message);
			long other = ring.GetPublicKey().KeyId;
			Ui(form =>
			{
				// The view filters are toggles: Public keys hides public-only keys, Key pairs
				// hides pairs, and clicking each one again shows them.
				Click(form, "Public keys");
				Assert.Null(Row(form, other));
				Assert.NotNull(Row(form, pair));
				Click(form, "Key pairs");
				Assert.Null(Row(form, pair));
				Click(form, "Public keys");
				Click(form, "Key pairs");
				Assert.NotNull(Row(form, other));
			});
		}

		[Fact]
		public void AddedUserIdIsCertifiedOnTheKey()
		{
			long id = Pair("uid-" + tag);
			userId = "Second <second-" + tag + "@example.org>";
			// Details opens KeyEntryDetailsDialog, Answer clicks btAddUser there, and the
			// AddUserIDDialog that this opens receives userId.
			Ui(form => { Select(form, id); Click(form, "Details..."); });
			Assert.Contains(userId, PublicKey(id).GetUserIds().Cast<string>());
		}

		// The user-ID window: Add adds an ID, Close with it selected keeps it, Remove removes it.
		[Fact]
		public void ManageUserIdsAddsKeepsOnCloseAndRemoves()
		{
			long id = Pair("manage-" + tag);
			userId = "second-" + tag;
			Func<bool> onKey = () => PublicKey(id).GetUserIds().Cast<string>().Contains(userId);
			Ui(form =>
			{
				var entry = new KeyManagementEntry(KeysUtility.GetExistingKeyrings(true, false).Single(k => k.LongKeyId == id), KeysUtility.GetExistingKeyrings(false, true).Single(k => k.LongKeyId == id));
				using (var dialog = new ManageUserIDs { KeyManagementEntry = entry, KeyRings = new KeyRings(KeysUtility.GetPublicKeyRingFromPath(entry.PublicKeyFilePath), KeysUtility.GetSecretKeyRingFromPath(entry.SecretKeyFilePath)) })
				{
					dialog.AddPassphraseRequiredHandler((s, e) => { e.Passphrases = new Dictionary<long, char[]> { { e.KeyIds[0], Pass.ToCharArray() } }; e.Resume = true; });
					// This dialog is shown without being modal, so the timer skips it and the test
					// clicks its buttons; the AddUserIDDialog that Add... opens is modal and is
					// answered.
					dialog.Show(form);
					Func<string, Button> button = text => All(dialog).OfType<Button>().Single(b => b.Text == text);
					button("Add...").PerformClick();
					Assert.True(onKey());
					All(dialog).OfType<ListBox>().Single().SelectedItem = userId;
					button("Close").PerformClick();
					Assert.True(onKey());
					All(dialog).OfType<ListBox>().Single().SelectedItem = userId;
					button("Remove").PerformClick();
					Assert.False(onKey());
				}
			});
		}

		[Fact]
		public void ExpiryChangesOnlyWithThePassphrase()
		{
			long id = Pair("expiry-" + tag);
			Ui(form =>
			{
				Select(form, id);
				// The first try gives up at the passphrase, so GetValidSeconds stays 0, which
				// means the key has no expiry.
				cancel = true;
				Click(form, "Change expiry...");
				Assert.Equal(0, PublicKey(id).GetValidSeconds());
				cancel = false;
				Click(form, "Change expiry...");
				Assert.NotEqual("never", Row(form, id).SubItems[4].Text);
			});
			// The key must be valid for 729 to 732 whole days: 2 × 365 = 730, with room for a leap
			// day and for the division rounding down.
			Assert.InRange(PublicKey(id).GetValidSeconds() / 86400, 729, 732);
		}

		// A passphrase beyond ASCII: the key is made with a second user ID, its passphrase changed and its expiry changed, and the
		// passphrase check then takes the new passphrase.
		[Fact]
		public void NonAsciiPassphraseMakesChangesAndOpensTheKey()
		{
			string old = "gr\u00fc\u00dfe", changed = "na\u00efve", message = null;
			KeyRings rings = KeyRingBuilder.GenerateKeyRings(new KeyGenerationParams { MasterKeyType = "RSA", MasterKeyStrength = 1024, SubKeyType = "RSA", SubKeyStrength = 1024, Passphrase = old, UserIds = new[] { "umlaut-" + tag, "second-" + tag } });
			string secret = KeysUtility.SaveKeyRing(rings.PgpSecretKeyRing, rings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
			string pub = KeysUtility.SaveKeyRing(rings.PgpPublicKeyRing, rings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
			// The passphrase and expiry are changed through KeysUtility directly; the UI is not
			// involved.
			KeysUtility.ChangeKeyringPassphrase(secret, old, changed);
			KeysUtility.ChangeExpirtaion(secret, pub, changed.ToCharArray(), DateTime.UtcNow.AddYears(1));
			Assert.True(KeysUtility.IsPassphraseValidForKey(secret, changed.ToCharArray(), ref message), message);
		}

		[Fact]
		public void RevocationCertificateRevokesTheKeyOnlyWhenImported()
		{
			long id = Pair("revoke-" + tag);
			file = Path.Combine(files, "revocation.asc");
			Ui(form =>
			{
				Select(form, id);
				// The save dialog writes the certificate to file, and the key in the key store is
				// still unrevoked.
				Click(form, "Create revocation certificate...");
				Assert.True(KeyIn(file).IsRevoked());
				Assert.False(PublicKey(id).IsRevoked());
				// File still holds the certificate path, so the open dialog imports it; the
				// revoked key then leaves the default view until Revoked keys is toggled on.
				Click(form, "From file...");
				Assert.Null(Row(form, id));
				Click(form, "Revoked keys");
				Assert.NotNull(Row(form, id));
				Click(form, "Revoked keys");
			});
		}

		[Fact]
		public void TwoKeysImportedFromOneFileAndOneExported()
		{
			PgpPublicKeyRing first = TestKeys.MakePublicRing("first-" + tag), second = TestKeys.MakePublicRing("second-" + tag);
			file = Path.Combine(files, "two.asc");
			// The two armored blocks are joined in one file, so a single import reads both keys.
			File.WriteAllText(file, TestKeys.Armor(first) + TestKeys.Armor(second));
			Ui(form =>
			{
				Click(form, "From file...");
				Assert.NotNull(Row(form, first.GetPublicKey().KeyId));
				Select(form, second.GetPublicKey().KeyId);
				// File is set again before the export, so the answered save dialog writes to a new
				// path.
				file = Path.Combine(files, "export.asc");
				Click(form, "Export public key...");
			});
			Assert.Equal(second.GetPublicKey().GetFingerprint(), KeyIn(file).GetFingerprint());
		}

		// A key ID keeps its leading zero: 16 hex digits, shown as its file is named.
		[Fact]
		public void KeyIdKeepsItsLeadingZero()
		{
			PgpPublicKeyRing ring;
			// The shift is signed, so a negative ID gives a value from -1 to -8 and only IDs whose
			// top four bits are zero end the loop; about one ring in 16 qualifies.
			do ring = TestKeys.MakePublicRing("zero-" + tag); while (ring.GetPublicKey().KeyId >> 60 != 0);
			long id = ring.GetPublicKey().KeyId;
			string message = null;
			KeysUtility.ImportKeyRingFromString(TestKeys.Armor(ring), ref message);
			string file = Path.GetFileName(KeysUtility.GetExistingKeyrings(true, false).Single(k => k.LongKeyId == id).FilePath);
			string shown = null;
			Ui(form => shown = Row(form, id).SubItems[1].Text);
			Assert.Matches("^0[0-9A-F]{15}$", shown);
			Assert.Equal(shown + ".pkr", file);
		}

		[Fact]
		public void KeyServerSearchDownloadUploadAndRefresh()
		{
			var found = TestKeys.MakePublicRing("Found <found-" + tag + "@example.org>");
			string message = null;
			// The key is uploaded before the form opens, so the search has something to find.
			Assert.True(Client.UploadKeyToServer(host, TestKeys.Armor(found), ref message), message);
			long mine = Pair("mine-" + tag);
			Ui(form =>
			{
				All(form).OfType<TextBox>().Single().Text = "found-" + tag;
				All(form).OfType<Button>().Single(b => b.Text == "Search and download").PerformClick();
				Assert.NotNull(Row(form, found.GetPublicKey().KeyId));
				Select(form, mine);
				Click(form, "Upload key");
			});
			Assert.Single(Client.GetListOfKeys(host, "mine-" + tag).Keys);

			// The server's copy gains a user ID; refreshing brings it into the key store.
			var rings = KeysUtility.AddUserIdToKey("more-" + tag, Pass.ToCharArray(), new KeyRings(
				KeysUtility.GetPublicKeyRingFromPath(KeysUtility.GetExistingKeyrings(true, false).Single(k => k.LongKeyId == mine).FilePath),
				KeysUtility.GetSecretKeyRingFromPath(KeysUtility.GetExistingKeyrings(false, true).Single(k => k.LongKeyId == mine).FilePath)));
			Assert.True(Client.UploadKeyToServer(host, TestKeys.Armor(rings.PgpPublicKeyRing), ref message), message);
			Ui(form => { Select(form, mine); Click(form, "Refresh key"); });
			Assert.Contains("more-" + tag, PublicKey(mine).GetUserIds().Cast<string>());
		}
	}
}
