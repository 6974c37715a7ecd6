/*
 * Runs the tray side of the program. One instance, built by the static constructor, owns the
 * notify icon and its context menu, a hidden minimized form, and the key-management, sign/encrypt,
 * clipboard, options and passphrase forms. Menu clicks and keyring file events are routed to those
 * forms. Handlers that may run off the UI thread re-post their work through BeginInvoke on the
 * hidden form. A FileSystemWatcher on the key storage folder triggers key-list refreshes, which
 * are skipped while the key manager reports Working. Licence changes update the licensing menu
 * text, and exit hides and disposes the tray icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO;

using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using BRAVAVO.GUI;

using EOPGPWin;
using BRAVAVO.Logic.QLM;

namespace EOPGPTray
{
    using BRAVAVO.Logic.Localization;

    class TrayApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Built by the static constructor, so the whole constructor below runs the first time any
        /// static member, such as Instance, is touched.
        /// </summary>
        static readonly TrayApplicationContext _instance;

        Form _mainForm;
        NotifyIcon _trayIcon;
        KeyManagementForm _keyManagementForm;
        SignEncryptParamsForm _signEncryptParamsForm;
        EncryptSignClipboardForm _encryptSignClipboardForm;
        Options _options;
        PassphrasePromptDialog _passphrasePromptDialog;
        /// <summary>
        /// Kept as a field so UpdateLicType can change its text each time the licence changes.
        /// </summary>
        MenuItem _licensingItem;

        /// <summary>
        /// Watches the key storage folder and its subfolders, and is disposed in OnApplicationExit.
        /// </summary>
        FileSystemWatcher _kteWatcher;
        /// <summary>
        /// Read and written only through Exiting. menu_exit_Click sets it before calling
        /// Application.Exit.
        /// </summary>
        bool _exiting;

        /// <summary>
        /// Serves as the BeginInvoke target for work that must run on the thread that created the
        /// forms.
        /// </summary>
        internal Form HiddenForm { get { return _mainForm; } }

        static TrayApplicationContext()
        {
            _instance = new TrayApplicationContext();
        }

        private TrayApplicationContext()
        {
            // Hooked first, so the icon and watcher are released even if the exit does not come
            // from the Exit menu item.
            Application.ApplicationExit += new EventHandler(OnApplicationExit);
            _licensingItem = new MenuItem(Localization.Key9, new EventHandler(menu_Licensing_Click));

            ContextMenu contextMenu = new ContextMenu
                (new MenuItem[] {
                    new MenuItem(Localization.Key12, new EventHandler(signAndEncrypt_Click)),
                    new MenuItem(Localization.Key13, new EventHandler(encrypt_Click)),
                    new MenuItem(Localization.Key14, new EventHandler(sign_Click))
                });

            // In a WinForms menu a "-" caption draws a separator line.
            contextMenu.MenuItems.Add("-");

            contextMenu.MenuItems.AddRange(
                new MenuItem[]
            {
                new MenuItem(Localization.Key15, new EventHandler(decrypt_Click)),
                new MenuItem(Localization.Key16, new EventHandler(decryptASA_Click)),
                new MenuItem(Localization.Key17, new EventHandler(verify_Click)),
                new MenuItem(Localization.Key18, new EventHandler(OnShowMe))
            });

            contextMenu.MenuItems.Add("-");

            contextMenu.MenuItems.Add(new MenuItem(Localization.Key19, new EventHandler(this.menu_Options_Click)));
            contextMenu.MenuItems.Add(_licensingItem);

            contextMenu.MenuItems.Add("-");

            MenuItem clipboardmi = new MenuItem(Localization.Key10);

            clipboardmi.MenuItems.Add(new MenuItem(Localization.Key13, new EventHandler(OnEncryptSignClipboard)));
            clipboardmi.MenuItems.Add(new MenuItem(Localization.Key16, new EventHandler(OnDecryptClipboard)));
            contextMenu.MenuItems.Add(clipboardmi);

            contextMenu.MenuItems.Add("-");

            MenuItem startWithWindowsItem = new MenuItem(Localization.Key20, new EventHandler(menu_startWithWindows_Click));
            // The check mark mirrors the stored setting, and menu_startWithWindows_Click keeps the
            // two in step.
            startWithWindowsItem.Checked = SettingsLogic.Instance.StartWithWindows;
            contextMenu.MenuItems.Add(startWithWindowsItem);
            contextMenu.MenuItems.Add(new MenuItem(Localization.Key21, new EventHandler(menu_exit_Click)));

            Bitmap icon = ImageResources.LoadBitmap();

            _trayIcon = new NotifyIcon()
            {
                Icon = System.Drawing.Icon.FromHandle(icon.GetHicon()),
                ContextMenu = contextMenu,
                Visible = true
            };

            // fake the main form to make all visible windows small when shown:
            //     makes windows come on the foreground, because closing a form gives focus to
            //     another form, thus windows goes to the background
            _mainForm = new Form();
            _mainForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            // Minimized and kept off the taskbar, then hidden by mainForm_Shown(object, EventArgs)
            // once it is shown.
            _mainForm.WindowState = FormWindowState.Minimized;
            _mainForm.ShowInTaskbar = false;
            _mainForm.Shown += new EventHandler(mainForm_Shown);

            _keyManagementForm = new KeyManagementForm(HostApps.QL_KEYMAP);
            _keyManagementForm.ShowMeMessageReceived += new EventHandler(_keyManagement_ShowMeMessageReceived);
            _keyManagementForm.OnPassphraseRequired += new EventHandler<PassphraseRequiredEventArgs>(OnPassphraseRequired);
            // Refreshes both lists once key-manager work ends, because refreshes requested during
            // the work are dropped by the Working check.
            _keyManagementForm.WorkEnded += (s, e) => { refreshSignEncryptKeyLists(); refreshClipboardKeyLists(); };
            _keyManagementForm.Icon = ImageResources.LoadAltIcon();

            _passphrasePromptDialog = new PassphrasePromptDialog();

            // Setting MainForm ties the message loop to the hidden form: closing that form ends
            // the application context.
            MainForm = _mainForm;

            _signEncryptParamsForm = new SignEncryptParamsForm();
            _encryptSignClipboardForm = new EncryptSignClipboardForm();

            _options = new Options(HostApps.QL_KEYMAP);
            _options.Icon = ImageResources.LoadTertiaryIcon();

            // Called directly once with null arguments to set the starting menu text, then again
            // on every LicenseChanged event.
            UpdateLicType(null, null);
            Options.LicenseChanged += new Options.LicenseChangeHandler(UpdateLicType);

            // This overload only starts the keyring watcher. It runs during construction, not on
            // the Shown event.
            mainForm_Shown();
        }

        /// <summary>
        /// Watch for writings/removals in the keyring folder
        /// </summary>
        void mainForm_Shown()
        {
            // The FileSystemWatcher constructor throws if the key storage directory does not
            // exist.
            _kteWatcher = new FileSystemWatcher(BRAVAVO.Logic.PGP.KeysUtility.KeyStorageDir.FullName);
            _kteWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                        NotifyFilters.Attributes |
                        NotifyFilters.Size | NotifyFilters.LastWrite |
                        NotifyFilters.CreationTime |
                        NotifyFilters.Security;
            _kteWatcher.Changed += new FileSystemEventHandler(OnKeyRingFSChanged);
            _kteWatcher.Created += new FileSystemEventHandler(OnKeyRingFSChanged);
            _kteWatcher.Deleted += new FileSystemEventHandler(OnKeyRingFSChanged);
            _kteWatcher.Renamed += new RenamedEventHandler(OnKeyRingFSChanged);
            _kteWatcher.Error += new ErrorEventHandler(OnKeyRingFSError);
            _kteWatcher.IncludeSubdirectories = true;
            // Raising is enabled only after every handler is attached, so no early event goes
            // unhandled.
            _kteWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Raised when the watcher can no longer report changes, for example when its buffer
        /// overflows. Only a message is shown, and nothing here restarts the watcher.
        /// </summary>
        void OnKeyRingFSError(object sender, ErrorEventArgs e)
        {
            MessageBox.Show(Localization.KeyMan_KeystoreFSError);
        }

        /// <summary>
        /// Watcher events arrive on a thread-pool thread, so InvokeRequired is true and the three
        /// refreshes are queued in order on the UI thread. There the sign/encrypt and clipboard
        /// refreshes are skipped while the key manager is working. The direct branch covers a call
        /// that is already on the UI thread.
        /// </summary>
        void OnKeyRingFSChanged(object sender, FileSystemEventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(refreshSignEncryptKeyLists));
                HiddenForm.BeginInvoke(new Action(refreshClipboardKeyLists));
                HiddenForm.BeginInvoke(new Action(refreshKeyManagerKeys));
                return;
            }
            _signEncryptParamsForm.RefreshKeyLists();
            _encryptSignClipboardForm.RefreshKeyLists();
            _keyManagementForm.RefreshKeys();
        }

        /// <summary>
        /// Also runs after menu_exit_Click, which has already disposed the icon and set the field
        /// to null, hence the null check.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
                _trayIcon = null;
            }

            if (_kteWatcher != null)
            {
                _kteWatcher.Dispose();
            }
        }

        /// <summary>
        /// Prompts over the key manager for the event's key and stores the typed text under the
        /// first id in KeyIds. Resume is true only when the dialog returns OK. The dictionary is
        /// created on first use, and Dictionary.Add throws if that id is already present.
        /// </summary>
        private void OnPassphraseRequired(object sender, PassphraseRequiredEventArgs e)
        {
            string passphrase = null;
            e.Resume = this.PromptForPassphrase(ref passphrase, _keyManagementForm, e.Key, e.Operation, Localization.Key22, Localization.Key23) == DialogResult.OK;
            if (e.Passphrases == null)
                e.Passphrases = new Dictionary<long, char[]>();

            e.Passphrases.Add(e.KeyIds[0], passphrase.ToCharArray());
        }

        /// <summary>
        /// Reuses one dialog instance. Every property is reset before ShowDialog, so nothing from
        /// an earlier prompt carries over. The passphrase is copied out through ref whichever
        /// button closed the dialog.
        /// </summary>
        public DialogResult PromptForPassphrase(ref string passphrase, IWin32Window owner, KeyInfo pgpKey, string operation, string promptTitle = "Enter Passphrase", string promptLabel = "Passphrase")
        {
            _passphrasePromptDialog.KeyInfo = pgpKey;
            _passphrasePromptDialog.PromptTitle = promptTitle;
            _passphrasePromptDialog.PromptLabel = promptLabel;
            _passphrasePromptDialog.Passphrase = string.Empty;
            _passphrasePromptDialog.Operation = operation;
            DialogResult dr = _passphrasePromptDialog.ShowDialog(owner);
            passphrase = _passphrasePromptDialog.Passphrase;

            return dr;
        }

        /// <summary>
        /// Hides the helper form as soon as it first appears, so the minimized tool window does not
        /// stay on screen.
        /// </summary>
        void mainForm_Shown(object sender, System.EventArgs e)
        {
            HiddenForm.Hide();
        }

        void UpdateLicType(object sender, System.EventArgs e)
        {
            // Read fresh on each call, so the text follows whatever LicManager holds when
            // LicenseChanged fires.
            LicType licType = LicManager.License;
            // Registered means a licence in force: unlimited or a running subscription.
            bool reg = licType == LicType.NoLicense || licType == LicType.Subscription;

            _licensingItem.Text = reg ? Localization.Key11 : Localization.Key9;
        }

        public static TrayApplicationContext Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Set to true by menu_exit_Click before Application.Exit. This class never reads it.
        /// </summary>
        public bool Exiting
        {
            get { return _exiting; }
            set { _exiting = value; }
        }

        private void menu_Options_Click(object sender, EventArgs e)
        {
            _options.Show();
        }

        private void menu_Licensing_Click(object sender, EventArgs e)
        {
            // Selects the tab at index 1 before the options form is shown.
            _options.Tab = 1;
            _options.Show();
        }

        /// <summary>
        /// Brings up the key manager when its form raises ShowMeMessageReceived. ShowKeyManagerForm
        /// handles a call that comes from another thread.
        /// </summary>
        private void _keyManagement_ShowMeMessageReceived(object sender, EventArgs e)
        {
            ShowKeyManagerForm();
        }

        public SignEncryptParamsForm SignEncryptForm { get { return _signEncryptParamsForm; } }
#region Menu handlers

#region processing in UI thread
        /// <summary>
        /// Marks the exit and removes the icon from the notification area at once. Application.Exit
        /// then raises ApplicationExit, whose handler skips the icon because the field is already
        /// null.
        /// </summary>
        private void menu_exit_Click(object sender, EventArgs e)
        {
            Exiting = true;
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            _trayIcon = null;
            Application.Exit();
        }

        /// <summary>
        /// Toggles from the item's current check state. The sender is the menu item this handler
        /// was attached to in the constructor.
        /// </summary>
        private void menu_startWithWindows_Click(object sender, EventArgs e)
        {
            if ((sender as MenuItem).Checked)
            {
                (sender as MenuItem).Checked = false;
                SettingsLogic.Instance.StartWithWindows = false;
            }
            else
            {
                SettingsLogic.Instance.StartWithWindows = true;
                (sender as MenuItem).Checked = true;
            }
        }

        public void OnEncryptSignClipboard(object sender, EventArgs e)
        {
            _encryptSignClipboardForm.EncryptAndSign();
        }

        public void OnDecryptClipboard(object sender, EventArgs e)
        {
            _encryptSignClipboardForm.DecryptClipboard();
        }
#endregion


        public void OnShowMe(object sender, EventArgs e)
        {
            ShowKeyManagerForm();
        }

        /// <summary>
        /// Like the click handlers below, it posts the work to the hidden form's thread and returns
        /// at once when called from another thread; otherwise it acts directly.
        /// </summary>
        private void ShowKeyManagerForm()
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(showKeyManager));
                return;
            }

            _keyManagementForm.Show();
        }

        /// <summary>
        /// Menu clicks normally arrive on the UI thread, so the BeginInvoke branch is taken only
        /// when the handler is called from elsewhere.
        /// </summary>
        private void signAndEncrypt_Click(object sender, EventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(signAndEncrypt));
                return;
            }

            _signEncryptParamsForm.EncryptAndSign();
        }

        private void encrypt_Click(object sender, EventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(encrypt));
                return;
            }
            _signEncryptParamsForm.DoEncrypt();
        }

        private void sign_Click(object sender, EventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(sign));
                return;
            }

            _signEncryptParamsForm.DoSign();
        }

        private void decrypt_Click(object sender, EventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(decrypt));
                return;
            }
            _signEncryptParamsForm.DoDecrypt();
        }

        private void decryptASA_Click(object sender, EventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(decryptASA));
                return;
            }

            _signEncryptParamsForm.DoDecrypt();
        }

        private void verify_Click(object sender, EventArgs e)
        {
            if (HiddenForm.InvokeRequired)
            {
                HiddenForm.BeginInvoke(new Action(verify));
                return;
            }
            _signEncryptParamsForm.DoVerify();
        }
        #endregion

        #region Methods to call
        /// <summary>
        /// Skipped while the key manager is working. The WorkEnded handler set in the constructor
        /// refreshes once the work is over.
        /// </summary>
        private void refreshSignEncryptKeyLists()
        {
            if (_keyManagementForm.Working)
                return;
            _signEncryptParamsForm.RefreshKeyLists();
        }

        private void refreshClipboardKeyLists()
        {
            if (_keyManagementForm.Working)
                return;
            _encryptSignClipboardForm.RefreshKeyLists();
        }

        /// <summary>
        /// Unlike the two refreshes above, this one is not gated on Working.
        /// </summary>
        private void refreshKeyManagerKeys()
        {
            _keyManagementForm.RefreshKeys();
        }

        /// <summary>
        /// The parameterless methods in this region are the actions posted through BeginInvoke by
        /// the handlers above.
        /// </summary>
        private void showKeyManager()
        {
            _keyManagementForm.Show();
        }

        private void signAndEncrypt()
        {
            _signEncryptParamsForm.EncryptAndSign();
        }

        private void encrypt()
        {
            _signEncryptParamsForm.DoEncrypt();
        }

        private void sign()
        {
            _signEncryptParamsForm.DoSign();
        }

        private void decrypt()
        {
            _signEncryptParamsForm.DoDecrypt();
        }
        private void decryptASA()
        {
            _signEncryptParamsForm.DoDecrypt();
        }

        private void verify()
        {
            _signEncryptParamsForm.DoVerify();
        }

        #endregion
    }
}
