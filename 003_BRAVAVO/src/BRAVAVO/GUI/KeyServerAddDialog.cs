/*
 * Collects a key server address and a default flag in a modal dialog. The OK handler closes it
 * with OK only for a non-empty trimmed address; Cancel and Esc close it through the cancel
 * button's DialogResult. Callers read both properties after OK.
 */
using System;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Asks for a key server address and whether it becomes the default. An empty address is refused.
    /// </summary>
    public class KeyServerAddDialog : Form
    {
        private TextBox addressTextBox;
        private CheckBox defaultCheckBox;

        public string KeyServerAddress
        {
            // Trimmed, so an address of only spaces counts as empty.
            get { return addressTextBox.Text.Trim(); }
        }

        public bool Default
        {
            get { return defaultCheckBox.Checked; }
        }

        public KeyServerAddDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (KeyServerAddress.Length == 0)
            {
                MessageBox.Show(this, "Please enter the key server address.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label label = new Label() { Text = "Key server address (e.g. hkps://keys.example.org):", AutoSize = true, Location = new System.Drawing.Point(12, 12) };
            this.addressTextBox = new TextBox() { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(336, 20) };
            this.defaultCheckBox = new CheckBox() { Text = "Use as default key server", AutoSize = true, Location = new System.Drawing.Point(12, 60) };
            Button okButton = new Button() { Text = "OK", Location = new System.Drawing.Point(192, 90), Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            Button cancelButton = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(273, 90), Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            okButton.Click += new EventHandler(this.OkButton_Click);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(360, 125);
            this.Controls.AddRange(new Control[] { label, this.addressTextBox, this.defaultCheckBox, okButton, cancelButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Key Server";
        }
    }
}
