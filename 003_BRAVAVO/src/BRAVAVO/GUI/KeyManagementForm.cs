using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using EHKP;
using log4net;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// The key manager: the keys of the key store, filtered by the KeyManagementDisplay* settings,
    /// the commands on the selected key or the list, and the key-server searches. Closing only hides it.
    /// </summary>
    public class KeyManagementForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(KeyManagementForm));

        private readonly HostApps hostApp;
        private readonly ProgressDialog progressDialog = new ProgressDialog();
        private ListView keyListView;
        private TextBox searchBox;
        private bool working;

        /// <summary>Raised when a second instance of the desktop app asks the running one to show itself.</summary>
        public event EventHandler ShowMeMessageReceived;

        /// <summary>Asks the desktop host for a passphrase; in Outlook the add-in's prompt is used.</summary>
        public event EventHandler<PassphraseRequiredEventArgs> OnPassphraseRequired;

        /// <summary>Raised when a command's work on the key files has ended; reloads of the key files wait for it.</summary>
        public event EventHandler WorkEnded;

        public bool Working { get { return working; } }

        public KeyManagementForm(HostApps hostApp)
        {
            this.hostApp = hostApp;
            InitializeComponent();
            // On Windows the handle is made now, so that a second instance's show-me broadcast
            // reaches the hidden form; Mono has no such broadcast.
            if (Type.GetType("Mono.Runtime") == null)
                CreateHandle();
            RefreshKeys();
        }

        private void PassOnPassphraseRequired(object sender, PassphraseRequiredEventArgs e)
        {
            OnPassphraseRequired?.Invoke(sender, e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == EShared.NativeMethods.WM_SHOWME)
                ShowMeMessageReceived?.Invoke(this, EventArgs.Empty);
            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Reloads the key list from the key store: one row a key, its public and secret rings joined.
        /// </summary>
        public void RefreshKeys()
        {
            if (working)
                return;
            BRAVAVO.Options o = BRAVAVO.Options.Default;
            long? selected = keyListView.SelectedItems.Count > 0 ? ((KeyInfo)keyListView.SelectedItems[0].Tag).LongKeyId : (long?)null;
            keyListView.BeginUpdate();
            keyListView.Items.Clear();
            foreach (var ids in KeysUtility.GetExistingKeyrings(true, true).GroupBy(k => k.LongKeyId))
            {
                KeyInfo secret = ids.FirstOrDefault(k => k.IsSecretKey);
                KeyManagementEntry entry = new KeyManagementEntry(ids.FirstOrDefault(k => !k.IsSecretKey) ?? secret, secret);
                if (!(entry.SecretKeyAvailable ? o.KeyManagementDisplayPairs : o.KeyManagementDisplayPublic)
                    || (entry.Revoked && !o.KeyManagementDisplayRevoked) || (entry.Expired && !o.KeyManagementDisplayExpired))
                    continue;
                keyListView.Items.Add(new ListViewItem(new[] { entry.UserId, entry.KeyId, entry.Type, entry.CreationDateLocal.ToShortDateString(),
                    entry.ExpirationDateTimeLocal?.ToShortDateString() ?? "never", entry.SecretKeyAvailable ? "pair" : "public" }) { Tag = entry, Selected = entry.LongKeyId == selected });
            }
            keyListView.EndUpdate();
        }

        /// <summary>
        /// Generates a key pair, then offers the backup of its secret key.
        /// </summary>
        public void ShowKeyGenerationDialog(IWin32Window owner)
        {
            using (GenerateNewKeyForm form = new GenerateNewKeyForm(hostApp))
                if (form.ShowDialog(owner) == DialogResult.OK && form.KeyRings != null)
                    using (ExportKeyDialog backup = new ExportKeyDialog())
                        if (backup.ShowDialog(owner) == DialogResult.Yes)
                            Export(form.KeyRings.PgpSecretKeyRing, form.KeyRings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16") + "-secret.asc");
            RefreshKeys();
        }

        /// <summary>
        /// Runs a command on the selected key; with secret, only on a key pair. Errors are shown.
        /// </summary>
        private void OnSelected(bool secret, Action<KeyManagementEntry> command)
        {
            if (keyListView.SelectedItems.Count == 0)
                return;
            KeyManagementEntry entry = (KeyManagementEntry)keyListView.SelectedItems[0].Tag;
            if (secret && !entry.SecretKeyAvailable)
                MessageBox.Show(this, "This needs the secret key: choose a key pair.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                Run(() => command(entry));
        }

        private void Run(Action command)
        {
            try
            {
                command();
            }
            catch (Exception ex)
            {
                log.Error("Key management command failed.", ex);
                bool wrongPassphrase = ex is PgpException && ex.Message.ToLower().StartsWith(Localization.ResourceStrings.TxwasntableToDecodeSecretKeyPleaseCheckThePassword());
                MessageBox.Show(this, wrongPassphrase ? Localization.ResourceStrings.TxID2558_Incorrect_passphrase() : ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshKeys();
        }

        /// <summary>
        /// Asks for the passphrase through the add-in's prompt, or the host's handler; null if cancelled.
        /// </summary>
        private char[] AskPassphrase(KeyInfo key, string operation)
        {
            string passphrase = null;
            if (hostApp == HostApps.Outlook)
                return AddinModule.CurrentInstance.PromptForPassphrase(ref passphrase, this, key, operation) == DialogResult.OK ? passphrase.ToCharArray() : null;
            PassphraseRequiredEventArgs e = new PassphraseRequiredEventArgs() { Key = key, KeyIds = new[] { key.LongKeyId }, Operation = operation };
            OnPassphraseRequired?.Invoke(this, e);
            return e.Resume ? e.Passphrases[key.LongKeyId] : null;
        }

        private string AskSavePath(string fileName)
        {
            using (SaveFileDialog dialog = new SaveFileDialog() { FileName = fileName, Filter = "Key files (*.asc)|*.asc|All files (*.*)|*.*" })
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
        }

        private void Export(PgpKeyRing ring, string fileName)
        {
            string path = AskSavePath(fileName);
            if (path != null)
                KeysUtility.SaveKeyRing(path, ring);
        }

        private void ChangeExpiry(KeyManagementEntry entry)
        {
            using (ChangeExpirationDateDialog dialog = new ChangeExpirationDateDialog())
            {
                dialog.MinDate = DateTime.Now.AddDays(1);
                DateTime current = entry.ExpirationDateTimeLocal ?? DateTime.Now.AddYears(2);
                dialog.CurrentExpirationDateTime = current < dialog.MinDate ? dialog.MinDate : current;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                char[] passphrase = AskPassphrase(entry.SecretKeyInfo, OperationsRequireingPassphrase.ChangeKeyExpirationDate);
                if (passphrase != null)
                    KeysUtility.ChangeExpirtaion(entry.SecretKeyFilePath, entry.PublicKeyFilePath, passphrase, dialog.CurrentExpirationDateTime.ToUniversalTime());
            }
        }

        private void ChangePassphrase(KeyManagementEntry entry)
        {
            char[] oldPassphrase = AskPassphrase(entry.SecretKeyInfo, OperationsRequireingPassphrase.ChangePassphraseOld);
            char[] newPassphrase = oldPassphrase == null ? null : AskPassphrase(entry.SecretKeyInfo, OperationsRequireingPassphrase.ChangePassphraseNew);
            if (newPassphrase != null)
                KeysUtility.ChangeKeyringPassphrase(entry.SecretKeyFilePath, new string(oldPassphrase), new string(newPassphrase));
        }

        private void Revoke(KeyManagementEntry entry)
        {
            char[] passphrase = AskPassphrase(entry.SecretKeyInfo, OperationsRequireingPassphrase.RevokeKey);
            if (passphrase != null)
                RevocationUtility.RevokeKey(KeysUtility.GetSecretKeyRingFromPath(entry.SecretKeyFilePath), passphrase, KeysUtility.GetPublicKeyRingFromPath(entry.PublicKeyFilePath));
        }

        private void CreateRevocationCertificate(KeyManagementEntry entry)
        {
            bool cancel = false;
            RevocationUtility.RevocationCertificateOutputFilePathNeeded = (s, e) => e.Cancel = (e.OutputFilePath = AskSavePath(entry.KeyId + "-revocation.asc")) == null;
            RevocationUtility.AddPassphraseRequired(PassOnPassphraseRequired);
            try
            {
                RevocationUtility.CreateRevocationCertificate(entry, this, ref cancel);
            }
            finally
            {
                RevocationUtility.RemovePassphraseRequired(PassOnPassphraseRequired);
            }
        }

        private void ImportFromFiles()
        {
            using (OpenFileDialog dialog = new OpenFileDialog() { Multiselect = true, Filter = "Key files (*.asc;*.gpg;*.pgp;*.key)|*.asc;*.gpg;*.pgp;*.key|All files (*.*)|*.*" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    foreach (string file in dialog.FileNames)
                        KeysUtility.ImportKeyRingFromFile(file);
        }

        private void Upload(KeyManagementEntry entry)
        {
            UploadKeysOperation op = new UploadKeysOperation() { KeyInfo = entry, KeyServer = BRAVAVO.Options.Default.DefaultKeyServer };
            RunWithProgress("Uploading the key...", () =>
            {
                string message = null;
                op.Success = Client.UploadKeyToServer(op.KeyServer, File.ReadAllText(op.KeyInfo.PublicKeyFilePath), ref message);
                op.Message = message;
            });
            MessageBox.Show(this, op.Message, "Upload to " + op.KeyServer, MessageBoxButtons.OK, op.Success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        private void RefreshKey(KeyManagementEntry entry)
        {
            RefreshKeysOperation op = new RefreshKeysOperation() { KeyInfo = entry, Host = BRAVAVO.Options.Default.DefaultKeyServer };
            RunWithProgress("Refreshing the key...", () =>
            {
                try
                {
                    string message = null;
                    op.Success = KeysUtility.ImportKeyRingFromString(Client.GetKey(op.Host, op.KeyInfo.KeyId), ref message);
                    op.Message = op.Success ? "The key was refreshed from " + op.Host + "." : message;
                }
                catch (Exception ex)
                {
                    log.Info("Key refresh failed.", ex);
                    op.Exception = ex;
                    op.Message = ex.Message;
                }
            });
            MessageBox.Show(this, op.Message, "Key server", MessageBoxButtons.OK, op.Success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        private void RefreshAll()
        {
            RefreshAllKeysOperation op = new RefreshAllKeysOperation() { Host = BRAVAVO.Options.Default.DefaultKeyServer };
            RunWithProgress("Refreshing all keys...", () =>
            {
                string report = null;
                op.Success = KeyServerUtility.RefreshAllKeysFromServer(ref report);
                op.Report = report;
            });
            MessageBox.Show(this, op.Report, "Refresh from " + op.Host, MessageBoxButtons.OK, op.Success ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        public void SearchSevrerForMissingRecipientKeys(List<string> missingRecipientKeys)
        {
            SearchAndOffer(missingRecipientKeys.ToArray());
        }

        public void SearchSevrerForMissingSignatureKey(string keyId)
        {
            SearchAndOffer(keyId.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? keyId : "0x" + keyId);
        }

        /// <summary>
        /// Searches every configured key server for each term and offers the keys found for download.
        /// </summary>
        private void SearchAndOffer(params string[] terms)
        {
            List<SearchKeyServerOperation> searches = new List<SearchKeyServerOperation>();
            foreach (string server in BRAVAVO.Options.Default.KeyServers)
                foreach (string term in terms)
                    searches.Add(new SearchKeyServerOperation(null) { Host = server, Search = term });
            RunWithProgress("Searching key servers...", () => searches.ForEach(Search));

            List<SelectableServerKeyInfo> found = new List<SelectableServerKeyInfo>();
            foreach (SelectableServerKeyInfo key in searches.Where(s => s.Success).SelectMany(s => s.Ski.SelectableKeys))
                if (!found.Any(f => f.Keyid == key.Keyid))
                    found.Add(key);
            if (found.Count == 0)
            {
                MessageBox.Show("No keys were found on the key servers for: " + string.Join(", ", terms), "Key server",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DownloadKeysOperation download = new DownloadKeysOperation() { KeyInfos = ChooseKeys(found) };
            if (download.KeyInfos.Count == 0)
                return;
            RunWithProgress("Downloading keys...", () => Download(download));
            MessageBox.Show(download.Report, "Key server", MessageBoxButtons.OK, MessageBoxIcon.Information);
            RefreshKeys();
        }

        private static void Search(SearchKeyServerOperation op)
        {
            try
            {
                op.Ski = Client.GetListOfKeys(op.Host, op.Search);
                op.Success = op.Ski != null && op.Ski.Keys != null;
            }
            catch (Exception ex)
            {
                // A server that has no key for the term answers with an error too.
                log.Info("Key server search for " + op.Search + " on " + op.Host + " failed.", ex);
                op.Exception = ex;
            }
        }

        private static void Download(DownloadKeysOperation op)
        {
            StringBuilder report = new StringBuilder();
            foreach (SelectableServerKeyInfo key in op.KeyInfos)
            {
                string message = null;
                try
                {
                    if (KeysUtility.ImportKeyRingFromString(Client.GetKey(key.Host, key.Keyid), ref message))
                        message = "imported";
                }
                catch (Exception ex)
                {
                    log.Error("Key download failed.", ex);
                    message = ex.Message;
                }
                report.AppendLine(key.Keyid + " " + key.UIDsStr + ": " + message);
            }
            op.Report = report.ToString();
        }

        /// <summary>
        /// Lets the user tick the keys to download; all are ticked at first.
        /// </summary>
        private static List<SelectableServerKeyInfo> ChooseKeys(List<SelectableServerKeyInfo> keys)
        {
            using (Form dialog = new Form() { Text = "Keys found on the key servers", ClientSize = new System.Drawing.Size(520, 260), FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen })
            {
                CheckedListBox list = new CheckedListBox() { Dock = DockStyle.Fill, CheckOnClick = true };
                keys.ForEach(k => list.Items.Add(k.Keyid + "  " + k.UIDsStr, true));
                FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
                Button cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, UseVisualStyleBackColor = true };
                Button ok = new Button() { Text = "Download", DialogResult = DialogResult.OK, UseVisualStyleBackColor = true };
                panel.Controls.AddRange(new Control[] { cancel, ok });
                dialog.Controls.AddRange(new Control[] { list, panel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                bool download = dialog.ShowDialog() == DialogResult.OK;
                for (int i = 0; i < keys.Count; i++)
                    keys[i].Selected = download && list.GetItemChecked(i);
            }
            return keys.Where(k => k.Selected).ToList();
        }

        /// <summary>
        /// Runs work on a worker thread while the modal progress dialog is shown; its error is passed on.
        /// </summary>
        private void RunWithProgress(string status, Action work)
        {
            Exception error = null;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => work();
            worker.RunWorkerCompleted += (s, e) => { error = e.Error; working = false; WorkEnded?.Invoke(this, EventArgs.Empty); progressDialog.DialogResult = DialogResult.OK; };
            working = true;
            worker.RunWorkerAsync();
            progressDialog.StatusText = status;
            progressDialog.ShowDialog();
            if (error != null)
                throw new ApplicationException(error.Message, error);
        }

        private void ShowDetails(object sender, EventArgs e)
        {
            if (keyListView.SelectedItems.Count == 0)
                return;
            KeyManagementEntry entry = (KeyManagementEntry)keyListView.SelectedItems[0].Tag;
            using (KeyEntryDetailsDialog dialog = new KeyEntryDetailsDialog())
            {
                dialog.KeyManagementEntry = entry;
                dialog.KeyRings = new KeyRings(KeysUtility.GetPublicKeyRingFromPath(entry.PublicKeyFilePath),
                    entry.SecretKeyAvailable ? KeysUtility.GetSecretKeyRingFromPath(entry.SecretKeyFilePath) : null);
                dialog.AddPassphraseRequiredHandler(PassOnPassphraseRequired);
                dialog.ShowDialog(this);
                if (dialog.UserIdsChanged)
                    RefreshKeys();
            }
        }

        private void InitializeComponent()
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("Generate key pair...", null, (s, e) => ShowKeyGenerationDialog(this));
            toolStrip.Items.Add("Details...", null, ShowDetails);
            ToolStripDropDownButton key = new ToolStripDropDownButton("Key");
            key.DropDownItems.Add("Change expiry...", null, (s, e) => OnSelected(true, ChangeExpiry));
            key.DropDownItems.Add("Change passphrase...", null, (s, e) => OnSelected(true, ChangePassphrase));
            key.DropDownItems.Add("Revoke...", null, (s, e) => OnSelected(true, Revoke));
            key.DropDownItems.Add("Create revocation certificate...", null, (s, e) => OnSelected(true, CreateRevocationCertificate));
            key.DropDownItems.Add("Export public key...", null, (s, e) => OnSelected(false, k => Export(KeysUtility.GetPublicKeyRingFromPath(k.PublicKeyFilePath), k.KeyId + ".asc")));
            key.DropDownItems.Add("Export secret key...", null, (s, e) => OnSelected(true, k => Export(KeysUtility.GetSecretKeyRingFromPath(k.SecretKeyFilePath), k.KeyId + "-secret.asc")));
            ToolStripDropDownButton import = new ToolStripDropDownButton("Import");
            import.DropDownItems.Add("From file...", null, (s, e) => Run(ImportFromFiles));
            import.DropDownItems.Add("From clipboard", null, (s, e) => Run(() => KeysUtility.ImportKeyRingFromClipboard(this)));
            ToolStripDropDownButton server = new ToolStripDropDownButton("Key server");
            server.DropDownItems.Add("Upload key", null, (s, e) => OnSelected(false, Upload));
            server.DropDownItems.Add("Refresh key", null, (s, e) => OnSelected(false, RefreshKey));
            server.DropDownItems.Add("Refresh all keys", null, (s, e) => Run(RefreshAll));
            toolStrip.Items.AddRange(new ToolStripItem[] { key, import, server });
            ToolStripDropDownButton view = new ToolStripDropDownButton("View");
            foreach (string shown in new[] { "Pairs", "Public", "Revoked", "Expired" })
            {
                string setting = "KeyManagementDisplay" + shown;
                ToolStripMenuItem item = new ToolStripMenuItem(shown == "Pairs" ? "Key pairs" : shown + " keys")
                    { CheckOnClick = true, Checked = (bool)BRAVAVO.Options.Default[setting] };
                item.CheckedChanged += (s, e) => { BRAVAVO.Options.Default[setting] = item.Checked; BRAVAVO.Options.Default.Save(); RefreshKeys(); };
                view.DropDownItems.Add(item);
            }
            toolStrip.Items.Add(view);
            this.keyListView = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
            foreach (string column in new[] { "User ID", "Key ID", "Type", "Created", "Expires", "Keys" })
                this.keyListView.Columns.Add(column, column == "User ID" ? 260 : column == "Key ID" ? 130 : 90);
            this.keyListView.DoubleClick += new EventHandler(this.ShowDetails);
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.searchBox = new TextBox() { Width = 300 };
            Button search = new Button() { Text = "Search and download", AutoSize = true, UseVisualStyleBackColor = true };
            search.Click += (s, e) => { if (searchBox.Text.Trim().Length > 0) SearchAndOffer(searchBox.Text.Trim()); };
            FlowLayoutPanel searchPanel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(3) };
            searchPanel.Controls.AddRange(new Control[] { new Label() { Text = "Key server search (name, address or 0x key ID):", AutoSize = true, Anchor = AnchorStyles.Left }, searchBox, search });
            this.Controls.Add(this.keyListView);
            this.Controls.Add(searchPanel);
            this.Controls.Add(toolStrip);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Key Management";
        }
    }
}
