/*
 * Shows the rules that matched a mail's recipients in a read-only grid and lets the user choose to
 * sign, encrypt, do both, send unsecured or cancel. Each button handler stores the choice in
 * RuleConflictDialogResult and sets the form's DialogResult: OK for a send choice and Cancel for
 * cancel. Callers should set AlwaysEncrypt and AlwaysSign before ConflictWithGlobalSettings,
 * because that setter builds its warning text from them. The RuleResult setter fills the grid and
 * shows the optional notification.
 */
using BRAVAVO.Logic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRAVAVO.GUI
{
    public class RuleConflictDialog : Form
    {
        #region Properties

        private bool _alwaysEncrypt;
        public bool AlwaysEncrypt
        {
            get { return _alwaysEncrypt; }
            set { _alwaysEncrypt = value; }
        }
        private bool _alwaysSign;
        public bool AlwaysSign
        {
            get { return _alwaysSign; }
            set { _alwaysSign = value; }
        }

        private bool _conflictWithGlobalSettings;
        public bool ConflictWithGlobalSettings
        {
            get { return _conflictWithGlobalSettings; }
            set
            {
                _conflictWithGlobalSettings = value;

                warningLabelGlobalSettings.Visible = value;
                // The nested conditional picks the wording. Both flags true gives "encrypt and
                // sign", only AlwaysEncrypt gives "encrypt", and every other case gives "sign".
                warningLabelGlobalSettings.Text = string.Format("Your global settings will " +
                    "automatically {0} every mail. The button provided below are will be ignored.",
                    AlwaysEncrypt && AlwaysSign ? "encrypt and sign" : AlwaysEncrypt ? "encrypt" : "sign");
            }
        }

        private RuleResult _ruleResult;
        public RuleResult RuleResult
        {
            get { return _ruleResult; }
            set
            {
                _ruleResult = value;

                List<object> ruleSettingsSource = new List<object>();
                // The foreach casts each matched setting to MatchedRuleSetting, so any other item
                // type throws InvalidCastException.
                foreach (MatchedRuleSetting ruleSettings in _ruleResult.MatchedRuleSettings)
                {
                    // These anonymous property names must match the grid columns' DataPropertyName
                    // values; renaming one on either side leaves that column empty.
                    ruleSettingsSource.Add(new { matchedDomainOrEmail = ruleSettings.DomainOrEmailAddress, addSignature = ruleSettings.Sign, addEncryption = ruleSettings.Encrypt, recipientEmail = ruleSettings.MatchedRecipientEmail });
                }

                this.ruleConflictSettingsView.DataSource = ruleSettingsSource;

                //Optional notification:
                label1.Visible = value.UserActionRequired;
            }
        }

        private RuleConflictDialogResult _ruleConflictDialogResult;
        public RuleConflictDialogResult RuleConflictDialogResult
        {
            get { return _ruleConflictDialogResult; }
            set { _ruleConflictDialogResult = value; }
        }

        #endregion

        public RuleConflictDialog()
        {
            InitializeComponent();                       
        }

        private void AddSignatureButton_Click(object sender, EventArgs e)
        {
            // Button.OnClick has already set the form's DialogResult to the button's designer
            // value, Cancel, before this handler runs; assigning OK here replaces it, so callers
            // see OK for a send choice.
            RuleConflictDialogResult = RuleConflictDialogResult.Sign;
            this.DialogResult = DialogResult.OK;
        }

        private void AddEncryptionButton_Click(object sender, EventArgs e)
        {
            RuleConflictDialogResult = RuleConflictDialogResult.Encrypt;
            this.DialogResult = DialogResult.OK;
        }

        private void AddSignatureAndEncryptionButton_Click(object sender, EventArgs e)
        {
            RuleConflictDialogResult = RuleConflictDialogResult.SignAndEncrypt;
            this.DialogResult = DialogResult.OK;
        }

        private void CancelSecureButton_Click(object sender, EventArgs e)
        {
            // Both results report cancellation, so callers can test either the WinForms
            // DialogResult or RuleConflictDialogResult.
            RuleConflictDialogResult = RuleConflictDialogResult.Cancel;
            this.DialogResult = DialogResult.Cancel;
        }

        private void SendUnencryptedButton_Click(object sender, EventArgs e)
        {
            RuleConflictDialogResult = RuleConflictDialogResult.SendUnsecured;
            this.DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button addSignatureButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView ruleConflictSettingsView;
        private System.Windows.Forms.Button addEncryptionButton;
        private System.Windows.Forms.Button addSignatureAndEncryptionButton;
        private System.Windows.Forms.Button sendUnencryptedButton;
        private System.Windows.Forms.Label warningLabelGlobalSettings;
        private System.Windows.Forms.DataGridViewTextBoxColumn MatchedRule;
        private System.Windows.Forms.DataGridViewTextBoxColumn MatchedRecipientEmail;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Sign;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Encrypt;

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
        /// Enter triggers sign-and-encrypt as the AcceptButton. Esc triggers cancelButton, whose
        /// Click handler runs CancelSecureButton_Click. All grid columns are read-only, so the grid
        /// only displays the matches.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RuleConflictDialog));
            this.addSignatureButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.ruleConflictSettingsView = new System.Windows.Forms.DataGridView();
            this.addEncryptionButton = new System.Windows.Forms.Button();
            this.addSignatureAndEncryptionButton = new System.Windows.Forms.Button();
            this.sendUnencryptedButton = new System.Windows.Forms.Button();
            this.warningLabelGlobalSettings = new System.Windows.Forms.Label();
            this.MatchedRule = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MatchedRecipientEmail = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Sign = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Encrypt = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.ruleConflictSettingsView)).BeginInit();
            this.SuspendLayout();
            // 
            // addSignatureButton
            // 
            resources.ApplyResources(this.addSignatureButton, "addSignatureButton");
            this.addSignatureButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.addSignatureButton.Name = "addSignatureButton";
            this.addSignatureButton.UseVisualStyleBackColor = true;
            this.addSignatureButton.Click += new System.EventHandler(this.AddSignatureButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelSecureButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ruleConflictSettingsView
            // 
            resources.ApplyResources(this.ruleConflictSettingsView, "ruleConflictSettingsView");
            this.ruleConflictSettingsView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ruleConflictSettingsView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.MatchedRule,
            this.MatchedRecipientEmail,
            this.Sign,
            this.Encrypt});
            this.ruleConflictSettingsView.Name = "ruleConflictSettingsView";
            // 
            // addEncryptionButton
            // 
            resources.ApplyResources(this.addEncryptionButton, "addEncryptionButton");
            this.addEncryptionButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.addEncryptionButton.Name = "addEncryptionButton";
            this.addEncryptionButton.UseVisualStyleBackColor = true;
            this.addEncryptionButton.Click += new System.EventHandler(this.AddEncryptionButton_Click);
            // 
            // addSignatureAndEncryptionButton
            // 
            resources.ApplyResources(this.addSignatureAndEncryptionButton, "addSignatureAndEncryptionButton");
            this.addSignatureAndEncryptionButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.addSignatureAndEncryptionButton.Name = "addSignatureAndEncryptionButton";
            this.addSignatureAndEncryptionButton.UseVisualStyleBackColor = true;
            this.addSignatureAndEncryptionButton.Click += new System.EventHandler(this.AddSignatureAndEncryptionButton_Click);
            // 
            // sendUnencryptedButton
            // 
            resources.ApplyResources(this.sendUnencryptedButton, "sendUnencryptedButton");
            this.sendUnencryptedButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.sendUnencryptedButton.Name = "sendUnencryptedButton";
            this.sendUnencryptedButton.UseVisualStyleBackColor = true;
            this.sendUnencryptedButton.Click += new System.EventHandler(this.SendUnencryptedButton_Click);
            // 
            // warningLabelGlobalSettings
            // 
            resources.ApplyResources(this.warningLabelGlobalSettings, "warningLabelGlobalSettings");
            this.warningLabelGlobalSettings.Name = "warningLabelGlobalSettings";
            // 
            // MatchedRule
            // 
            this.MatchedRule.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.MatchedRule.DataPropertyName = "matchedDomainOrEmail";
            this.MatchedRule.FillWeight = 40F;
            resources.ApplyResources(this.MatchedRule, "MatchedRule");
            this.MatchedRule.Name = "MatchedRule";
            this.MatchedRule.ReadOnly = true;
            // 
            // MatchedRecipientEmail
            // 
            this.MatchedRecipientEmail.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.MatchedRecipientEmail.DataPropertyName = "recipientEmail";
            this.MatchedRecipientEmail.FillWeight = 40F;
            resources.ApplyResources(this.MatchedRecipientEmail, "MatchedRecipientEmail");
            this.MatchedRecipientEmail.Name = "MatchedRecipientEmail";
            this.MatchedRecipientEmail.ReadOnly = true;
            // 
            // Sign
            // 
            this.Sign.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Sign.DataPropertyName = "addSignature";
            this.Sign.FillWeight = 10F;
            resources.ApplyResources(this.Sign, "Sign");
            this.Sign.Name = "Sign";
            this.Sign.ReadOnly = true;
            this.Sign.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Sign.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // Encrypt
            // 
            this.Encrypt.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Encrypt.DataPropertyName = "addEncryption";
            this.Encrypt.FillWeight = 10F;
            resources.ApplyResources(this.Encrypt, "Encrypt");
            this.Encrypt.Name = "Encrypt";
            this.Encrypt.ReadOnly = true;
            // 
            // RuleConflictDialog
            // 
            this.AcceptButton = this.addSignatureAndEncryptionButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ControlBox = false;
            this.Controls.Add(this.sendUnencryptedButton);
            this.Controls.Add(this.addSignatureAndEncryptionButton);
            this.Controls.Add(this.addEncryptionButton);
            this.Controls.Add(this.ruleConflictSettingsView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.addSignatureButton);
            this.Controls.Add(this.warningLabelGlobalSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RuleConflictDialog";
            ((System.ComponentModel.ISupportInitialize)(this.ruleConflictSettingsView)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
