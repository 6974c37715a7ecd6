/*
 * Gathers first-key choices: which accounts, a passphrase and whether to upload the public key.
 * OnLoad fills the account list with every entry checked; the Create click validates and only then
 * fills SetupWizardParams and closes with OK. Later and Advanced close with Cancel and Retry
 * through their DialogResult, leaving SetupWizardParams null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BRAVAVO.Logic.OL;

namespace BRAVAVO.GUI
{
    public class SetupWizardParams
    {
        public string Passphrase { get; set; }
        public List<string> SelectedUserIds { get; set; }
        public bool UploadToKeyServer { get; set; }
    }

    /// <summary>
    /// First-use setup: picks accounts and a passphrase for a first key pair. OK returns the
    /// choices in SetupWizardParams; Retry asks for the full key generation dialog instead.
    /// </summary>
    public class SetupWizard : Form
    {
        private TableLayoutPanel table;
        private CheckedListBox accountsListBox;
        private TextBox passwordTextBox;
        private TextBox confirmTextBox;
        private CheckBox uploadCheckBox;

        public SetupWizardParams SetupWizardParams { get; private set; }

        public SetupWizard()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Cleared first so loading the form again does not duplicate accounts.
            accountsListBox.Items.Clear();
            foreach (string account in OutlookUtility.ListAccountsRDO())
                accountsListBox.Items.Add(account, true);
            base.OnLoad(e);
        }

        private void CreateButton_Click(object sender, EventArgs e)
        {
            string error = null;
            // Checks run in order and only the first failure is shown, so passphrases abc and abd
            // give the mismatch message, not the length one.
            if (accountsListBox.CheckedItems.Count <= 0)
                error = "At least one account needs to be selected!";
            else if (passwordTextBox.Text != confirmTextBox.Text)
                error = "Confirmation password does not match new password.";
            else if (passwordTextBox.Text.Length < 8)
                error = "Password is too weak.  Please choose a password that is at least eight characters.";
            if (error != null)
            {
                MessageBox.Show(this, error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            List<string> userIds = new List<string>();
            foreach (object item in accountsListBox.CheckedItems)
                userIds.Add(item.ToString());
            SetupWizardParams = new SetupWizardParams() { Passphrase = passwordTextBox.Text, SelectedUserIds = userIds, UploadToKeyServer = uploadCheckBox.Checked };
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Fills the two-column table in order: a label and its control share a row, and with no
        /// label the control spans both columns.
        /// </summary>
        private void AddRow(string label, Control control)
        {
            if (label != null)
                table.Controls.Add(new Label() { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Dock = DockStyle.Fill;
            table.Controls.Add(control);
            if (label == null)
                table.SetColumnSpan(control, 2);
        }

        private void InitializeComponent()
        {
            this.table = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            this.table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.accountsListBox = new CheckedListBox() { CheckOnClick = true, Height = 80 };
            this.passwordTextBox = new TextBox() { UseSystemPasswordChar = true };
            this.confirmTextBox = new TextBox() { UseSystemPasswordChar = true };
            this.uploadCheckBox = new CheckBox() { Text = "Upload my public key to the default key server", AutoSize = true };
            FlowLayoutPanel buttons = new FlowLayoutPanel() { FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            Button cancelButton = new Button() { Text = "Later", DialogResult = DialogResult.Cancel, UseVisualStyleBackColor = true };
            Button advancedButton = new Button() { Text = "Advanced...", DialogResult = DialogResult.Retry, UseVisualStyleBackColor = true };
            Button createButton = new Button() { Text = "Create key", UseVisualStyleBackColor = true };
            createButton.Click += new EventHandler(this.CreateButton_Click);
            buttons.Controls.AddRange(new Control[] { cancelButton, advancedButton, createButton });
            AddRow(null, new Label() { Text = "No key pair was found. Create one now to sign and decrypt your mail; others encrypt to you with its public key.", Height = 36 });
            AddRow("Accounts:", this.accountsListBox);
            AddRow("Passphrase:", this.passwordTextBox);
            AddRow("Confirm passphrase:", this.confirmTextBox);
            AddRow(null, this.uploadCheckBox);
            AddRow(null, buttons);
            this.AcceptButton = createButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(460, 270);
            this.Controls.Add(this.table);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Setup Wizard";
        }
    }
}
