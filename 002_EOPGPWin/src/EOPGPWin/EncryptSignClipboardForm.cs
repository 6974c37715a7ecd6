/*
 * Provides a form for signing and/or encrypting clipboard text, plus decrypting or verifying it.
 * The embedded parameter control holds the Sign and Encrypt choices and the chosen keys. Execute
 * checks the clipboard and recipients, calls the matching EncDecLogic clipboard method and, unless
 * a sign path reports failure, shows a success report. Decryption goes straight to EncDecLogic,
 * and its result is turned into a text report. Both kinds of report reuse one DecVerReportDialog
 * shown modally over this form.
 */
using System;

using System.Windows.Forms;
using System.Text;


using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using BRAVAVO.GUI;
using BRAVAVO.Logic.QLM;

namespace EOPGPWin
{
    using BRAVAVO.Logic.Localization;

    public class EncryptSignClipboardForm : BaseEncryptionSigningFormEx
    {
        /// <summary>
        /// Created once and reused for every report. PresentReport opens it only when it is not
        /// already visible.
        /// </summary>
        DecVerReportDialog _reportForm;
        EncDecLogic _encDecLogic;

        private System.ComponentModel.IContainer components = null;
        private EOPGPWin.UI.UserControlSignEncryptParams _userControlSignEncryptParams;
        private System.Windows.Forms.Panel panelButtonPanel;
        private System.Windows.Forms.Button buttonExecute;
        private System.Windows.Forms.Button buttonCancel;

        /// <summary>
        /// Preselects both actions before showing the form modelessly, so the user starts from
        /// sign-and-encrypt.
        /// </summary>
        public void EncryptAndSign()
        {
            _userControlSignEncryptParams.Sign = true;
            _userControlSignEncryptParams.Encrypt = true;
            base.Show();
        }

        public EncryptSignClipboardForm():base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            _reportForm = new DecVerReportDialog();
            _encDecLogic = new EncDecLogic();

            // Handling events:
            _encDecLogic.OnPassphraseRequired += new EventHandler<PassphraseRequiredEventArgs>(_encDecLogic_OnPassphraseRequired);
            _encDecLogic.FileAlreadyExists += new EventHandler<FileAlreadyExistsEventArgs>(_encDecLogic_FileAlreadyExists);
            _encDecLogic.FolderAlreadyExists += new EventHandler<FolderAlreadyExistsEventArgs>(_encDecLogic_FolderAlreadyExists);
            _encDecLogic.OnWrongPassphraseProvided += new EventHandler<WrongPassphraseProvidedEventArgs>(_encDecLogic_OnWrongPassphraseProvided);
        }

        public void RefreshKeyLists()
        {
            _userControlSignEncryptParams.RefreshKeyLists();
        }

        public void DecryptClipboard()
        {
            DecryptionVerificationResult dvr = _encDecLogic.DecryptClipboard();
            PresentDecVerResult(dvr);
        }

        /// <summary>
        /// Builds the report one line per condition. Example: signed-only text with Verified true
        /// and Decrypted null gets the signature line, but not the not-encrypted-or-signed line,
        /// because that line needs both flags to be other than true.
        /// </summary>
        private void PresentDecVerResult(DecryptionVerificationResult dvr)
        {
            StringBuilder sb = new StringBuilder();

            if (dvr.SignatureInfo != null)
                sb.AppendLine(string.Format(Resources.DecVerReport_VerifiedSignatureLine, dvr.SignatureInfo.UserID, dvr.SignatureInfo.KeyId, dvr.Verified));

            // Decrypted is nullable. Only an explicit true adds the decryption line.
            if ((dvr.Decrypted) != null && dvr.Decrypted == true)
                sb.AppendLine(Resources.DecVerReport_SuccessfulDecryption);

            if (dvr.Decrypted != true && dvr.Verified != true)
                sb.AppendLine(Resources.ClipVec_FlowHasNotBeenEncyphOrSigned);

            // The logic's own message is added only when the operation failed.
            if (!dvr.Success)
                sb.AppendLine(dvr.Message);

            PresentReport(sb.ToString(), Resources.DecVerReportRESULT);
        }

        private void userControlEncryptSignParams_Execute(object sender, EventArgs e)
        {
            // Checked first, so an empty clipboard never reaches EncDecLogic.
            if (string.IsNullOrEmpty(Clipboard.GetText()))
            {
                MessageBox.Show(this, Localization.ClipSec_EmptyClipboard, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Recipients are required only when encrypting; signing alone needs none.
            if (_userControlSignEncryptParams.Encrypt)
                if (_userControlSignEncryptParams.EncryptFor == null || _userControlSignEncryptParams.EncryptFor.Count <= 0)
                {
                    MessageBox.Show(this, Localization.ClipSec_MustSelectReceips, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            // Only the two sign paths can clear this through ref. EncryptClipboard leaves it true.
            bool encIsOk = true;
            if (_userControlSignEncryptParams.Sign && _userControlSignEncryptParams.Encrypt)
            {
                _encDecLogic.SignAndEncryptClipboard(_userControlSignEncryptParams.EncryptFor,
                    _userControlSignEncryptParams.SignAs.FilePath, ref encIsOk);
            }
            else if (_userControlSignEncryptParams.Encrypt)
            {
                _encDecLogic.EncryptClipboard(_userControlSignEncryptParams.EncryptFor);
            }
            else if (_userControlSignEncryptParams.Sign)
            {
                _encDecLogic.SignClipboard(_userControlSignEncryptParams.SignAs.FilePath, ref encIsOk);
            }
            else
            {
                MessageBox.Show(this, Localization.ClipSec_IntendedActionMustBeDet, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The form is hidden whichever of the three operations ran, before any success report.
            this.Hide();

            if (encIsOk)
            { // not printed if there was a failure
                PresentEncOk();
            }
        }

        private void PresentEncOk()
        {
            StringBuilder sb = new StringBuilder();

            // Example: Sign true and Encrypt false picks ClipSec_Sig, while both true picks
            // ClipSec_EncAndSig.
            string operation = _userControlSignEncryptParams.Sign && _userControlSignEncryptParams.Encrypt ?
                Localization.ClipSec_EncAndSig : _userControlSignEncryptParams.Sign ? Localization.ClipSec_Sig : Localization.ClipSec_Enc;
            sb.AppendLine(Localization.ClipSec_SuccessfulOperation + operation);

            PresentReport(sb.ToString(), Resources.ClipSec);
        }

        /// <summary>
        /// TopMost keeps the report above other windows. If the dialog is already open, only its
        /// text and title change.
        /// </summary>
        private void PresentReport(string report, string title)
        {
            _reportForm.Report = report;
            _reportForm.Title = title;
            _reportForm.TopMost = true;
            if (!_reportForm.Visible)
                _reportForm.ShowDialog(this);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this._userControlSignEncryptParams = new EOPGPWin.UI.UserControlSignEncryptParams();
            this.panelButtonPanel = new System.Windows.Forms.Panel();
            this.buttonExecute = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelButtonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _userControlSignEncryptParams
            // 
            this._userControlSignEncryptParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this._userControlSignEncryptParams.Encrypt = false;
            this._userControlSignEncryptParams.Location = new System.Drawing.Point(0, 0);
            this._userControlSignEncryptParams.Name = "_userControlSignEncryptParams";
            this._userControlSignEncryptParams.Sign = false;
            this._userControlSignEncryptParams.Size = new System.Drawing.Size(660, 243);
            this._userControlSignEncryptParams.TabIndex = 0;
            // 
            // panelButtonPanel
            // 
            this.panelButtonPanel.Controls.Add(this.buttonExecute);
            this.panelButtonPanel.Controls.Add(this.buttonCancel);
            this.panelButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtonPanel.Location = new System.Drawing.Point(0, 194);
            this.panelButtonPanel.Name = "panelButtonPanel";
            this.panelButtonPanel.Size = new System.Drawing.Size(660, 49);
            this.panelButtonPanel.TabIndex = 5;
            // 
            // buttonExecute
            // 
            this.buttonExecute.Location = new System.Drawing.Point(495, 16);
            this.buttonExecute.Name = "buttonExecute";
            this.buttonExecute.Size = new System.Drawing.Size(75, 23);
            this.buttonExecute.TabIndex = 2;
            this.buttonExecute.Text = "Execute";
            this.buttonExecute.UseVisualStyleBackColor = true;
            this.buttonExecute.Click += new System.EventHandler(this.userControlEncryptSignParams_Execute);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(576, 16);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // EncryptSignClipboardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(660, 243);
            this.Controls.Add(this.panelButtonPanel);
            this.Controls.Add(this._userControlSignEncryptParams);
            this.Name = "EncryptSignClipboardForm";
            this.Text = "QL KeyMap Encrypt/Sign Clipboard";
            this.panelButtonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
