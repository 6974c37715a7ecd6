using System;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Asks for a new User ID, e.g. "Name &lt;name@example.org&gt;". An empty entry is refused.
    /// </summary>
    public class AddUserIDDialog : Form
    {
        private TextBox userIdTextBox;

        public string UserID
        {
            get { return userIdTextBox.Text.Trim(); }
        }

        public AddUserIDDialog()
        {
            InitializeComponent();
        }

        public void Reset()
        {
            userIdTextBox.Clear();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (UserID.Length == 0)
            {
                MessageBox.Show(this, "Please enter a User ID.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label label = new Label() { Text = "User ID (Name <email address>):", AutoSize = true, Location = new System.Drawing.Point(12, 12) };
            this.userIdTextBox = new TextBox() { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(336, 20) };
            Button okButton = new Button() { Text = "OK", Location = new System.Drawing.Point(192, 66), Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            Button cancelButton = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(273, 66), Size = new System.Drawing.Size(75, 23), UseVisualStyleBackColor = true };
            okButton.Click += new EventHandler(this.OkButton_Click);
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(360, 101);
            this.Controls.AddRange(new Control[] { label, this.userIdTextBox, okButton, cancelButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add User ID";
        }
    }
}
