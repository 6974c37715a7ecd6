using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using EHKP;
using log4net;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// The key manager: the keys of the key store, filtered by the KeyManagementDisplay* settings,
    /// and the key-server searches for missing keys. Closing only hides it.
    /// </summary>
    public class KeyManagementForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(KeyManagementForm));

        private readonly HostApps hostApp;
        private readonly ProgressDialog progressDialog = new ProgressDialog();
        private ListView keyListView;

        /// <summary>Raised when a second instance of the desktop app asks the running one to show itself.</summary>
        public event EventHandler ShowMeMessageReceived;

        /// <summary>Asked for a passphrase by the key operations when there is no add-in instance.</summary>
        public event EventHandler<PassphraseRequiredEventArgs> OnPassphraseRequired;

        public KeyManagementForm(HostApps hostApp)
        {
            this.hostApp = hostApp;
            InitializeComponent();
            RevocationUtility.AddPassphraseRequired(PassOnPassphraseRequired);
            // The handle is made now, so that the show-me broadcast and BeginInvoke reach the
            // form before it is first shown.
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
            BRAVAVO.Options o = BRAVAVO.Options.Default;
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
                    entry.ExpirationDateTimeLocal?.ToShortDateString() ?? "never", entry.SecretKeyAvailable ? "pair" : "public" }) { Tag = entry });
            }
            keyListView.EndUpdate();
        }

        public void ShowKeyGenerationDialog(IWin32Window owner)
        {
            using (GenerateNewKeyForm form = new GenerateNewKeyForm(hostApp))
                form.ShowDialog(owner);
            RefreshKeys();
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
        /// Runs work on a worker thread while the modal progress dialog is shown.
        /// </summary>
        private void RunWithProgress(string status, Action work)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => work();
            worker.RunWorkerCompleted += (s, e) => progressDialog.DialogResult = DialogResult.OK;
            worker.RunWorkerAsync();
            progressDialog.StatusText = status;
            progressDialog.ShowDialog();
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
            this.Controls.Add(this.keyListView);
            this.Controls.Add(toolStrip);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Key Management";
        }
    }
}
