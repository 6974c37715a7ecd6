/*
 * Collects user ids, a passphrase, an optional expiry and key types, validates them, then builds
 * PGP key rings on a BackgroundWorker while a modal progress dialog blocks the form. The host app
 * decides where user ids come from, either checked Outlook accounts or a comma-separated text box,
 * and the constructor collapses the row of the other source. After generation, DoWork saves the
 * secret and public rings, and the completion handler hides the progress dialog, shows a message
 * and sets DialogResult to OK. The generated rings stay readable through KeyRings afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using log4net;
using BRAVAVO.Logic.PGP;
using BRAVAVO.Logic.OL;
using System.Linq;
using Support;

namespace BRAVAVO.GUI
{
    public class GenerateNewKeyForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GenerateNewKeyForm));

        private ProgressDialog dialog;
        private KeyRings keyRings;
        private HostApps hostApp;

        private IContainer components;
        private Button generate_button;
        private Label UserIds_label;
        private Button cancel_button;
        private Label password_label;
        private TextBox password_textBox;
        private TextBox confirmpassword_textBox;
        private Label confirmpassword_label;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private CheckBox Expiration_checkBox;
        private DateTimePicker ExpirationDate_dateTimePicker;
        private Label Keys_label;
        private TableLayoutPanel tableLayoutPanel2;
        private ComboBox SubKeyType_comboBox;
        private ComboBox KeyType_comboBox;
        private Label SubKeyType_label;
        private Label KeyType_label;
        private BackgroundWorker keyGenWorker;
        private CheckedListBox UserIds_checkedListBox;
        private ComboBox SubKeyEC_comboBox;
        private TextBox UserIds_textBox;
        private Label UserIdsText_label;
        private ToolTip toolTip1;

        /// <summary>
        /// Outlook takes user ids from the account list; any other value uses the text box, and
        /// IsValid requires that text only for EOPGPWin.
        /// </summary>
        public HostApps HostApp { get => hostApp; set => hostApp = value; }
        /// <summary>The generated rings; null until a generation succeeded.</summary>
        public KeyRings KeyRings => keyRings;
        /// <summary>
        /// Builds the checked ids in list order on each read; the result is empty when nothing is
        /// checked.
        /// </summary>
        public List<string> SelectedUserIds
        {
            get
            {
                List<string> selectedUserIds = new List<string>();
                for (int i = 0; i < UserIds_checkedListBox.Items.Count; i++)
                    if (UserIds_checkedListBox.GetItemChecked(i))
                        selectedUserIds.Add((UserIds_checkedListBox.DataSource  as List<string>)[i]);//in case i add additional items to userIds 'SelectedItems' won't work

                return selectedUserIds;
            }
        }

        /// <summary>
        /// The progress dialog is created once here and reused for every generation.
        /// </summary>
        public GenerateNewKeyForm(HostApps hostApp = HostApps.Outlook)
        {
            HostApp = hostApp;
            InitializeComponent();
            dialog = new ProgressDialog();
            if (HostApp == HostApps.Outlook)
            {
                // Collapsing a row to an absolute height of 0 hides it; Outlook hides row 1 (the
                // text box) and other hosts hide row 0 (the account list).
                tableLayoutPanel1.RowStyles[1].SizeType = SizeType.Absolute;
                tableLayoutPanel1.RowStyles[1].Height = 0f;
                UserIdsText_label.Visible = false;
                UserIds_textBox.Visible = false;
            }
            else
            {
                tableLayoutPanel1.RowStyles[0].SizeType = SizeType.Absolute;
                tableLayoutPanel1.RowStyles[0].Height = 0f;
                UserIds_label.Visible = false;
                UserIds_checkedListBox.Visible = false;
            }
            string userIdsHint = "Enter one or more email addresses, separated by commas.";
            toolTip1.SetToolTip(UserIdsText_label, userIdsHint);
            toolTip1.SetToolTip(UserIds_textBox, userIdsHint);
        }


        protected override void OnShown(EventArgs e)
        {
            // Shown fires after Load, so this replaces Load's MinDate of now and the earliest
            // selectable expiry becomes one day ahead.
            ExpirationDate_dateTimePicker.MinDate = DateTime.Now.AddDays(1.0);
            base.OnShown(e);
        }

        private void GenerateNewKeyForm_Load(object sender, EventArgs e)
        {
            // Cleared on each load so KeyRings does not report rings from an earlier run of the
            // same form.
            keyRings = null;

            if (HostApp == HostApps.Outlook)
            {
                // SelectedUserIds reads this DataSource back as a List<string> and indexes it by
                // checked position.
                UserIds_checkedListBox.DataSource = OutlookUtility.ListAccountsRDO();
                UserIds_checkedListBox.SelectedIndex = 0;
            }

            ExpirationDate_dateTimePicker.MinDate = DateTime.Now;
            ExpirationDate_dateTimePicker.Value = DateTime.Now.AddYears(2);
            Expiration_checkBox.Checked = false;
            // Defaults are the second key type, the second sub-key type and the first EC sub-key
            // entry.
            KeyType_comboBox.SelectedIndex = 1;
            SubKeyType_comboBox.SelectedIndex = 1;
            SubKeyEC_comboBox.SelectedIndex = 0;
            password_textBox.Clear();
            confirmpassword_textBox.Clear();

            // Setting SelectedIndex raises the change handler only when the index changes, so this
            // call also sets the sub-key combos when it was already 1.
            UpdateComboBoxes();
        }

        private void GenerateNew_Click(object sender, EventArgs e)
        {
            if (IsValid())
            {
                string passphrase = password_textBox.Text;
                Tuple<string, int> mainCipher = GetMainCipher();
                Tuple<string, int> subCipher = GeSubCipher();
                // An unticked expiry gives null; a ticked one is taken as local time and then
                // converted to UTC.
                DateTime? expiration = Expiration_checkBox.Checked ? (DateTime?)ExpirationDate_dateTimePicker.Value : null;
                expiration = expiration.HasValue ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(expiration.Value, TimeZoneInfo.Local) : expiration;
                // For input "a@x, b@y,," Split drops the empty entries and Trim removes the space,
                // giving ["a@x", "b@y"].
                string[] userIds = HostApp == HostApps.Outlook ? SelectedUserIds.ToArray() : UserIds_textBox.Text.Split(new char[] { ',' }, 
                    StringSplitOptions.RemoveEmptyEntries).Select(id => id.Trim()).ToArray();
                var keyGenParams = new KeyGenerationParams()
                {
                    MasterKeyStrength = mainCipher.Item2,
                    MasterKeyType = mainCipher.Item1,
                    Passphrase = passphrase,
                    SubKeyStrength = subCipher.Item2,
                    SubKeyType = subCipher.Item1,
                    ExpirationDateTime = expiration,
                    UserIds = userIds
                };

                // The worker is started before ShowDialog because ShowDialog blocks here until
                // CompleteGeneration hides the dialog.
                keyGenWorker.RunWorkerAsync(keyGenParams);

                dialog.StatusText = "Generating Keys...";
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Splits the selected item on " - " into a type name and a bit strength; an item such as
        /// "RSA - 4096" gives ("RSA", 4096), and Int32.Parse throws if the second part is not a
        /// number.
        /// </summary>
        private Tuple<string, int> GetMainCipher()
        {
            string[] mainCipher = KeyType_comboBox.SelectedItem.ToString().Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
            string masterKeyType = mainCipher[0];
            int masterKeyStrength = Int32.Parse(mainCipher[1]);
            return new Tuple<string, int>(masterKeyType, masterKeyStrength);
        }

        private Tuple<string, int> GeSubCipher()
        {
            // Reads whichever of the two sub-key combos UpdateComboBoxes left visible; both sit in
            // the same layout cell.
            string[] subCipher = (SubKeyType_comboBox.Visible ? SubKeyType_comboBox : SubKeyEC_comboBox).SelectedItem.ToString().Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
            string subKeyType = subCipher[0];
            int subKeyStrength = Int32.Parse(subCipher[1]);

            return new Tuple<string, int>(subKeyType, subKeyStrength);
        }

        /// <summary>
        /// Checks run in order, and the first failure shows an error box and returns false.
        /// </summary>
        private bool IsValid()
        {
            if (HostApp == HostApps.EOPGPWin && string.IsNullOrWhiteSpace(UserIds_textBox.Text))
            {
                MessageBox.Show(this, "Please specify at least one email address to be used with your key.", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The picker value is compared whether or not the expiry box is ticked.
            if (ExpirationDate_dateTimePicker.Value < DateTime.Now.AddMinutes(20.0))
            {
                MessageBox.Show(this, "Key expiry must be at least 20 minutes in the future.", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (password_textBox.Text != confirmpassword_textBox.Text)
            {
                MessageBox.Show(this, "Confirmation password does not match new password.", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Only the length is enforced here.
            if (password_textBox.Text.Length < 8)
            {
                MessageBox.Show(this, "Password is too weak.  Please choose a password that is at least eight characters, with a mixture of upper case, lower case, numeric and punctuation.",
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (HostApp == HostApps.Outlook && SelectedUserIds.Count <= 0)
            {
                MessageBox.Show(this, "At least one account needs to be selected!", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        private void Expiration_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            ExpirationDate_dateTimePicker.Enabled = Expiration_checkBox.Checked;
        }

        /// <summary>
        /// Runs on a worker thread; it writes the keyRings field that KeyRings returns, and an
        /// exception here reaches RunWorkerCompleted as e.Error.
        /// </summary>
        private void keyGenWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            KeyGenerationParams keyGenParams = e.Argument as KeyGenerationParams;

            keyRings = KeyRingBuilder.GenerateKeyRings(keyGenParams);

            // Each ring is saved under its key id in hex, for example 0x1A2B gives "0000000000001A2B".
            KeysUtility.SaveKeyRing(keyRings.PgpSecretKeyRing, keyRings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
            KeysUtility.SaveKeyRing(keyRings.PgpPublicKeyRing, keyRings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
        }

        /// <summary>
        /// On error the success text is replaced by the exception message; either way
        /// CompleteGeneration runs and the form ends with OK.
        /// </summary>
        private void keyGenWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string msg = "Generation complete. Please make sure you've take a backup offline of your Public and Private Keys. " +
                                    "You should now configure your email to use your new key.";

            if (e.Error != null)
            {
                msg = String.Format("An error occurred while attempting to generate the new key: {0}", (e.Error).Message);
            }

            // When the dialog belongs to another thread the call is marshalled with BeginInvoke,
            // otherwise it runs directly.
            if (dialog.InvokeRequired)
            {
                System.Action<string> d = CompleteGeneration;
                BeginInvoke(d, new object[] { msg });
            }
            else
                CompleteGeneration(msg);
        }

        private void CompleteGeneration(string msg)
        {
            // Hiding the modal progress dialog makes its ShowDialog call in GenerateNew_Click
            // return.
            dialog.Hide();
            MessageBox.Show(this, msg);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Wired to SelectedIndexChanged of the key type combo.
        /// </summary>
        private void KeyTypeComboBox_TextChanged(object sender, EventArgs e)
        {
            UpdateComboBoxes();
        }

        /// <summary>
        /// Both sub-key combos share one cell, so exactly one is shown: SubKeyType_comboBox when
        /// the key type text contains "ECC", SubKeyEC_comboBox otherwise.
        /// </summary>
        private void UpdateComboBoxes()
        {
            if (KeyType_comboBox.SelectedItem.ToString().Contains("ECC"))
            {
                SubKeyType_comboBox.Visible = true;
                SubKeyEC_comboBox.Visible = false;
            }
            else
            {
                SubKeyType_comboBox.Visible = false;
                SubKeyEC_comboBox.Visible = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenerateNewKeyForm));
            this.generate_button = new System.Windows.Forms.Button();
            this.UserIds_label = new System.Windows.Forms.Label();
            this.cancel_button = new System.Windows.Forms.Button();
            this.password_label = new System.Windows.Forms.Label();
            this.password_textBox = new System.Windows.Forms.TextBox();
            this.confirmpassword_textBox = new System.Windows.Forms.TextBox();
            this.confirmpassword_label = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.UserIdsText_label = new System.Windows.Forms.Label();
            this.Expiration_checkBox = new System.Windows.Forms.CheckBox();
            this.ExpirationDate_dateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.Keys_label = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.KeyType_comboBox = new System.Windows.Forms.ComboBox();
            this.SubKeyType_label = new System.Windows.Forms.Label();
            this.KeyType_label = new System.Windows.Forms.Label();
            this.SubKeyType_comboBox = new System.Windows.Forms.ComboBox();
            this.SubKeyEC_comboBox = new System.Windows.Forms.ComboBox();
            this.UserIds_checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.UserIds_textBox = new System.Windows.Forms.TextBox();
            this.keyGenWorker = new System.ComponentModel.BackgroundWorker();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // generate_button
            // 
            resources.ApplyResources(this.generate_button, "generate_button");
            this.generate_button.Name = "generate_button";
            this.generate_button.UseVisualStyleBackColor = true;
            this.generate_button.Click += new System.EventHandler(this.GenerateNew_Click);
            // 
            // UserIds_label
            // 
            resources.ApplyResources(this.UserIds_label, "UserIds_label");
            this.UserIds_label.Name = "UserIds_label";
            // 
            // cancel_button
            // 
            resources.ApplyResources(this.cancel_button, "cancel_button");
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.UseVisualStyleBackColor = true;
            // 
            // password_label
            // 
            resources.ApplyResources(this.password_label, "password_label");
            this.password_label.Name = "password_label";
            // 
            // password_textBox
            // 
            resources.ApplyResources(this.password_textBox, "password_textBox");
            this.password_textBox.Name = "password_textBox";
            // 
            // confirmpassword_textBox
            // 
            resources.ApplyResources(this.confirmpassword_textBox, "confirmpassword_textBox");
            this.confirmpassword_textBox.Name = "confirmpassword_textBox";
            // 
            // confirmpassword_label
            // 
            resources.ApplyResources(this.confirmpassword_label, "confirmpassword_label");
            this.confirmpassword_label.Name = "confirmpassword_label";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.UserIdsText_label, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.UserIds_label, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.confirmpassword_textBox, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.confirmpassword_label, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.password_label, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.password_textBox, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.Expiration_checkBox, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.ExpirationDate_dateTimePicker, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.Keys_label, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.UserIds_checkedListBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.UserIds_textBox, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // UserIdsText_label
            // 
            resources.ApplyResources(this.UserIdsText_label, "UserIdsText_label");
            this.UserIdsText_label.Name = "UserIdsText_label";
            // 
            // Expiration_checkBox
            // 
            resources.ApplyResources(this.Expiration_checkBox, "Expiration_checkBox");
            this.Expiration_checkBox.Name = "Expiration_checkBox";
            this.Expiration_checkBox.UseVisualStyleBackColor = true;
            this.Expiration_checkBox.CheckedChanged += new System.EventHandler(this.Expiration_checkBox_CheckedChanged);
            // 
            // ExpirationDate_dateTimePicker
            // 
            resources.ApplyResources(this.ExpirationDate_dateTimePicker, "ExpirationDate_dateTimePicker");
            this.ExpirationDate_dateTimePicker.Name = "ExpirationDate_dateTimePicker";
            // 
            // Keys_label
            // 
            resources.ApplyResources(this.Keys_label, "Keys_label");
            this.Keys_label.Name = "Keys_label";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.generate_button);
            this.flowLayoutPanel1.Controls.Add(this.cancel_button);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.KeyType_comboBox, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.SubKeyType_label, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.KeyType_label, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.SubKeyType_comboBox, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.SubKeyEC_comboBox, 1, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // KeyType_comboBox
            // 
            this.KeyType_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.KeyType_comboBox.FormattingEnabled = true;
            this.KeyType_comboBox.Items.AddRange(new object[] {
            resources.GetString("KeyType_comboBox.Items"),
            resources.GetString("KeyType_comboBox.Items1"),
            resources.GetString("KeyType_comboBox.Items2"),
            resources.GetString("KeyType_comboBox.Items3"),
            resources.GetString("KeyType_comboBox.Items4"),
            resources.GetString("KeyType_comboBox.Items5")});
            resources.ApplyResources(this.KeyType_comboBox, "KeyType_comboBox");
            this.KeyType_comboBox.Name = "KeyType_comboBox";
            this.KeyType_comboBox.SelectedIndexChanged += new System.EventHandler(this.KeyTypeComboBox_TextChanged);
            // 
            // SubKeyType_label
            // 
            resources.ApplyResources(this.SubKeyType_label, "SubKeyType_label");
            this.SubKeyType_label.Name = "SubKeyType_label";
            // 
            // KeyType_label
            // 
            resources.ApplyResources(this.KeyType_label, "KeyType_label");
            this.KeyType_label.Name = "KeyType_label";
            // 
            // SubKeyType_comboBox
            // 
            this.SubKeyType_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SubKeyType_comboBox.FormattingEnabled = true;
            this.SubKeyType_comboBox.Items.AddRange(new object[] {
            resources.GetString("SubKeyType_comboBox.Items"),
            resources.GetString("SubKeyType_comboBox.Items1"),
            resources.GetString("SubKeyType_comboBox.Items2"),
            resources.GetString("SubKeyType_comboBox.Items3")});
            resources.ApplyResources(this.SubKeyType_comboBox, "SubKeyType_comboBox");
            this.SubKeyType_comboBox.Name = "SubKeyType_comboBox";
            // 
            // SubKeyEC_comboBox
            // 
            this.SubKeyEC_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SubKeyEC_comboBox.FormattingEnabled = true;
            this.SubKeyEC_comboBox.Items.AddRange(new object[] {
            resources.GetString("SubKeyEC_comboBox.Items"),
            resources.GetString("SubKeyEC_comboBox.Items1"),
            resources.GetString("SubKeyEC_comboBox.Items2")});
            resources.ApplyResources(this.SubKeyEC_comboBox, "SubKeyEC_comboBox");
            this.SubKeyEC_comboBox.Name = "SubKeyEC_comboBox";
            // 
            // UserIds_checkedListBox
            // 
            this.UserIds_checkedListBox.FormattingEnabled = true;
            resources.ApplyResources(this.UserIds_checkedListBox, "UserIds_checkedListBox");
            this.UserIds_checkedListBox.Name = "UserIds_checkedListBox";
            // 
            // UserIds_textBox
            // 
            resources.ApplyResources(this.UserIds_textBox, "UserIds_textBox");
            this.UserIds_textBox.Name = "UserIds_textBox";
            // 
            // keyGenWorker
            // 
            this.keyGenWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.keyGenWorker_DoWork);
            this.keyGenWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.keyGenWorker_RunWorkerCompleted);
            // 
            // GenerateNewKeyForm
            // 
            this.AcceptButton = this.generate_button;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GenerateNewKeyForm";
            this.Load += new System.EventHandler(this.GenerateNewKeyForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
