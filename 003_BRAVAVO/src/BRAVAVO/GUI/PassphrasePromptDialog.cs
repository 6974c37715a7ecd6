/*
 * Modal dialog that asks for a passphrase and names the key and the operation it will be used for.
 * The Load handler decides whether the text box keeps the last passphrase. It keeps it only if
 * RememberPassphrase is on and OK was last pressed on this same instance within
 * RememberPassphraseMinutes. Because lastTimeOk lives in the instance, remembering works only when
 * the caller reuses the dialog object.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    public class PassphrasePromptDialog : Form
    {
        /// <summary>
        /// Starting at DateTime.MinValue makes the elapsed time at the first Load huge, so the
        /// passphrase field is always cleared the first time the dialog is shown.
        /// </summary>
        private DateTime lastTimeOk;

        public string PromptTitle
        {
            get { return Text; }
            set { Text = value; }
        }

        public string PromptLabel
        {
            get { return this.PromptLabelField.Text; }
            set { this.PromptLabelField.Text = value; }
        }
        public Logic.PGP.KeyInfo _keyInfo;
        public Logic.PGP.KeyInfo KeyInfo
        {
            get { return _keyInfo; }
            set { _keyInfo = value; AdaptInfoText(); }
        }

        private string _operation;
        public string Operation
        {
            get { return _operation; }
            set { _operation = value; AdaptInfoText(); }
        }

        /// <summary>
        /// This method reads both _keyInfo and _operation, so KeyInfo must be assigned before
        /// Operation; if it is not, _keyInfo is still null when the Operation setter calls here.
        /// </summary>
        private void AdaptInfoText()
        {
            this.InfoLabel.Text = "Using " + _keyInfo.KeyId + " (" + _keyInfo.UserId + ") to perform " + _operation + ".";
        }

        public string Passphrase
        {
            get { return this.PassphraseField.Text; }
            set { this.PassphraseField.Text = value; }
        }

        public PassphrasePromptDialog()
        {
            InitializeComponent();

            lastTimeOk = DateTime.MinValue;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The OK button's DialogResult closes the form, and this handler records the time that
            // the next Load compares against.
            lastTimeOk = DateTime.Now;
        }

        private void PassphrasePromptDialog_Load(object sender, EventArgs e)
        {
            if (!BRAVAVO.Options.Default.RememberPassphrase)
            {
                this.PassphraseField.Text = string.Empty;
            }

            // Example: with RememberPassphraseMinutes 5 and OK last pressed 7 minutes ago, 7 > 5
            // clears the field; after 3 minutes the previous passphrase stays filled in.
            if ((DateTime.Now - lastTimeOk).TotalMinutes >
                BRAVAVO.Options.Default.RememberPassphraseMinutes)
            {
                this.PassphraseField.Text = string.Empty;
            }
        }

        private void PassphrasePromptDialog_Shown(object sender, EventArgs e)
        {
            // Focus is set in Shown rather than Load because a control can take focus only once
            // the form is visible.
            this.PassphraseField.Focus();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox PassphraseField;
        private System.Windows.Forms.Label PromptLabelField;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label InfoLabel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// AcceptButton and CancelButton let Enter confirm and Esc cancel; ControlBox false removes
        /// the title-bar close button, so those two buttons are the ways to close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PassphrasePromptDialog));
            this.PassphraseField = new System.Windows.Forms.TextBox();
            this.PromptLabelField = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // PassphraseField
            // 
            resources.ApplyResources(this.PassphraseField, "PassphraseField");
            this.PassphraseField.Name = "PassphraseField";
            // 
            // PromptLabelField
            // 
            resources.ApplyResources(this.PromptLabelField, "PromptLabelField");
            this.PromptLabelField.Name = "PromptLabelField";
            // 
            // OkButton
            // 
            resources.ApplyResources(this.OkButton, "OkButton");
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Name = "OkButton";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.PromptLabelField);
            this.flowLayoutPanel1.Controls.Add(this.PassphraseField);
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.OkButton);
            this.panel1.Controls.Add(this.cancelButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // InfoLabel
            // 
            resources.ApplyResources(this.InfoLabel, "label1");
            this.InfoLabel.Name = "label1";
            // 
            // PassphrasePromptDialog
            // 
            this.AcceptButton = this.OkButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.InfoLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PassphrasePromptDialog";
            this.Load += new System.EventHandler(this.PassphrasePromptDialog_Load);
            this.Shown += new System.EventHandler(this.PassphrasePromptDialog_Shown);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
