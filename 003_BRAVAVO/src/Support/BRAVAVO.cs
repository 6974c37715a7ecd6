/*
 * Holds plain result objects for the Outlook add-in. DecryptionSummary gathers a verification
 * result, signer, operation name and per-attachment results and turns them into report text.
 * StatusMessage pairs a success flag with a message.
 */
using Support;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BRAVAVO.GUI;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.OL;
using Exception = System.Exception;


namespace Support
{
    class DecryptionSummary
    {
        DecryptionVerificationResult verification;

        string signer;
        string operation;

        /// <summary>
        /// May be null, in which case BuildReport adds no attachment section.
        /// </summary>
        List<AttachmentDecryptionResult> attachments;

        internal DecryptionVerificationResult Verification
        {
            get { return verification; }
            set { verification = value; }
        }

        internal string Signer
        {
            get { return signer; }
            set { signer = value; }
        }

        internal string Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        internal List<AttachmentDecryptionResult> Attachments
        {
            get { return attachments; }
            set { attachments = value; }
        }

        // Constructor
        internal DecryptionSummary(DecryptionVerificationResult verification, string signer, string operation, List<AttachmentDecryptionResult> attachments)
        {
            Verification = verification;
            Signer = signer;
            Operation = operation;
            Attachments = attachments;
        }

        /// <summary>
        /// Returns text that can be appended to the body of the email or sent with the report email
        /// </summary>
        internal string BuildReport
        {
            get
            {
                // No report is produced when there is no verification or its Verified value is
                // null, so callers must handle a null string.
                if (Verification == null) return null;
                if (Verification.Verified == null) return null;

                string report = StringResources.LocalizedText20() + Verification.Verified.ToString();
                // The null-conditional makes a missing SignatureInfo add nothing after the line
                // break, so the report then ends with a newline.
                report += Environment.NewLine + Verification.SignatureInfo?.ToString();

                // Attachment results
                if (Attachments != null)
                {
                    foreach (AttachmentDecryptionResult attachmentResult in Attachments)
                    {
                        // Each attachment's Report is appended as is, with no separator, so any
                        // line breaks must come from the attachment text itself.
                        report += (attachmentResult.Report);
                    }
                }

                return report;
            }
        }
    }
}

namespace Support
{
    class StatusMessage
    {
        bool success;
        string message;

        internal bool Success
        {
            get { return success; }
            set { success = value; }
        }

        internal string Message
        {
            get { return message; }
            set { message = value; }
        }

        internal StatusMessage(bool success, string message)
        {
            Success = success;
            Message = message;
        }
        /// <summary>
        /// Leaves Success false and Message null until the properties are set.
        /// </summary>
        internal StatusMessage()
        {
        }
    }
}
