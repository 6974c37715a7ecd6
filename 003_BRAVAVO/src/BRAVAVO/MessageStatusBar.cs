/*
 * Shows a status bar in an Outlook-hosted form summarising whether a message was decrypted or
 * verified, and opens a detail report on request. Assigning Result stores a DecryptionSummary and
 * calls RefreshUI. RefreshUI builds localized status text from the Verification flags, picks a
 * check or exclamation icon, and shows or hides the form. The Details button reads the same Result
 * and sends its text to ShowReport, which reuses one DecVerReportDialog created in the
 * constructor. Both methods walk the same Decrypted/Verified branches, so a change to one usually
 * needs the same change in the other.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Localization;
using BRAVAVO.Logic.OL;
using Support;
using BRAVAVO.GUI;
using AddinExpress;

namespace BRAVAVO
{
    /// <summary>
    /// Status bar for decrypted/verified MIME messages.
    /// </summary>
    public class MessageStatusBar : AddinExpress.OL.ADXOlForm
    {
        #region Private Variables
        
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox;
        private DecVerReportDialog reportDialog;
        private IContainer components;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Current summary. A null value makes RefreshUI hide the bar.
        /// </summary>
        private DecryptionSummary email;
        
        #endregion
        #region Properties

        /// <summary>
        /// The setter also redraws the bar, so assign the summary once it is complete. Changes made
        /// to the object afterwards are not shown until it is assigned again.
        /// </summary>
        internal DecryptionSummary Result { get { return email; } 
            set { 
                email = value;
                RefreshUI();
            }
        }
        

      
        #endregion
        #region Functions
        /// <summary>
        /// Set up the UI elements based on the data in the decryption result.
        /// </summary>
        private void RefreshUI()
        {
            DecryptionSummary email = this.email;
            StringBuilder promptStr = new StringBuilder();
            // goodStatus starts true, and any branch that finds a problem clears it. At the end it
            // selects the icon.
            bool goodStatus = true;

            // With no summary the bar is hidden, and the label and icon keep their previous
            // values.
            if (email == null)
            {
                Hide();
                return;
            }

            // When Decrypted has no value, only the signature result is reported. When it is true,
            // signature and integrity lines are added. When it is false, only the failure message
            // is shown.
            if (email.Verification.Decrypted.HasValue)
            {
                if (email.Verification.Decrypted.Value)
                {
                    if (email.Verification.Verified.HasValue)
                    {
                        if (email.Verification.Verified.Value)
                        {
                            promptStr.AppendLine(ResourceStrings.ValidSignatureFrom() +
                                email.Verification.SignatureInfo.UserID
                                + ResourceStrings.KeyID() + email.Verification.SignatureInfo.KeyId);
                        }
                        else
                        {
                            // For a bad signature, a null SignatureInfo shows the localized
                            // Unknown text for both the signer and the key.
                            string signer = email.Verification.SignatureInfo == null ? ResourceStrings.Unknown() : email.Verification.SignatureInfo.UserID;
                            string signerKey = email.Verification.SignatureInfo == null ? ResourceStrings.Unknown() : email.Verification.SignatureInfo.KeyId;
                            // The verifier's message sits between the InvalidSignature prefix and
                            // the closing quote, followed by the signer and the key ID.
                            promptStr.AppendLine(ResourceStrings.InvalidSignature() + email.Verification.Message + ResourceStrings.ClosingQuote() + signer + ResourceStrings.CheckingData() + signerKey);
                            goodStatus = false;
                        }
                    }
                    else
                    {
                        // A decrypted but unsigned message counts as not good, so the exclamation
                        // icon is shown.
                        promptStr.AppendLine(ResourceStrings.Unsigned());
                        goodStatus = false;
                    }
                    // The integrity result is reported for every decrypted message whatever the
                    // signature state: protected and failed, protected and passed, or not
                    // protected. Only the passed case leaves goodStatus unchanged.
                    if (email.Verification.IntegrityProtected && !email.Verification.IntegrityVerified)
                    {
                        promptStr.AppendLine(ResourceStrings.InvalidMDC());
                        goodStatus = false;
                    }
                    else if (email.Verification.IntegrityProtected)
                    {
                        promptStr.AppendLine(ResourceStrings.ValidMDC());
                    }
                    else
                    {
                        promptStr.AppendLine(ResourceStrings.NoMDC());
                        goodStatus = false;
                    }
                }
                else
                {
                    // Failed decryption shows only the failure text and message. Signature and
                    // integrity are not reported.
                    promptStr.AppendLine(StringResources.LocalizedText39() + email.Verification.Message);
                    goodStatus = false;
                }
            }
            else
            {
                // If neither Decrypted nor Verified has a value, nothing is appended. The label
                // ends up empty while the check icon is shown, because goodStatus stays true.
                if (email.Verification.Verified.HasValue)
                {
                    if (email.Verification.Verified.Value)
                    {
                        promptStr.AppendLine(ResourceStrings.ValidSignatureFrom() +
                            email.Verification.SignatureInfo.UserID
                            + ResourceStrings.KeyID() + email.Verification.SignatureInfo.KeyId);
                    }
                    else
                    {
                        string signer = email.Verification.SignatureInfo == null ? ResourceStrings.Unknown() : email.Verification.SignatureInfo.UserID;
                        string signerKey = email.Verification.SignatureInfo == null ? ResourceStrings.Unknown() : email.Verification.SignatureInfo.KeyId;
                        promptStr.AppendLine(ResourceStrings.InvalidSignature() + email.Verification.Message + ResourceStrings.ClosingQuote() + signer + ResourceStrings.CheckingData() + signerKey);
                        goodStatus = false;
                    }
                }
            }

         
            // Index 1 is the image keyed check.ico and index 0 is exclamation.ico, as set in
            // InitializeComponent. Reordering the image list would swap the icons.
            pictureBox.Image = goodStatus ? imageList1.Images[1] : imageList1.Images[0];
            label1.Text = promptStr.ToString();

            // The bar is shown for every non-null summary, including the empty-text case above.
            Visible = true;
        }
        /// <summary>
        /// Displays the DecVerReportDialog with the content set to report
        /// </summary>
        /// <param name="report">Text of the report to display</param>
        private void ShowReport(string report, string title)
        {
            // One dialog instance is reused, so each call replaces the previous report text and
            // title. A dialog closed with its owner is made anew.
            if (reportDialog.IsDisposed)
                reportDialog = new DecVerReportDialog();
            reportDialog.Report = report;
            reportDialog.Title = title;
            reportDialog.TopMost = true;
            // Passing this as owner keeps the dialog tied to the status bar window. TopMost keeps
            // it in front of the Outlook window. If it is already visible, only its text and title
            // change.
            if (!reportDialog.Visible)
                reportDialog.Show(this);
        }
        #endregion
        #region Constructor and designer code
        public MessageStatusBar()
        {
            InitializeComponent();
            // The report dialog is created here and reused for the Details clicks.
            reportDialog = new DecVerReportDialog();
            // Starts hidden until a summary is assigned to Result.
            this.Visible = false;
        }
        /// <summary>
        /// Handles clicking of the Details button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            // Result is not null-checked here. The button lives on the bar, which RefreshUI hides
            // when Result is null.
            var mo = Result;
            // Same branch order as RefreshUI. Valid signatures get BuildReport under the long
            // valid-signature title, and every other report uses the security prompt title.
            if (mo.Verification.Decrypted.HasValue)
            {
                if (mo.Verification.Decrypted.Value)
                {
                    if (mo.Verification.Verified.HasValue)
                    {
                        if (mo.Verification.Verified.Value)
                        {
                            ShowReport(mo.BuildReport, ResourceStrings.ValidSignatureLong());
                        }
                        else
                        {
                            // For an invalid signature, the verifier's message comes before the
                            // report, joined by the resource separator.
                            ShowReport(mo.Verification.Message + ResourceStrings.Separator() + mo.BuildReport, ResourceStrings.SecurityPrompt());
                        }
                    }
                    else
                    {
                        // Unsigned but decrypted: a fixed localized text is shown instead of
                        // BuildReport.
                        ShowReport(StringResources.LocalizedText94(), ResourceStrings.SecurityPrompt());
                    }
                }
                else
                {
                    ShowReport(StringResources.LocalizedText39() + mo.Verification.Message, ResourceStrings.SecurityPrompt());
                }
            }
            else
            {
                // With neither a decryption nor a signature result, no report is shown and the
                // click does nothing.
                if (mo.Verification.Verified.HasValue)
                {
                    if (mo.Verification.Verified.Value)
                    {
                        ShowReport(mo.BuildReport, ResourceStrings.ValidSignatureLong());
                    }
                    else
                    {
                        ShowReport(mo.Verification.Message + ResourceStrings.Separator() + mo.BuildReport, ResourceStrings.SecurityPrompt());
                    }
                }
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns imageList1, which was passed to its constructor. The child controls
            // are disposed through the form by base.Dispose.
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageStatusBar));
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pictureBox
            // 
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "exclamation.ico");
            this.imageList1.Images.SetKeyName(1, "check.ico");
            // 
            // button1
            // 
            this.button1.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pictureBox);
            this.panel1.Controls.Add(this.button1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // MessageStatusBar
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Name = "MessageStatusBar";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }

}
