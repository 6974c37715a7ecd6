/*
 * Dialog that lets the user view and edit the add-in's global settings, per-recipient encrypt/sign
 * rules, key servers, warning switches and license state, holding every edit in its controls until
 * Save. On first load it fills the controls from BRAVAVO.Options.Default, binds the rule grid to a
 * BindingListImpl<RuleSettings>, binds the key server list to a List<KeyServerEntry>, and fills
 * the recipient drop-downs from Outlook contacts plus the addresses already used in rules.
 * OkButtonHandler writes everything back, works out the default key server, persists settings and
 * rules, and hides the form. A user close is turned into a hide, so one instance is reused and
 * Load runs only on its first showing. License buttons call LicManager and then LoadLicInfo, which
 * redraws the license tab and raises the static LicenseChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Office.Interop.Outlook;
using DataGridViewComboBoxColumn = System.Windows.Forms.DataGridViewComboBoxColumn;
using Application = System.Windows.Forms.Application;
using Cursors = System.Windows.Forms.Cursors;
using BRAVAVO.Logic;
using EShared;
using Exception = System.Exception;
using Process = System.Diagnostics.Process;
using Timer = System.Windows.Forms.Timer;
using BRAVAVO.Logic.QLM;

namespace BRAVAVO.GUI
{
    /// <summary>
    ///   Dialog for configuring the various global settings.
    /// </summary>
    public class Options : Form
    {
        #region Change event for change in license status

        /// <summary>
        /// Handler signature for LicenseChanged; the args passed are a plain EventArgs carrying no
        /// license details.
        /// </summary>
        public delegate void LicenseChangeHandler(object sender, EventArgs args);

        /// <summary>
        /// Static, so a subscriber hears from every Options instance and stays referenced until it
        /// unsubscribes. Raised at the end of every LoadLicInfo call: on load and after each
        /// activation, deactivation or removal attempt, whether or not anything changed.
        /// </summary>
        public static event LicenseChangeHandler LicenseChanged;

        #endregion



        #region Auto encrypt/sign change notification

        /// <summary>
        ///   Encrypt suggestion triggered.
        /// </summary>
        public event EventHandler AlwaysEncryptChangedToOn;

        /// <summary>
        ///   Sign suggestion triggered.
        /// </summary>
        public event EventHandler AlwaysSignChangedToOn;

        #endregion



        #region Private constants, variables, data structures

        /// <summary>
        ///   log4net logging framework reference.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Options));

        /// <summary>
        /// Border colour that linkLabelLicInfo_Paint draws around the license text. LoadLicInfo
        /// sets it red for an expired or zero-day license and green for a running one; it stays
        /// black while License is 0.
        /// </summary>
        private Color UnregisteredVersionLabelColor = Color.Black;

        /// <summary>
        ///   HostApplication reference.
        /// </summary>
        private HostApps _hostApp;

        /// <summary>
        ///   Place to keep encrypt rule duplicating the global one.
        /// </summary>
        private RuleSettings _addRule;

        #endregion

        #region Conpencents
        /// <summary>
        /// Released by Dispose when non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonDeactivate;
        private System.Windows.Forms.CheckBox checkBoxAutoUpdate;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        /// <summary>
        /// Shown around each blocking LicManager call and hidden again afterwards.
        /// </summary>
        private System.Windows.Forms.ProgressBar Qlm_progress;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button buttonRegister;
        private System.Windows.Forms.Button buttonViewLic;
        private System.Windows.Forms.Button buttonDeleteLic;
        private System.Windows.Forms.Panel panelManual;
        private System.Windows.Forms.Button buttonGetInfo;
        /// <summary>
        /// Second argument to LicManager.Activate in manual mode; editable only while manual
        /// activation is on.
        /// </summary>
        private System.Windows.Forms.TextBox tb_pckey;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox textBoxPcId;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox checkBoxManual;
        /// <summary>
        /// License key passed to LicManager.Activate; on success it is stored as LastValidKey.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxKeyMod;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabelLicInfo;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label labelMinutes;
        /// <summary>
        /// Limited to 1..1440 minutes with a designer default of 5; its value is cast to int on
        /// save.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDownCachePassphraseForMinutes;
        private System.Windows.Forms.CheckBox checkBoxCachePassphrase;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox checkBoxAutoEncrypt;
        private System.Windows.Forms.Panel panelLocatePgpChoice;
        private System.Windows.Forms.CheckBox checkBoxAutoSign;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel labelStatus;
        private System.Windows.Forms.ToolStripStatusLabel labelVersion;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.RadioButton radioButtonSeparateFile;
        private System.Windows.Forms.RadioButton radioButtonInlinePGP;
        private System.Windows.Forms.LinkLabel linkLabelGetLicense;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.CheckBox checkBoxRefreshKeysOnStartup;
        private System.Windows.Forms.TabPage tabPage3;
        /// <summary>
        /// Bound to a BindingListImpl&lt;RuleSettings&gt;, so rows added or removed through the
        /// list show up in the grid at once.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView;
        /// <summary>
        /// Named and bound by Resources.Email; AddEmail, CellValidating and the load handler all
        /// find it by that name.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn recipientColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnSign;
        private System.Windows.Forms.DataGridViewCheckBoxColumn columnEncrypt;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.CheckBox checkBoxRuleSign;
        private System.Windows.Forms.CheckBox checkBoxRuleEncrypt;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox newRecipientCombo;
        private System.Windows.Forms.CheckBox checkBoxEncryptSentWithSendersKey;
        private System.Windows.Forms.TabPage tabPage4;
        /// <summary>
        /// Its DataSource is always a List&lt;KeyServerEntry&gt;. A plain list sends no change
        /// notices, so every edit is followed by a null-then-list rebind.
        /// </summary>
        private System.Windows.Forms.ListBox keyserverListBox;
        private System.Windows.Forms.Button buttonKeyserverRemove;
        private System.Windows.Forms.Button buttonKeyserverAdd;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.CheckBox checkBoxWarnMDCInvalid;
        private System.Windows.Forms.CheckBox checkBoxWarnNoMDC;
        private System.Windows.Forms.CheckBox checkBoxWarnNoSignature;
        private System.Windows.Forms.CheckBox checkBoxWarnSignatureInvalid;
        /// <summary>
        /// Enabled only while radioButtonInlinePGP is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox sm_sub_protn;
        private System.Windows.Forms.Label labelSubjectReplacement;
        /// <summary>
        /// Enabled only while sm_sub_protn is checked.
        /// </summary>
        private System.Windows.Forms.TextBox sm_sub_replacement;
        /// <summary>
        /// Enabled only while the key server list has a selection.
        /// </summary>
        private System.Windows.Forms.Button buttonSetDefault;
        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the Options class.
        /// </summary>
        public Options(HostApps hostApp = HostApps.Outlook)
        {
            // Stored before anything else because OptionsLoadHandler reads it to choose the
            // classic layout and to skip the Outlook contact lookup.
            _hostApp = hostApp;
            InitializeComponent();
            List<RuleSettings> ruleSettings = null;
            try
            {
                // On failure the error is logged and the grid falls back to an empty list, so the
                // dialog still opens.
                ruleSettings = RuleSettings.LoadRuleSettings();
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.UnableToReadRuleSettingsFromRegistry, ex);
            }
            BindingListImpl<RuleSettings> ruleSettingsBindingList = new BindingListImpl<RuleSettings>();
            ruleSettingsBindingList.AddRange(ruleSettings ?? new List<RuleSettings>());
            // A provisional binding; OptionsLoadHandler loads the rules again and replaces it on
            // first showing.
            dataGridView.DataSource = ruleSettingsBindingList;
        }

        /// <summary>
        /// Rebuilt from Outlook and the grid on every read rather than cached.
        /// </summary>
        private List<string> emails
        {
            get
            {
                return ReturnContactList();
            }
        }

        #endregion

        /// <summary>
        /// Index into the tab pages that currently exist. In classic mode tabPage3 is removed, so
        /// later tabs move down one: the key server tab is index 3 normally and index 2 in classic
        /// mode.
        /// </summary>
        public int Tab
        {
            get { return tabControl1.SelectedIndex; }
            set { tabControl1.SelectedIndex = value; }
        }

        #region Event handlers

        /// <summary>
        ///   Occurs before the settings form is displayed.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter
        /// </param>
        /// <param name="e">
        ///   Standard parameter
        /// </param>
        private void OptionsLoadHandler(object sender, EventArgs e)
        {
            // Runs only on the first Show, because a user close only hides the form; later
            // showings keep whatever the controls and bound lists hold, including unsaved edits.
            if (_hostApp == HostApps.EOPGPWin)
            {
                UpdateVisibilityForClassic();
            }
            // The version shown is the one of the assembly that contains this form.
            labelVersion.Text = this.GetType().Assembly.GetName().Version.ToString();
            checkBoxAutoUpdate.Checked = BRAVAVO.Options.Default.CheckForUpdatesOnStart;
            checkBoxCachePassphrase.Checked = BRAVAVO.Options.Default.RememberPassphrase;
            // The stored minutes must lie in the control's 1..1440 range, or NumericUpDown throws
            // ArgumentOutOfRangeException.
            numericUpDownCachePassphraseForMinutes.Value = BRAVAVO.Options.Default.RememberPassphraseMinutes;
            checkBoxAutoEncrypt.Checked = BRAVAVO.Options.Default.AlwaysEncrypt;
            checkBoxAutoSign.Checked = BRAVAVO.Options.Default.AlwaysSign;
            // The inline radio maps straight to SendMultipartMessageAsAttachment, and the
            // separate-file radio is set to its inverse below.
            radioButtonInlinePGP.Checked = BRAVAVO.Options.Default.SendMultipartMessageAsAttachment;
            // Set explicitly because CheckedChanged fires only when the value changes, so
            // checkBoxPGPAttachment_CheckedChanged may not run here.
            sm_sub_protn.Enabled = BRAVAVO.Options.Default.SendMultipartMessageAsAttachment;
            sm_sub_protn.Checked = BRAVAVO.Options.Default.ProtectSubject;
            // Same reason as above: the replacement box's enabled state must match ProtectSubject
            // even if no CheckedChanged event fires.
            sm_sub_replacement.Enabled = BRAVAVO.Options.Default.ProtectSubject;
            sm_sub_replacement.Text = BRAVAVO.Options.Default.SubjectReplacementString;
            radioButtonSeparateFile.Checked = !BRAVAVO.Options.Default.SendMultipartMessageAsAttachment;
            // Overwritten by LoadLicInfo with LicManager.SerialKey when License is 0.
            textBoxKeyMod.Text = BRAVAVO.Options.Default.LastValidKey;
            checkBoxRefreshKeysOnStartup.Checked = BRAVAVO.Options.Default.RefreshKeysOnStartup;

            checkBoxEncryptSentWithSendersKey.Checked = BRAVAVO.Options.Default.EncryptSentWithSendersKey;

            checkBoxWarnSignatureInvalid.Checked = BRAVAVO.Options.Default.WarnSignatureInvalid;
            checkBoxWarnNoSignature.Checked = BRAVAVO.Options.Default.WarnNoSignature;
            checkBoxWarnNoMDC.Checked = BRAVAVO.Options.Default.WarnNoMDC;
            checkBoxWarnMDCInvalid.Checked = BRAVAVO.Options.Default.WarnMDCInvalid;

            // general rules
            BindingListImpl<RuleSettings> ruleSettingsBindingList = new BindingListImpl<RuleSettings>();
            // Both paths bind a list, so the grid is never left without a data source; on failure
            // the list stays empty.
            try
            {
                ruleSettingsBindingList.AddRange(RuleSettings.LoadRuleSettings());
                dataGridView.DataSource = ruleSettingsBindingList;
            }
            catch (Exception ex)
            {
                Logger.Error(Resources.UnableToReadRuleSettingsFromRegistry, ex);
                dataGridView.DataSource = ruleSettingsBindingList;
            }

            // keyservers
            ShowKeyservers();

            // Initial state only; afterwards keyserverListBox_SelectedValueChanged keeps the
            // button in step with the selection.
            buttonSetDefault.Enabled = keyserverListBox.SelectedItem != null;

            // license info
            LoadLicInfo();

            // The contact lookup goes through the Outlook session, so classic mode skips it; there
            // the rules tab has already been removed.
            if (_hostApp != HostApps.EOPGPWin)
            {
                // Both the grid's recipient column and the add-rule combo get the same items,
                // Outlook addresses first and then the addresses already in rules.
                var column = dataGridView.Columns[Resources.Email] as DataGridViewComboBoxColumn;
                column.Items.Clear();
                newRecipientCombo.Items.Clear();
                emails.ForEach(item =>
                {
                    column.Items.Add(item);
                    newRecipientCombo.Items.Add(item);
                });
                // Leaves the add-rule combo with nothing selected so a new rule starts blank.
                newRecipientCombo.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Hides the passphrase-cache and encrypt/sign group boxes and removes the rules tab. Their
        /// values are still loaded and saved; they just cannot be seen or edited.
        /// </summary>
        private void UpdateVisibilityForClassic()
        {
            groupBox4.Visible = false;
            groupBox3.Visible = false;
            tabControl1.TabPages.Remove(tabPage3);
        }

        /// <summary>
        /// Requires dataGridView.DataSource to already be a BindingListImpl&lt;RuleSettings&gt;,
        /// which the constructor sets up.
        /// </summary>
        private List<string> ReturnContactList()
        {
            List<string> contactList = new List<string>(getOutlookAddressBookEmailAddresses());
            contactList.AddRange(GetUsedEmailAddresses());
            return contactList;
        }

        /// <summary>
        /// Clearing DataSource first makes the ListBox rebuild its items from the freshly read
        /// list.
        /// </summary>
        private void ShowKeyservers()
        {
            keyserverListBox.DataSource = null;
            keyserverListBox.DataSource = KeyServerEntry.FromOptions();
        }

        /// <summary>
        ///   Occurs when the OK button on the tabpage is pressed.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter
        /// </param>
        /// <param name="e">
        ///   Standard parameter
        /// </param>
        private void OkButtonHandler(object sender, EventArgs e)
        {
            // general settings
            BRAVAVO.Options.Default.CheckForUpdatesOnStart = checkBoxAutoUpdate.Checked;
            // Only the in-memory settings object changes here; nothing reaches storage until Save
            // below.
            BRAVAVO.Options.Default.RememberPassphrase = checkBoxCachePassphrase.Checked;
            // The control holds whole minutes between 1 and 1440, so the cast loses nothing.
            BRAVAVO.Options.Default.RememberPassphraseMinutes = (int)numericUpDownCachePassphraseForMinutes.Value;

            // Auto encrypt/sign handlers
            if (!BRAVAVO.Options.Default.AlwaysEncrypt && checkBoxAutoEncrypt.Checked)
            {
                if (AlwaysEncryptChangedToOn != null)
                {
                    AlwaysEncryptChangedToOn(this, new EventArgs());
                }
            }
            // Written after the comparison above so the transition check sees the old value.
            BRAVAVO.Options.Default.AlwaysEncrypt = checkBoxAutoEncrypt.Checked;

            // The same off-to-on check as for encryption, done before the sign setting is
            // overwritten.
            if (!BRAVAVO.Options.Default.AlwaysSign && checkBoxAutoSign.Checked)
            {
                if (AlwaysSignChangedToOn != null)
                {
                    AlwaysSignChangedToOn(this, new EventArgs());
                }
            }
            BRAVAVO.Options.Default.AlwaysSign = checkBoxAutoSign.Checked;

            // Checked inline radio means true; the separate-file radio needs no save because it is
            // always the inverse.
            BRAVAVO.Options.Default.SendMultipartMessageAsAttachment = radioButtonInlinePGP.Checked;
            BRAVAVO.Options.Default.ProtectSubject = sm_sub_protn.Checked;
            BRAVAVO.Options.Default.SubjectReplacementString = sm_sub_replacement.Text;

            BRAVAVO.Options.Default.RefreshKeysOnStartup = checkBoxRefreshKeysOnStartup.Checked;


            // Rules
            BRAVAVO.Options.Default.EncryptSentWithSendersKey = checkBoxEncryptSentWithSendersKey.Checked;

            // Warning settings
            BRAVAVO.Options.Default.WarnSignatureInvalid = checkBoxWarnSignatureInvalid.Checked;
            BRAVAVO.Options.Default.WarnNoSignature = checkBoxWarnNoSignature.Checked;
            BRAVAVO.Options.Default.WarnNoMDC = checkBoxWarnNoMDC.Checked;
            BRAVAVO.Options.Default.WarnMDCInvalid = checkBoxWarnMDCInvalid.Checked;

            //keyserver settings
            BRAVAVO.Options.Default.KeyServers.Clear();
            // The stored list takes the ListBox order, which is the order entries were loaded and
            // added.
            BRAVAVO.Options.Default.KeyServers.AddRange((keyserverListBox.DataSource as List<KeyServerEntry>).Select(a => a.KeyServerAddress).ToArray());

            List<KeyServerEntry> allEntries = keyserverListBox.DataSource as List<KeyServerEntry>;

            // Default resolution in order: the flagged entry; else an entry matching the previous
            // default ignoring case; else the first entry; else null. Example: entries "a" and
            // "b", none flagged, previous default "B" gives "b", the list's own spelling.
            if (allEntries.Any(a => a.Default == true))
            {
                // Single throws unless exactly one entry is flagged; the add, remove and
                // set-default handlers keep one flag by clearing or moving the others.
                BRAVAVO.Options.Default.DefaultKeyServer = allEntries.Single(a => a.Default == true).KeyServerAddress;
            }
            else if (allEntries.Any(a => a.KeyServerAddress.ToLower() == BRAVAVO.Options.Default.DefaultKeyServer.ToLower()))
            {
                // Takes the list's spelling of the address, so a case-only difference is
                // normalised to the entry.
                BRAVAVO.Options.Default.DefaultKeyServer = allEntries.First(a => a.KeyServerAddress.ToLower() == BRAVAVO.Options.Default.DefaultKeyServer.ToLower()).KeyServerAddress;
            }
            else if (allEntries.Count > 0)
            {
                // No flag and no match: fall back to the first server.
                BRAVAVO.Options.Default.DefaultKeyServer = allEntries.First().KeyServerAddress;
            }
            else
            {
                // An empty list leaves no default.
                BRAVAVO.Options.Default.DefaultKeyServer = null;
            }

            // Write the values to persistent settings.
            BRAVAVO.Options.Default.Save();
            // Write the rules to registry
            RuleSettings.SaveRuleSettings((this.dataGridView.DataSource as BindingListImpl<RuleSettings>).InnerList);

            // Close dialog
            Hide();
        }

        /// <summary>
        ///   Dialog closing event handler
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter: dialog reference.
        /// </param>
        /// <param name="e">
        ///   Standard parameter: Event args and close reason.
        /// </param>
        private void DialogClosingEventHandler(object sender, FormClosingEventArgs e)
        {
            // Debug trace of who closes the form and why.
            Logger.Debug(string.Format("DialogClosingEventHandler sender: {0} ", sender == null));
            Logger.Debug(string.Format("DialogClosingEventHandler sender.GetType: {0}", sender.GetType()));
            Logger.Debug(string.Format("DialogClosingEventHandler FormClosingEventArgs.CloseReason:{0}", e.CloseReason));
            // Only a user close (title bar button, Alt+F4) becomes a hide. Other reasons, such as
            // application exit or Windows shutdown, let the close go on and dispose the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                // Cancelling keeps the instance alive so the same object can be shown again with
                // its controls intact.
                e.Cancel = true;
            }
        }

        /// <summary>
        ///   Cancel button pressed.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter.
        /// </param>
        /// <param name="e">
        ///   Standard parameter.
        /// </param>
        private void CancelButtonHandler(object sender, EventArgs e)
        {
            // Only hides; nothing was written to settings, but control values and edits to the
            // bound lists stay in memory for the next showing.
            Hide();
        }

        /// <summary>
        ///   Show "check updates" dialog.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter.
        /// </param>
        /// <param name="e">
        ///   Standard parameter.
        /// </param>
        private void CheckForUpdatesClickHandler(object sender, EventArgs e)
        {
            // Delegates straight to Updater.
            Updater.CheckNow();
        }

        /// <summary>
        ///   Show "auto-update configure" dialog.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter.
        /// </param>
        /// <param name="e">
        ///   Standard parameter.
        /// </param>
        private void ConfigureAutoUpdateClickHandler(object sender, EventArgs e)
        {
            // Passes this form to Updater, presumably to parent its dialog.
            Updater.Configure(this);
        }

        /// <summary>
        ///   License removal button pressed.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter.
        /// </param>
        /// <param name="e">
        ///   Standard parameter.
        /// </param>
        void Deactivate(object sender, EventArgs e)
        {
            // Refresh plus DoEvents lets the progress bar paint before the blocking call below
            // holds the UI thread.
            Qlm_progress.Show();
            Qlm_progress.Refresh();
            Application.DoEvents();
            try
            {
                string message;
                // A false result comes with a message that is shown after the localized failure
                // prefix.
                if (!LicManager.Remove(out message))
                {
                    MessageBox.Show(this, Resources.FailedRemovingTheLicense + message, Resources.QlmLicenseLib);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown in full, including the stack trace, rather than rethrown.
                MessageBox.Show(this, Resources.FailedRemovingTheLicense + ex.ToString(), Resources.QlmLicenseLib);
            }

            // Runs on success and failure alike, so the license tab always shows the current
            // LicManager state.
            Qlm_progress.Hide();
            LoadLicInfo();
        }

        /// <summary>
        ///   Different information, phrased for display to the user, inferred from license and days left.
        /// </summary>
        private void LoadLicInfo()
        {
            // Read once so every control below is set from the same snapshot of the
            // manual-activation flag.
            bool ManualCheck = LicManager.ManualLicenseActivation;

            // Setting Checked raises checkBoxManual_CheckedChanged if the value changes, which
            // also toggles buttonDeleteLic.
            checkBoxManual.Checked = ManualCheck;

            tb_pckey.ReadOnly = !ManualCheck;
            panelManual.Visible = ManualCheck;


            // Used only in the non-zero branch below, where zero or less counts as expired.
            int remainingTime = LicManager.DaysLeft;

            // View is allowed for License 0 or Subscription, and never in manual mode.
            buttonViewLic.Enabled = (LicManager.License == 0 || LicManager.License == LicType.Subscription) && !ManualCheck;
            buttonGetInfo.Visible = ManualCheck;

            // The non-short-circuit | gives the same result as || here, since both sides are plain
            // bools.
            buttonRegister.Enabled = (LicManager.License != 0) | ManualCheck;

            textBoxKeyMod.ReadOnly = (LicManager.License == 0) && !ManualCheck;
            // Replaces the ReadOnly value set above: the PC key box is editable except when
            // License is 0 and manual mode is off.
            tb_pckey.ReadOnly = (LicManager.License == 0) && !ManualCheck;

            textBoxPcId.Text = LicManager.PcId;

            // License 0 shows the stored serial and PC key and hides the manual checkbox.
            if (LicManager.License == 0)
            {
                textBoxKeyMod.Text = LicManager.SerialKey;
                tb_pckey.Text = LicManager.PcKey;
                linkLabelLicInfo.Text = Resources.PleaseEnterLicenseKey;
                // An empty LinkArea leaves no clickable part in the label text.
                linkLabelLicInfo.LinkArea = new LinkArea(0, 0);
                checkBoxManual.Visible = false;
            }
            else
            {
                tb_pckey.Text = Resources.SKeyVerifiedOfflineActivation;

                // Either an Expired type or no days left counts as expired: a license with
                // DaysLeft 0 shows the update prompt and the purchase links even if its type is
                // not Expired.
                if (LicType.Expired == LicManager.License || remainingTime <= 0)
                {
                    checkBoxManual.Visible = true;
                    linkLabelLicInfo.Text = Resources.PleaseUpdateLicense;
                    linkLabelLicInfo.LinkArea = new LinkArea(0, 0);
                    linkLabel1.Visible = true;
                    linkLabelGetLicense.Visible = true;
                    // Takes effect when linkLabelLicInfo next repaints.
                    UnregisteredVersionLabelColor = Color.Red;
                }
                else
                {
                    checkBoxManual.Visible = false;
                    // The text is built as prefix, number and suffix; 12 days left gives the
                    // VersionWillExpireInDays text, then "12", then the Day_s_ text.
                    linkLabelLicInfo.Text = Resources.VersionWillExpireInDays + Convert.ToString(remainingTime) + Resources.Day_s_;
                    linkLabelLicInfo.LinkArea = new LinkArea(0, 0);
                    linkLabel1.Visible = false;
                    linkLabelGetLicense.Visible = false;
                    UnregisteredVersionLabelColor = Color.Green;
                }
            }

            // Raised on every refresh, changed or not; listeners get only this form as sender.
            if (LicenseChanged != null) LicenseChanged(this, new EventArgs());
        }

        /// <summary>
        ///   Deactivation button pressed.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter.
        /// </param>
        /// <param name="e">
        ///   Standard parameter.
        /// </param>
        void DeactivateLicense(object sender, EventArgs e)
        {
            // Same progress-bar pattern as Deactivate: paint first, then block on LicManager.
            Qlm_progress.Show();
            Qlm_progress.Refresh();
            Application.DoEvents();
            try
            {
                string message;
                // On false, the message from LicManager follows the localized failure prefix.
                if (!LicManager.Deactivate(out message))
                {
                    MessageBox.Show(this, Resources.FailedDeactivatingTheLicense + message, Resources.QlmLicenseLib);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Resources.FailedDeactivatingTheLicense + ex.ToString(), Resources.QlmLicenseLib);
            }

            Qlm_progress.Hide();
            // Refresh the license tab whatever the outcome.
            LoadLicInfo();
        }

        /// <summary>
        ///   Activation button pressed.
        /// </summary>
        /// <param name="sender">
        ///   Standard parameter.
        /// </param>
        /// <param name="e">
        ///   Standard parameter.
        /// </param>
        void Activation(object sender, EventArgs e)
        {
            if (textBoxKeyMod.Text.Length > 200)
            {
                textBoxKeyMod.Text = textBoxKeyMod.Text.Substring(0, 199);
            }
            Qlm_progress.Show();
            Qlm_progress.Refresh();
            Application.DoEvents();
            try
            {
                bool success = false;
                // Captured once so the activation mode used below is the same one stored at
                // success.
                bool checkboxChecked = checkBoxManual.Checked;
                if (checkboxChecked)
                {
                    // Manual mode passes the typed PC key as well as the license key.
                    success = LicManager.Activate(textBoxKeyMod.Text, tb_pckey.Text);
                }
                else
                {
                    // Non-manual mode passes only the key.
                    success = LicManager.Activate(textBoxKeyMod.Text);
                }

                if (success)
                {
                    // The mode and key are persisted only after LicManager reports success; a
                    // false result shows no message, and the refreshed tab is the only feedback.
                    LicManager.ManualLicenseActivation = checkboxChecked;
                    // Update the settings only if successful verification
                    BRAVAVO.Options.Default.LastValidKey = textBoxKeyMod.Text;
                    // Persists every value currently in BRAVAVO.Options.Default, not just the key.
                    BRAVAVO.Options.Default.Save();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Resources.FailedVerifyingTheLicense + ex.ToString(), Resources.License);
            }

            Qlm_progress.Hide();
            LoadLicInfo();
        }

        /// <summary>
        /// Manual mode shows the manual panel, makes the PC key editable and disables
        /// buttonDeleteLic; leaving it reverses all three.
        /// </summary>
        void checkBoxManual_CheckedChanged(object sender, EventArgs e)
        {
            var ShowOfflineActivation = checkBoxManual.Checked;
            tb_pckey.ReadOnly = !ShowOfflineActivation;
            panelManual.Visible = ShowOfflineActivation;
            buttonDeleteLic.Enabled = !ShowOfflineActivation;
        }

        /// <summary>
        /// Opens a web page through the shell's open verb; any failure to start is swallowed
        /// without a message.
        /// </summary>
        private void buttonGetInfo_Click(object sender, EventArgs e)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "http://www.iit.cnr.it";
            proc.StartInfo.Verb = "open";
            proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            try
            {
                proc.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks the link visited so it changes colour, then opens the purchase page in the default
        /// browser.
        /// </summary>
        private void linkLabelLicInfo_LinkClicked(
            object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            linkLabelLicInfo.LinkVisited = true;
            System.Diagnostics.Process.Start("https://www.shop.example/buy/");
        }

        /// <summary>
        /// Draws a 2-pixel solid border on all four sides in the colour LoadLicInfo last chose.
        /// </summary>
        private void linkLabelLicInfo_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, linkLabelLicInfo.DisplayRectangle, UnregisteredVersionLabelColor, 2, ButtonBorderStyle.Solid, // left
                          UnregisteredVersionLabelColor, 2, ButtonBorderStyle.Solid, // top
                          UnregisteredVersionLabelColor, 2, ButtonBorderStyle.Solid, // right
                          UnregisteredVersionLabelColor, 2, ButtonBorderStyle.Solid);// bottom
        }

        /// <summary>
        /// Marks the link visited, then opens the store page for this product.
        /// </summary>
        private void linkLabelGetLicense_LinkClicked(
            object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            linkLabelGetLicense.LinkVisited = true;
            System.Diagnostics.Process.Start("https://www.shop.example/store/BRAVAVO");
        }

        /// <summary>
        /// Opens the same purchase page as linkLabelLicInfo.
        /// </summary>
        private void linkLabel1_LinkClicked(
            object sender,
            LinkLabelLinkClickedEventArgs e)
        {
            linkLabel1.LinkVisited = true;
            System.Diagnostics.Process.Start("https://www.shop.example/buy/");
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // The constructor arguments are followed by overwrites of the address, Encrypt and
            // Sign from the add-rule controls.
            RuleSettings newRule = new RuleSettings(Resources.add_rule, true, true);
            // Trimmed but not checked, so an empty combo still adds a rule with an empty address.
            newRule.DomainOrEmailAddress = newRecipientCombo.Text.Trim();
            newRule.Encrypt = checkBoxRuleEncrypt.Checked;
            newRule.Sign = checkBoxRuleSign.Checked;
            // The address must be in the column's items before the row is bound, or the combo cell
            // raises DataError for an unknown value.
            AddEmail(newRule.DomainOrEmailAddress);

            // Adding through the binding list makes the grid create the row at once, so its index
            // can be looked up next.
            BindingListImpl<RuleSettings> knownRecipientsList = dataGridView.DataSource as BindingListImpl<RuleSettings>;
            knownRecipientsList.Add(newRule);
            // highlight the newly added row
            dataGridView.Rows[knownRecipientsList.IndexOf(newRule)].Selected = true;
        }

        /// <summary>
        /// The grid allows one full-row selection, so SelectedRows[0].Index is the matching index
        /// in the bound list.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedRows != null && dataGridView.SelectedRows.Count > 0)
            {
                BindingListImpl<RuleSettings> knownRecipientsList = dataGridView.DataSource as BindingListImpl<RuleSettings>;
                knownRecipientsList.RemoveAt(dataGridView.SelectedRows[0].Index);
            }
        }



        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After RemoveAt, SelectedIndex still holds the old position, so list[SelectedIndex] is
        /// the entry that moved into the gap. Example: remove default "b" from [a, b, c] and "c"
        /// becomes default; remove default "c" from [a, b, c] and it falls back to the last entry,
        /// "b".
        /// </summary>
        private void buttonKeyserverRemove_Click(object sender, EventArgs e)
        {
            if (keyserverListBox.SelectedIndex >= 0)
            {
                List<KeyServerEntry> list = keyserverListBox.DataSource as List<KeyServerEntry>;
                KeyServerEntry removeEntry = list[keyserverListBox.SelectedIndex];
                list.RemoveAt(keyserverListBox.SelectedIndex);

                if (list.Count > 0 && removeEntry.Default)
                {
                    KeyServerEntry defaultEntry = list.Count >= (keyserverListBox.SelectedIndex + 1) ? list[keyserverListBox.SelectedIndex] : list[list.Count - 1];
                    defaultEntry.Default = true;
                    // Written straight into the settings object, ahead of any Save.
                    BRAVAVO.Options.Default.DefaultKeyServer = defaultEntry.KeyServerAddress;
                }
                else if (list.Count <= 0 && removeEntry.Default)
                {
                    // Removing the only default entry leaves no default.
                    BRAVAVO.Options.Default.DefaultKeyServer = null;
                }
                // Rebind so the ListBox shows the changed list.
                keyserverListBox.DataSource = null;
                keyserverListBox.DataSource = list;
            }
        }

        private void buttonKeyserverAdd_Click(object sender, EventArgs e)
        {
            KeyServerAddDialog keyServerAddDialog = new KeyServerAddDialog();
            if (keyServerAddDialog.ShowDialog(this) == DialogResult.OK)
            {
                List<KeyServerEntry> allEntries = keyserverListBox.DataSource as List<KeyServerEntry>;
                // The first server added is always the default; later ones only when the dialog
                // asks for it.
                KeyServerEntry newEntry = new KeyServerEntry() { KeyServerAddress = keyServerAddDialog.KeyServerAddress, Default = (allEntries.Count <= 0 || keyServerAddDialog.Default) ? true : false };
                if (newEntry.Default)
                {
                    // Clears the other flags so OkButtonHandler's Single finds exactly one.
                    allEntries.ForEach(a => a.Default = false);
                }
                allEntries.Add(newEntry);

                // Rebind to show the new entry.
                keyserverListBox.DataSource = null;
                keyserverListBox.DataSource = allEntries;
            }
        }

        /// <summary>
        /// Disabling does not clear sm_sub_protn.Checked, and OkButtonHandler saves that value
        /// whatever its enabled state.
        /// </summary>
        private void checkBoxPGPAttachment_CheckedChanged(object sender, EventArgs e)
        {
            sm_sub_protn.Enabled = radioButtonInlinePGP.Checked;
        }

        /// <summary>
        /// Same pattern: disabling leaves the replacement text in place, and it is still saved.
        /// </summary>
        private void sm_sub_protn_CheckedChanged(object sender, EventArgs e)
        {
            sm_sub_replacement.Enabled = sm_sub_protn.Checked;
        }

        #endregion

        /// <summary>
        /// Makes the recipient cell editor a typeable DropDown with suggestions from its items, so
        /// addresses not in the list can be entered; CellValidating then stores the typed text.
        /// </summary>
        private void dataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridViewComboBoxEditingControl comboBox = e.Control as DataGridViewComboBoxEditingControl;
            if (comboBox != null)
            {
                comboBox.DropDownStyle = ComboBoxStyle.DropDown;
                comboBox.AutoCompleteMode = AutoCompleteMode.Suggest;
                comboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            }
        }

        /// <summary>
        /// One address per rule in list order, taken from the bound BindingListImpl.
        /// </summary>
        private List<string> GetUsedEmailAddresses()
        {
            return (dataGridView.DataSource as BindingListImpl<RuleSettings>).Select(a => a.DomainOrEmailAddress).ToList();
        }

        /// <summary>
        /// Collects Email1 to Email3 from every contact in the default Contacts folder and its
        /// direct subfolders, releasing each COM object it holds. Deeper nested folders are not
        /// visited.
        /// </summary>
        private List<string> getOutlookAddressBookEmailAddresses()
        {
            NameSpace session = null;
            MAPIFolder root = null;
            MAPIFolder contacts = null;
            Folders folders = null;
            Items items = null;
            ContactItem contact = null;
            List<string> emailAddresses = new List<string>();

            try
            {
                session = AddinModule.CurrentInstance.OutlookApp.Session;
                Logger.DebugFormat(Resources.outlooksession__0_, session == null);
                if (session != null)
                {
                    // Used only to reach the subfolder collection; pass 0 of the loop fetches the
                    // default folder again.
                    root = session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                    Logger.DebugFormat(Resources.contactsfolder__0_, root == null);
                    if (root != null)
                    {
                        folders = root.Folders;
                        Logger.DebugFormat(Resources.subfolders__0_, folders == null);
                        if (folders != null)
                        {
                            // Outlook collections are indexed from 1 to Count inclusive; pass 0
                            // reads the default Contacts folder itself.
                            for (int i = 0; i <= folders.Count; i++)
                            {
                                // The second fetch gives a separate reference for pass 0 that can
                                // be released after its pass without touching root.
                                contacts = i == 0 ? session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) : folders[i];
                                Logger.DebugFormat(Resources.unknown__0_, contacts == null);
                                if (contacts != null)
                                {
                                    items = contacts.Items;
                                    Logger.DebugFormat(Resources.contnentsitems__0_, items == null);
                                    if (items != null)
                                    {
                                        // Outlook Items are 1-based, so j runs from 1 to Count
                                        // inclusive.
                                        for (int j = 1; j <= items.Count; j++)
                                        {
                                            // Items that are not ContactItem, such as distribution
                                            // lists, come back null and are skipped.
                                            contact = items[j] as ContactItem;
                                            Logger.DebugFormat(Resources.contactitem__0_, contact == null);
                                            if (contact != null)
                                            {
                                                // Each contact adds up to three addresses; blank or
                                                // whitespace-only fields are skipped.
                                                if (!string.IsNullOrWhiteSpace(contact.Email1Address))
                                                {
                                                    emailAddresses.Add(contact.Email1Address);
                                                }
                                                if (!string.IsNullOrWhiteSpace(contact.Email2Address))
                                                {
                                                    emailAddresses.Add(contact.Email2Address);
                                                }
                                                if (!string.IsNullOrWhiteSpace(contact.Email3Address))
                                                {
                                                    emailAddresses.Add(contact.Email3Address);
                                                }

                                                // Released inside the loop so references do not pile
                                                // up across large folders; nulling stops the finally
                                                // block releasing it again.
                                                if (contact != null)
                                                {
                                                    Marshal.ReleaseComObject(contact);
                                                    contact = null;
                                                }
                                            }
                                        }

                                        // Items and folder are released per pass and nulled, so
                                        // the next pass can reuse the variables and finally sees
                                        // only what is still held.
                                        if (items != null)
                                        {
                                            Marshal.ReleaseComObject(items);
                                            items = null;
                                        }
                                        if (contacts != null)
                                        {
                                            Marshal.ReleaseComObject(contacts);
                                            contacts = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Returned from inside try; the finally block still releases everything before the
                // caller gets the list.
                return emailAddresses;
            }
            finally
            {
                // Releases whatever is still held, including objects left over when an exception
                // stops the loop part way.
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (root != null)
                {
                    Marshal.ReleaseComObject(root);
                    root = null;
                }
                if (contacts != null)
                {
                    Marshal.ReleaseComObject(contacts);
                    contacts = null;
                }
                if (folders != null)
                {
                    Marshal.ReleaseComObject(folders);
                    folders = null;
                }
                if (items != null)
                {
                    Marshal.ReleaseComObject(items);
                    items = null;
                }
                if (contact != null)
                {
                    Marshal.ReleaseComObject(contact);
                    contact = null;
                }
            }
        }

        private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Runs only for the recipient column; other columns pass through unchanged.
        /// </summary>
        private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Update the Recipient DataGridViewComboBoxColumn contents
            if (e.ColumnIndex == dataGridView.Columns[Resources.Email].Index)
            {
                // Adds the typed text to the column's items first, so assigning it as the cell
                // value next does not raise DataError.
                AddEmail(e.FormattedValue.ToString().Trim());
                // force the edited text into the selected value
                (dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell).Value = e.FormattedValue.ToString().Trim();
            }
        }

        /// <summary>
        /// Contains compares exact strings, so "A@x" and "a@x" are both kept, while " a@x " is
        /// trimmed before the check and the add.
        /// </summary>
        private void AddEmail(string emailAddress)
        {
            DataGridViewComboBoxColumn column = dataGridView.Columns[Resources.Email] as DataGridViewComboBoxColumn;

            // Check if the typed text already exists
            if (!column.Items.Contains(emailAddress.Trim()))
            {
                // Add new items to the cell template so that all other rows will also contain this newly added item
                column.Items.Add(emailAddress.Trim());
            }
        }

        /// <summary>
        /// Does nothing with no selection, though the button is normally disabled then anyway.
        /// </summary>
        private void buttonSetDefault_Click(object sender, EventArgs e)
        {
            if (keyserverListBox.SelectedItem == null)
            {
                return;
            }

            // Written straight into the settings object; OkButtonHandler later keeps it because
            // this entry is flagged.
            BRAVAVO.Options.Default.DefaultKeyServer = (keyserverListBox.SelectedItem as KeyServerEntry).KeyServerAddress;
            List<KeyServerEntry> keyServers = keyserverListBox.DataSource as List<KeyServerEntry>;
            // Flags only entries whose address matches exactly, case included, and clears every
            // other flag.
            keyServers.ForEach(a => a.Default = a.KeyServerAddress == BRAVAVO.Options.Default.DefaultKeyServer);
            // Rebind to show the changed flags.
            keyserverListBox.DataSource = null;
            keyserverListBox.DataSource = keyServers;
        }

        /// <summary>
        /// Attached to SelectedIndexChanged; rebinding DataSource to null also fires it with index
        /// -1, which disables the button.
        /// </summary>
        private void keyserverListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (keyserverListBox.SelectedIndex >= 0)
            {
                buttonSetDefault.Enabled = true;
            }
            else
            {
                buttonSetDefault.Enabled = false;
            }
        }

        #region Windows Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// True if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Releases components only on an explicit dispose, then lets the base form free its
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Options));
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonDeactivate = new System.Windows.Forms.Button();
            this.checkBoxAutoUpdate = new System.Windows.Forms.CheckBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.checkBoxRefreshKeysOnStartup = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.checkBoxEncryptSentWithSendersKey = new System.Windows.Forms.CheckBox();
            this.panelLocatePgpChoice = new System.Windows.Forms.Panel();
            this.labelSubjectReplacement = new System.Windows.Forms.Label();
            this.sm_sub_replacement = new System.Windows.Forms.TextBox();
            this.sm_sub_protn = new System.Windows.Forms.CheckBox();
            this.radioButtonSeparateFile = new System.Windows.Forms.RadioButton();
            this.radioButtonInlinePGP = new System.Windows.Forms.RadioButton();
            this.checkBoxAutoSign = new System.Windows.Forms.CheckBox();
            this.checkBoxAutoEncrypt = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.labelMinutes = new System.Windows.Forms.Label();
            this.numericUpDownCachePassphraseForMinutes = new System.Windows.Forms.NumericUpDown();
            this.checkBoxCachePassphrase = new System.Windows.Forms.CheckBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabelGetLicense = new System.Windows.Forms.LinkLabel();
            this.checkBoxManual = new System.Windows.Forms.CheckBox();
            this.textBoxKeyMod = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelLicInfo = new System.Windows.Forms.LinkLabel();
            this.panelManual = new System.Windows.Forms.Panel();
            this.buttonGetInfo = new System.Windows.Forms.Button();
            this.tb_pckey = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.textBoxPcId = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.buttonRegister = new System.Windows.Forms.Button();
            this.buttonViewLic = new System.Windows.Forms.Button();
            this.buttonDeleteLic = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.Qlm_progress = new System.Windows.Forms.ProgressBar();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.recipientColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.columnEncrypt = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.columnSign = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.panel6 = new System.Windows.Forms.Panel();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.newRecipientCombo = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.checkBoxRuleSign = new System.Windows.Forms.CheckBox();
            this.checkBoxRuleEncrypt = new System.Windows.Forms.CheckBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.buttonSetDefault = new System.Windows.Forms.Button();
            this.buttonKeyserverAdd = new System.Windows.Forms.Button();
            this.buttonKeyserverRemove = new System.Windows.Forms.Button();
            this.keyserverListBox = new System.Windows.Forms.ListBox();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.checkBoxWarnMDCInvalid = new System.Windows.Forms.CheckBox();
            this.checkBoxWarnNoMDC = new System.Windows.Forms.CheckBox();
            this.checkBoxWarnSignatureInvalid = new System.Windows.Forms.CheckBox();
            this.checkBoxWarnNoSignature = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.labelStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.labelVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.panelLocatePgpChoice.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCachePassphraseForMinutes)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panelManual.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel4.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.panel6.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.panel1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.ConfigureAutoUpdateClickHandler);
            // 
            // buttonDeactivate
            // 
            resources.ApplyResources(this.buttonDeactivate, "buttonDeactivate");
            this.buttonDeactivate.Name = "buttonDeactivate";
            this.buttonDeactivate.UseVisualStyleBackColor = true;
            this.buttonDeactivate.Click += new System.EventHandler(this.CheckForUpdatesClickHandler);
            // 
            // checkBoxAutoUpdate
            // 
            resources.ApplyResources(this.checkBoxAutoUpdate, "checkBoxAutoUpdate");
            this.checkBoxAutoUpdate.Name = "checkBoxAutoUpdate";
            this.checkBoxAutoUpdate.UseVisualStyleBackColor = true;
            // 
            // buttonSave
            // 
            resources.ApplyResources(this.buttonSave, "buttonSave");
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(OkButtonHandler);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(CancelButtonHandler);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox5);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox4);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.checkBoxRefreshKeysOnStartup);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // checkBoxRefreshKeysOnStartup
            // 
            resources.ApplyResources(this.checkBoxRefreshKeysOnStartup, "checkBoxRefreshKeysOnStartup");
            this.checkBoxRefreshKeysOnStartup.Name = "checkBoxRefreshKeysOnStartup";
            this.checkBoxRefreshKeysOnStartup.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.checkBoxEncryptSentWithSendersKey);
            this.groupBox3.Controls.Add(this.panelLocatePgpChoice);
            this.groupBox3.Controls.Add(this.checkBoxAutoSign);
            this.groupBox3.Controls.Add(this.checkBoxAutoEncrypt);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // checkBoxEncryptSentWithSendersKey
            // 
            resources.ApplyResources(this.checkBoxEncryptSentWithSendersKey, "checkBoxEncryptSentWithSendersKey");
            this.checkBoxEncryptSentWithSendersKey.Name = "checkBoxEncryptSentWithSendersKey";
            this.checkBoxEncryptSentWithSendersKey.UseVisualStyleBackColor = true;
            // 
            // panelLocatePgpChoice
            // 
            this.panelLocatePgpChoice.Controls.Add(this.labelSubjectReplacement);
            this.panelLocatePgpChoice.Controls.Add(this.sm_sub_replacement);
            this.panelLocatePgpChoice.Controls.Add(this.sm_sub_protn);
            this.panelLocatePgpChoice.Controls.Add(this.radioButtonSeparateFile);
            this.panelLocatePgpChoice.Controls.Add(this.radioButtonInlinePGP);
            resources.ApplyResources(this.panelLocatePgpChoice, "panelLocatePgpChoice");
            this.panelLocatePgpChoice.Name = "panelLocatePgpChoice";
            // 
            // labelSubjectReplacement
            // 
            resources.ApplyResources(this.labelSubjectReplacement, "labelSubjectReplacement");
            this.labelSubjectReplacement.Name = "labelSubjectReplacement";
            // 
            // sm_sub_replacement
            // 
            resources.ApplyResources(this.sm_sub_replacement, "sm_sub_replacement");
            this.sm_sub_replacement.Name = "sm_sub_replacement";
            // 
            // sm_sub_protn
            // 
            resources.ApplyResources(this.sm_sub_protn, "sm_sub_protn");
            this.sm_sub_protn.Name = "sm_sub_protn";
            this.sm_sub_protn.UseVisualStyleBackColor = true;
            this.sm_sub_protn.CheckedChanged += new System.EventHandler(this.sm_sub_protn_CheckedChanged);
            // 
            // radioButtonSeparateFile
            // 
            resources.ApplyResources(this.radioButtonSeparateFile, "radioButtonSeparateFile");
            this.radioButtonSeparateFile.Name = "radioButtonSeparateFile";
            this.radioButtonSeparateFile.TabStop = true;
            this.radioButtonSeparateFile.UseVisualStyleBackColor = true;
            // 
            // radioButtonInlinePGP
            // 
            resources.ApplyResources(this.radioButtonInlinePGP, "radioButtonInlinePGP");
            this.radioButtonInlinePGP.Name = "radioButtonInlinePGP";
            this.radioButtonInlinePGP.TabStop = true;
            this.radioButtonInlinePGP.UseVisualStyleBackColor = true;
            this.radioButtonInlinePGP.CheckedChanged += new System.EventHandler(this.checkBoxPGPAttachment_CheckedChanged);
            // 
            // checkBoxAutoSign
            // 
            resources.ApplyResources(this.checkBoxAutoSign, "checkBoxAutoSign");
            this.checkBoxAutoSign.Name = "checkBoxAutoSign";
            this.checkBoxAutoSign.UseVisualStyleBackColor = true;
            // 
            // checkBoxAutoEncrypt
            // 
            resources.ApplyResources(this.checkBoxAutoEncrypt, "checkBoxAutoEncrypt");
            this.checkBoxAutoEncrypt.Name = "checkBoxAutoEncrypt";
            this.checkBoxAutoEncrypt.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonDeactivate);
            this.groupBox2.Controls.Add(this.checkBoxAutoUpdate);
            this.groupBox2.Controls.Add(this.buttonClose);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.labelMinutes);
            this.groupBox4.Controls.Add(this.numericUpDownCachePassphraseForMinutes);
            this.groupBox4.Controls.Add(this.checkBoxCachePassphrase);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // labelMinutes
            // 
            resources.ApplyResources(this.labelMinutes, "labelMinutes");
            this.labelMinutes.Name = "labelMinutes";
            // 
            // numericUpDownCachePassphraseForMinutes
            // 
            resources.ApplyResources(this.numericUpDownCachePassphraseForMinutes, "numericUpDownCachePassphraseForMinutes");
            this.numericUpDownCachePassphraseForMinutes.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.numericUpDownCachePassphraseForMinutes.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownCachePassphraseForMinutes.Name = "numericUpDownCachePassphraseForMinutes";
            this.numericUpDownCachePassphraseForMinutes.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // checkBoxCachePassphrase
            // 
            resources.ApplyResources(this.checkBoxCachePassphrase, "checkBoxCachePassphrase");
            this.checkBoxCachePassphrase.Name = "checkBoxCachePassphrase";
            this.checkBoxCachePassphrase.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.panel3);
            this.tabPage2.Controls.Add(this.panelManual);
            this.tabPage2.Controls.Add(this.panel5);
            this.tabPage2.Controls.Add(this.panel4);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.linkLabel1);
            this.panel3.Controls.Add(this.linkLabelGetLicense);
            this.panel3.Controls.Add(this.checkBoxManual);
            this.panel3.Controls.Add(this.textBoxKeyMod);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.linkLabelLicInfo);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
            // 
            // linkLabelGetLicense
            // 
            resources.ApplyResources(this.linkLabelGetLicense, "linkLabelGetLicense");
            this.linkLabelGetLicense.Name = "linkLabelGetLicense";
            this.linkLabelGetLicense.TabStop = true;
            this.linkLabelGetLicense.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelGetLicense_LinkClicked);
            // 
            // checkBoxManual
            // 
            resources.ApplyResources(this.checkBoxManual, "checkBoxManual");
            this.checkBoxManual.Name = "checkBoxManual";
            this.checkBoxManual.UseVisualStyleBackColor = true;
            this.checkBoxManual.CheckedChanged += new System.EventHandler(this.checkBoxManual_CheckedChanged);
            // 
            // textBoxKeyMod
            // 
            resources.ApplyResources(this.textBoxKeyMod, "textBoxKeyMod");
            this.textBoxKeyMod.Name = "textBoxKeyMod";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // linkLabelLicInfo
            // 
            resources.ApplyResources(this.linkLabelLicInfo, "linkLabelLicInfo");
            this.linkLabelLicInfo.FlatStyle = FlatStyle.Flat;
            this.linkLabelLicInfo.Name = "linkLabelLicInfo";
            this.linkLabelLicInfo.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelLicInfo_LinkClicked);
            this.linkLabelLicInfo.Paint += new PaintEventHandler(this.linkLabelLicInfo_Paint);
            // 
            // panelManual
            // 
            this.panelManual.Controls.Add(this.buttonGetInfo);
            this.panelManual.Controls.Add(this.tb_pckey);
            this.panelManual.Controls.Add(this.label7);
            this.panelManual.Controls.Add(this.textBoxPcId);
            this.panelManual.Controls.Add(this.label6);
            resources.ApplyResources(this.panelManual, "panelManual");
            this.panelManual.Name = "panelManual";
            // 
            // buttonGetInfo
            // 
            resources.ApplyResources(this.buttonGetInfo, "buttonGetInfo");
            this.buttonGetInfo.Name = "buttonGetInfo";
            this.buttonGetInfo.UseVisualStyleBackColor = true;
            this.buttonGetInfo.Click += new System.EventHandler(this.Deactivate);
            // 
            // tb_pckey
            // 
            resources.ApplyResources(this.tb_pckey, "tb_pckey");
            this.tb_pckey.Name = "tb_pckey";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // textBoxPcId
            // 
            resources.ApplyResources(this.textBoxPcId, "textBoxPcId");
            this.textBoxPcId.Name = "textBoxPcId";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.buttonRegister);
            this.panel5.Controls.Add(this.buttonViewLic);
            this.panel5.Controls.Add(this.buttonDeleteLic);
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // buttonRegister
            // 
            resources.ApplyResources(this.buttonRegister, "buttonRegister");
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.UseVisualStyleBackColor = true;
            this.buttonRegister.Click += new System.EventHandler(this.Activation);
            // 
            // buttonViewLic
            // 
            resources.ApplyResources(this.buttonViewLic, "buttonViewLic");
            this.buttonViewLic.Name = "buttonViewLic";
            this.buttonViewLic.UseVisualStyleBackColor = true;
            this.buttonViewLic.Click += new System.EventHandler(this.DeactivateLicense);
            // 
            // buttonDeleteLic
            // 
            resources.ApplyResources(this.buttonDeleteLic, "buttonDeleteLic");
            this.buttonDeleteLic.Name = "buttonDeleteLic";
            this.buttonDeleteLic.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.Qlm_progress);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // Qlm_progress
            // 
            resources.ApplyResources(this.Qlm_progress, "Qlm_progress");
            this.Qlm_progress.Name = "Qlm_progress";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.dataGridView);
            this.tabPage3.Controls.Add(this.panel6);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.recipientColumn,
            this.columnEncrypt,
            this.columnSign});
            resources.ApplyResources(this.dataGridView, "dataGridView");
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.CellEndEdit += new DataGridViewCellEventHandler(this.dataGridView_CellEndEdit);
            this.dataGridView.CellValidating += new DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);
            this.dataGridView.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.dataGridView_EditingControlShowing);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // recipientColumn
            // 
            this.recipientColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.recipientColumn.DataPropertyName = Resources.Email;
            resources.ApplyResources(this.recipientColumn, "recipientColumn");
            this.recipientColumn.Name = Resources.Email;
            // 
            // columnEncrypt
            // 
            this.columnEncrypt.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnEncrypt.DataPropertyName = "Encrypt";
            this.columnEncrypt.FillWeight = 20F;
            resources.ApplyResources(this.columnEncrypt, "columnEncrypt");
            this.columnEncrypt.Name = "columnEncrypt";
            this.columnEncrypt.Resizable = DataGridViewTriState.True;
            this.columnEncrypt.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // columnSign
            // 
            this.columnSign.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnSign.DataPropertyName = "Sign";
            this.columnSign.FillWeight = 20F;
            resources.ApplyResources(this.columnSign, "columnSign");
            this.columnSign.Name = "columnSign";
            this.columnSign.Resizable = DataGridViewTriState.True;
            this.columnSign.SortMode = DataGridViewColumnSortMode.Automatic;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.buttonDelete);
            this.panel6.Controls.Add(this.groupBox6);
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            // 
            // buttonDelete
            // 
            resources.ApplyResources(this.buttonDelete, "buttonDelete");
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.newRecipientCombo);
            this.groupBox6.Controls.Add(this.label5);
            this.groupBox6.Controls.Add(this.buttonAdd);
            this.groupBox6.Controls.Add(this.checkBoxRuleSign);
            this.groupBox6.Controls.Add(this.checkBoxRuleEncrypt);
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            this.groupBox6.Tag = Resources.add_rule;
            // 
            // newRecipientCombo
            // 
            this.newRecipientCombo.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.newRecipientCombo.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.newRecipientCombo.FormattingEnabled = true;
            resources.ApplyResources(this.newRecipientCombo, "newRecipientCombo");
            this.newRecipientCombo.Name = "newRecipientCombo";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // buttonAdd
            // 
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // checkBoxRuleSign
            // 
            resources.ApplyResources(this.checkBoxRuleSign, "checkBoxRuleSign");
            this.checkBoxRuleSign.Name = "checkBoxRuleSign";
            this.checkBoxRuleSign.UseVisualStyleBackColor = true;
            // 
            // checkBoxRuleEncrypt
            // 
            resources.ApplyResources(this.checkBoxRuleEncrypt, "checkBoxRuleEncrypt");
            this.checkBoxRuleEncrypt.Name = "checkBoxRuleEncrypt";
            this.checkBoxRuleEncrypt.UseVisualStyleBackColor = true;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.buttonSetDefault);
            this.tabPage4.Controls.Add(this.buttonKeyserverAdd);
            this.tabPage4.Controls.Add(this.buttonKeyserverRemove);
            this.tabPage4.Controls.Add(this.keyserverListBox);
            resources.ApplyResources(this.tabPage4, "tabPage4");
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // buttonSetDefault
            // 
            resources.ApplyResources(this.buttonSetDefault, "buttonSetDefault");
            this.buttonSetDefault.Name = "buttonSetDefault";
            this.buttonSetDefault.UseVisualStyleBackColor = true;
            this.buttonSetDefault.Click += new System.EventHandler(this.buttonSetDefault_Click);
            // 
            // buttonKeyserverAdd
            // 
            resources.ApplyResources(this.buttonKeyserverAdd, "buttonKeyserverAdd");
            this.buttonKeyserverAdd.Name = "buttonKeyserverAdd";
            this.buttonKeyserverAdd.UseVisualStyleBackColor = true;
            this.buttonKeyserverAdd.Click += new System.EventHandler(this.buttonKeyserverAdd_Click);
            // 
            // buttonKeyserverRemove
            // 
            resources.ApplyResources(this.buttonKeyserverRemove, "buttonKeyserverRemove");
            this.buttonKeyserverRemove.Name = "buttonKeyserverRemove";
            this.buttonKeyserverRemove.UseVisualStyleBackColor = true;
            this.buttonKeyserverRemove.Click += new System.EventHandler(this.buttonKeyserverRemove_Click);
            // 
            // keyserverListBox
            // 
            this.keyserverListBox.FormattingEnabled = true;
            resources.ApplyResources(this.keyserverListBox, "keyserverListBox");
            this.keyserverListBox.Name = "keyserverListBox";
            this.keyserverListBox.SelectedIndexChanged += new System.EventHandler(this.keyserverListBox_SelectedValueChanged);
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.groupBox7);
            resources.ApplyResources(this.tabPage5, "tabPage5");
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.checkBoxWarnMDCInvalid);
            this.groupBox7.Controls.Add(this.checkBoxWarnNoMDC);
            this.groupBox7.Controls.Add(this.checkBoxWarnSignatureInvalid);
            this.groupBox7.Controls.Add(this.checkBoxWarnNoSignature);
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // checkBoxWarnMDCInvalid
            // 
            resources.ApplyResources(this.checkBoxWarnMDCInvalid, "checkBoxWarnMDCInvalid");
            this.checkBoxWarnMDCInvalid.Name = "checkBoxWarnMDCInvalid";
            this.checkBoxWarnMDCInvalid.UseVisualStyleBackColor = true;
            // 
            // checkBoxWarnNoMDC
            // 
            resources.ApplyResources(this.checkBoxWarnNoMDC, "checkBoxWarnNoMDC");
            this.checkBoxWarnNoMDC.Name = "checkBoxWarnNoMDC";
            this.checkBoxWarnNoMDC.UseVisualStyleBackColor = true;
            // 
            // checkBoxWarnSignatureInvalid
            // 
            resources.ApplyResources(this.checkBoxWarnSignatureInvalid, "checkBoxWarnSignatureInvalid");
            this.checkBoxWarnSignatureInvalid.Name = "checkBoxWarnSignatureInvalid";
            this.checkBoxWarnSignatureInvalid.UseVisualStyleBackColor = true;
            // 
            // checkBoxWarnNoSignature
            // 
            resources.ApplyResources(this.checkBoxWarnNoSignature, "checkBoxWarnNoSignature");
            this.checkBoxWarnNoSignature.Name = "checkBoxWarnNoSignature";
            this.checkBoxWarnNoSignature.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonSave);
            this.panel1.Controls.Add(this.buttonCancel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.labelStatus,
            this.labelVersion});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // labelStatus
            // 
            this.labelStatus.Name = "labelStatus";
            resources.ApplyResources(this.labelStatus, "labelStatus");
            // 
            // labelVersion
            // 
            this.labelVersion.Name = "labelVersion";
            resources.ApplyResources(this.labelVersion, "labelVersion");
            // 
            // Options
            // 
            this.AcceptButton = this.buttonSave;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Options";
            this.FormClosing += new FormClosingEventHandler(this.DialogClosingEventHandler);
            this.Load += new System.EventHandler(this.OptionsLoadHandler);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.panelLocatePgpChoice.ResumeLayout(false);
            this.panelLocatePgpChoice.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCachePassphraseForMinutes)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panelManual.ResumeLayout(false);
            this.panelManual.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel6.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
