/*
 * Detects PGP-protected Outlook mail, decrypts or verifies it through MessageDecryptor, and builds
 * a plain MailItem that shows the result. GetEncryptedMessageInfo sorts a message into either a
 * PGP attachment (saved into this instance's temp directory) or armored body text, and the decrypt
 * and verify methods turn that info into a MessageDecryptionResult. Keys come from
 * GetDecryptionKey and GetSenderDecryptionKey, and the decryptor asks for passphrases and
 * verification keys through events handled here. createMailItemToDisplay writes the outcome into a
 * new item in the add-in's "temp" store folder and exposes it as PlainItem. Every file written
 * lands in the temp directory created by the constructor, and Dispose deletes that directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRAVAVO.Logic.OL;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Redemption;
using Microsoft.Office.Interop.Outlook;
using BRAVAVO.Logic.Export;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Exception = System.Exception;
using log4net;
using MimeKit.Encodings;
using MimeKit.Tnef;
using MimeKit;
using Attachments = Microsoft.Office.Interop.Outlook.Attachments;
using Tuple = System.Tuple;

namespace BRAVAVO.Logic.PGP
{
    /// <summary>
    /// Owns a per-instance temp directory and one MessageDecryptor. Dispose it only after every
    /// path returned in a result is no longer needed, because disposal deletes those files.
    /// </summary>
    public class EncryptedMessageHelper : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (EncryptedMessageHelper));

        #region Fields

        /// <summary>
        /// Shares the verification-key handler with _decryptor, so detached signatures look up
        /// public keys the same way.
        /// </summary>
        private DetachedSignatureProcessorEx _detachedSignatureProcessorEx;
        /// <summary>
        /// Single decryptor reused for the body and every attachment, with passphrase and key
        /// events wired in the constructor.
        /// </summary>
        private MessageDecryptor _decryptor;
        /// <summary>
        /// Directory that receives saved attachments, ".dec" outputs and decrypted attachment
        /// files. Dispose deletes it recursively.
        /// </summary>
        private string tempDirectoryPath;
        /// <summary>
        /// Holds the generated display item after createMailItemToDisplay returns, so it outlives
        /// that call.
        /// </summary>
        private RDOMail _mailToDestroy;

        #endregion Fields

        #region Properties

        public event EventHandler<EncryptedMessageProcessedEventArgs> MessageProcessed;

        /// <summary>
        /// Outlook view of the display item, set by createMailItemToDisplay through an EntryID
        /// lookup.
        /// </summary>
        private MailItem _plainItem;

        public MailItem PlainItem
        {
            get { return _plainItem; }
            set { _plainItem = value; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Takes a temp file name from FileSystemUtility and creates a directory at that path, then
        /// wires the decryptor events before any decryption can run.
        /// </summary>
        public EncryptedMessageHelper()
        {
            tempDirectoryPath = FileSystemUtility.GetTempFileName(null);
            DirectoryInfo tempDirectoryInfo = new DirectoryInfo(tempDirectoryPath);
            tempDirectoryInfo.Create();
            _decryptor = new MessageDecryptor();
            _decryptor.OnSignatureVerificationKeyRequired += DecryptorOnOnSignatureVerificationKeyRequired;
            _decryptor.OnPassphraseRequired += DecryptorOnPassphraseRequired;
            _detachedSignatureProcessorEx = new DetachedSignatureProcessorEx();
            _detachedSignatureProcessorEx.OnSignatureVerificationKeyRequired +=
                DecryptorOnOnSignatureVerificationKeyRequired;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Reads the text part as ASCII and gathers every header line starting "subject: "
        /// (case-insensitive) plus its folded continuation lines. Each piece is decoded separately
        /// and the results are joined. replaceSubject tells the caller whether any subject was
        /// found. If several Subject lines appear, all of them are joined.
        /// </summary>
        private string ProcessProtectedSubject(MimeEntity mimeEntity, ref bool replaceSubject)
        {
            StringReader sr = new StringReader((mimeEntity as TextPart).GetText(Encoding.ASCII));
            List<string> lines = new List<string>();
            string line;
            bool found = false;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.ToLower().StartsWith("subject: "))
                {
                    // Keeps the text after the first ": ", so "Subject: Re: hello" yields "Re:
                    // hello" because the first ": " sits at index 7 and the substring starts at 9.
                    lines.Add(line.Substring(line.IndexOf(": ") + 2));
                    found = true;
                }
                // Only a folded line, which starts with white space, continues the subject.
                else if (found && (line.StartsWith(" ") || line.StartsWith("\t")))
                {
                    lines.Add(line);
                }
                else
                {
                    // Any other line ends the current subject. A later "Subject: " line starts
                    // collecting again.
                    found = false;
                }
            }
            StringBuilder sbSubject = new StringBuilder();
            foreach (string s in lines)
            {
                sbSubject.Append(processEncodedSubjectPart(s));
            }
            replaceSubject = lines.Count > 0;

            return sbSubject.ToString();
        }

        /// <summary>
        /// Matches the first "=?charset?encoding?text?" group in the part. Only that first encoded
        /// word is decoded, and its text replaces the whole part.
        /// </summary>
        private string processEncodedSubjectPart(string part)
        {
            Regex regex = new Regex(@"=\?(?<charset>[^?]*)\?(?<encoding>[^?]*)\?(?<subject_encoded>[^?]*)\?");
            Match match = regex.Match(part);
            // A part that is no encoded word is plain text and is kept as it is.
            string subjectDecrypted = part;

            if (match.Success)
            {
                string charSet = match.Groups["charset"].Value;
                string encoding = match.Groups["encoding"].Value;
                string subjectEncodedContent = match.Groups["subject_encoded"].Value;

                // Encoding letters are compared without case, so "b" and "B" both mean base64.
                // Encoding.GetEncoding throws for a charset name it does not know.
                if (encoding.ToUpper() == "B") //base64 encoding
                {
                    byte[] data = Convert.FromBase64String(subjectEncodedContent);
                    subjectDecrypted = Encoding.GetEncoding(charSet).GetString(data);
                }
                else if (encoding.ToUpper() == "Q") //Quoted printable
                {
                    byte[] buffer = Encoding.ASCII.GetBytes(subjectEncodedContent);
                    // The buffer is twice the input length, more than decoded quoted-printable
                    // output can need. The unused tail stays zero, and TrimEnd below removes the
                    // NUL characters it decodes to. Example: "caf=E9" in ISO-8859-1 gives the
                    // bytes of "café" followed by zeros, and the zeros are trimmed.
                    byte[] tmpBuff = new byte[buffer.Length * 2];
                    QuotedPrintableDecoder quotedDecoder = new QuotedPrintableDecoder();
                    quotedDecoder.Decode(buffer, 0, buffer.Length, tmpBuff);
                    subjectDecrypted = Encoding.GetEncoding(charSet).GetString(tmpBuff).TrimEnd('\0');
                }
            }
            return subjectDecrypted;
        }

        /// <summary>
        /// Finds a boundary="..." parameter that is followed by a semicolon and returns the text
        /// between the first two "\r\n--boundary\r\n" lines of the input. With boundary="b1" the
        /// delimiter is "\r\n--b1\r\n". Without a boundary parameter it returns an empty string.
        /// </summary>
        public string extractSignedPart(string subject)
        {
            string signedPart = string.Empty;
            Regex boundaryDelimeterRegex = new Regex("boundary=\"(?<boundary>[^\"]*)\";");
            Match boundaryDelimeterMatch = boundaryDelimeterRegex.Match(subject);

            if (boundaryDelimeterMatch.Success)
            {
                string boundaryDelimeter = "\r\n--" + boundaryDelimeterMatch.Groups["boundary"].Value + "\r\n";
                int startOfContent = subject.IndexOf(boundaryDelimeter);
                subject = subject.Substring(startOfContent + boundaryDelimeter.Length);
                int endOfFileContent = subject.IndexOf(boundaryDelimeter);
                signedPart = subject.Substring(0, endOfFileContent);
            }
            return signedPart;
        }

        /// <summary>
        /// Checks the attachments first and the body second. A multipart/encrypted Content-Type
        /// header or a PGP-named attachment yields a MultipartAtt info pointing at the saved file.
        /// Armored PGP text at the start of the body yields an Inline info. Any other message
        /// returns null. Attachment COM objects are released in the loops and again in finally.
        /// </summary>
        public EncryptedMessageInfo GetEncryptedMessageInfo(MailItem mailItem)
        {
            Attachments attachments = null;
            Attachment attachment = null;
            string pgpEncryptedFilePath = null;
            DirectoryInfo tempDirectoryInfo = new DirectoryInfo(tempDirectoryPath);

            try
            {
                string emailHeaderContentType = OutlookUtility.GetOriginalHeaderContentType(mailItem);
                
                // Different MUAs some times decide to leave out the MultipartEncrypted header, so we make sure we have the necessary structure
                bool pgpInEnclosure = false;
                               
                attachments = mailItem.Attachments;

                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= attachments.Count; i++)
                {
                    attachment = attachments[i];
                    // Three file-name patterns mark a PGP enclosure: a ".eml.pgp" suffix, or
                    // "encrypted.asc" or "message.pgp" anywhere in the name, all compared in lower
                    // case.
                    if (attachment.FileName.ToLower().EndsWith(".eml.pgp") ||
                        attachment.FileName.ToLower().Contains("encrypted.asc") ||
                        attachment.FileName.ToLower().Contains("message.pgp"))
                    {
                        pgpInEnclosure = true;
                    }
                                        

                    // Releases each attachment at once so COM references do not build up across
                    // the loop.
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }

                if ((emailHeaderContentType != null && emailHeaderContentType.ToLower().StartsWith("multipart/encrypted"))
                    || pgpInEnclosure)
                {
                    if (emailHeaderContentType != null)
                    {
                        Regex regex = new Regex(
                            @"(?<contentType>[^;]*);\sprotocol=""(?<protocol>[^""]*)"";\sboundary=""(?<boundary>[^""]*)"";\scharset=""(?<charset>[^""]*)""");
                        Match match = regex.Match(emailHeaderContentType.ToLower());
                        string contentType = match.Groups["contentType"].Value;
                        string protocol = match.Groups["protocol"].Value;
                        string boundary = match.Groups["boundary"].Value;
                        string charSet = match.Groups["charset"].Value;
                    }
                    // Saves only the first attachment ending in .pgp or .asc. The break leaves
                    // that attachment referenced, and finally releases it.
                    for (int i = 1; i <= attachments.Count; i++)
                    {
                        attachment = attachments[i];
                        string ext = Path.GetExtension(attachment.FileName);
                        if (ext.ToLower() == ".pgp" || ext.ToLower() == ".asc")
                        {
                            pgpEncryptedFilePath = Path.Combine(tempDirectoryPath, attachment.FileName);
                            // Recreates the temp directory in case it was removed after the
                            // constructor ran.
                            if (!tempDirectoryInfo.Exists)
                            {
                                tempDirectoryInfo.Create();
                            }
                            attachment.SaveAsFile(pgpEncryptedFilePath);
                            break;
                        }
                        Marshal.ReleaseComObject(attachment);
                        attachment = null;
                    }
                    // If no .pgp or .asc attachment exists, the returned info carries a null path.
                    return new EncryptedMessageInfo(EncMsgTransport.MultipartAtt, true, true, pgpEncryptedFilePath);

                }
                else
                {
                    // Markers are searched in an upper-cased copy, but text is cut from the
                    // original Body at the same indices, so the armored data keeps its case.
                    string body = mailItem.Body == null ? string.Empty : mailItem.Body.ToUpper();
                    string startString = "-----BEGIN PGP MESSAGE-----";
                    string endString = "-----END PGP MESSAGE-----";
                    string startStringSigned = "-----BEGIN PGP SIGNED MESSAGE-----";
                    string endStringSigned = "-----END PGP SIGNATURE-----";
                    bool isClearsigned = false;
                    // A line made of a single space in the body sets isClearsigned, which turns on
                    // the blank-line rewriting below.
                    if (mailItem.Body != null && mailItem.Body.IndexOf("\r\n \r\n") >= 0)
                    {
                        isClearsigned = true;
                    }
                    //BODY FOUND
                    if (body.Trim().StartsWith(startString))
                    {
                        int start = body.IndexOf(startString);
                        int end = body.IndexOf(endString);
                        // Cuts from the BEGIN marker through the end of the first END marker. With
                        // start 0 and end 100 the length is 100 - 0 + 25 = 125, since the END
                        // marker has 25 characters.
                        string encryptedMessage = mailItem.Body.Substring(start, end - start + endString.Length);
                        if (isClearsigned)
                        {
                            // The order matters: blank lines are collapsed first, and only then do
                            // space-only lines become blank lines. "a\r\n\r\nb" becomes "a\r\nb",
                            // and "a\r\n \r\nb" becomes "a\r\n\r\nb". Reversing the steps would
                            // collapse the new blank lines as well.
                            encryptedMessage = encryptedMessage.Replace("\r\n\r\n", "\r\n");
                            encryptedMessage = encryptedMessage.Replace("\r\n \r\n", "\r\n\r\n");
                        }
                        return new EncryptedMessageInfo(EncMsgTransport.Inline, encryptedMessage, true, true, isClearsigned);
                    }
                    if (body.Trim().StartsWith(startStringSigned))
                    {
                        // LastIndexOf takes everything up to the last signature end marker, so the
                        // signed text and its whole signature block stay together.
                        string encryptedMessage = mailItem.Body.Substring(body.IndexOf(startStringSigned),
                            body.LastIndexOf(endStringSigned) - body.IndexOf(startStringSigned) +
                            endStringSigned.Length);
                        if (isClearsigned)
                        {
                            encryptedMessage = encryptedMessage.Replace("\r\n\r\n", "\r\n");
                            encryptedMessage = encryptedMessage.Replace("\r\n \r\n", "\r\n\r\n");
                        }
                        // Differs from the encrypted inline case only in its third argument, which
                        // is false here.
                        return new EncryptedMessageInfo(EncMsgTransport.Inline, encryptedMessage, false, true, isClearsigned);
                    }
                    // Neither marker begins the trimmed body, so the message is not treated as
                    // PGP.
                    return null;
                }
            }
            finally
            {
                // Releases whichever attachment a loop still held, for example the one kept by the
                // break above.
                if (attachment != null)
                {
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }
                if (attachments != null)
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
        }


        /// <summary>
        /// Picks the keys first. An item with a null EntryID uses keys matched by sender address;
        /// any other item uses recipient and sender private keys. It then decrypts the saved
        /// attachment into the same path plus ".dec" and returns that path in the result. The file
        /// name read from the PGP data is discarded.
        /// </summary>
        private MessageDecryptionResult DecryptMultipartAttMessage(MailItem mailItem, string tempAttachmentPath)
        {
            string original = tempAttachmentPath;
            string outputTemp = original + ".dec";
            List<KeyInfo> decryptionKeyInfo = new List<KeyInfo>();
            if (mailItem.EntryID == null)
            {
                if (!GetSenderDecryptionKey(mailItem, ref decryptionKeyInfo))
                {
                    // When no key is found, the result carries only the missing-private-key
                    // message, with no output path, text or attachments.
                    return (new MessageDecryptionResult(
                        new DecryptionVerificationResult(false, null, BRAVAVO.Res.Messages.msg_err_priv_key_for_open_not_found, null, false,
                            false, false), null, null, null));
                }
            }
            else if (!GetDecryptionKey(mailItem, ref decryptionKeyInfo))
            {
                return (new MessageDecryptionResult(
                    new DecryptionVerificationResult(false, null, BRAVAVO.Res.Messages.msg_err_priv_key_for_open_not_found, null, false, false,
                        false), null, null, null));
            }
            DecryptionVerificationResult result = null;
            // Both files are opened with FileShare.None, so nothing else can touch them during
            // decryption.
            using (FileStream fsInput = new FileStream(tempAttachmentPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (FileStream fsOutput = new FileStream(outputTemp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    string fileName;
                    result = _decryptor.Decrypt(fsInput, decryptionKeyInfo, fsOutput, out fileName);
                    fsOutput.Close();
                }
                fsInput.Close();
            }
            return new MessageDecryptionResult(result, outputTemp, null, null);
        }

        /// <summary>
        /// Decrypts the armored body in memory and decodes the output as UTF-8 text. It tries
        /// recipient and sender keys first and falls back to keys matched by sender address. Only
        /// when the decryptor reports that a passphrase was provided does it also decrypt every
        /// .pgp attachment into the temp directory, returning one result per attachment.
        /// </summary>
        private MessageDecryptionResult DecryptInlineMessage(MailItem mailItem, EncryptedMessageInfo encInf)
        {
            Attachments attachments = null;
            Attachment attachment = null;
            try
            {
                byte[] encodedMessage = Encoding.UTF8.GetBytes(encInf.PGPInlinePart);
                List<KeyInfo> decryptionKeyInfo = new List<KeyInfo>();

                bool isKeyFound = GetDecryptionKey(mailItem, ref decryptionKeyInfo);
                Log.DebugFormat("Result of GetDecryptionKey is {0}.",isKeyFound);
                if (!isKeyFound)
                {
                    Log.DebugFormat("Result of GetDecryptionKey is false. Getting senders key.");
                    isKeyFound = GetSenderDecryptionKey(mailItem, ref decryptionKeyInfo);
                    Log.DebugFormat("Result of GetSenderDecryptionKey is {0}.", isKeyFound);
                }
                if (!isKeyFound)
                {
                    Log.DebugFormat("Result of GetSenderDecryptionKey is false. Returning priv key not found.");
                    return new MessageDecryptionResult(
                        new DecryptionVerificationResult(false, null, BRAVAVO.Res.Messages.msg_err_priv_key_for_open_not_found, null, false,
                            false, false), null, null, null);
                }
                Log.DebugFormat("Decryption key is found.");
                MemoryStream msInput = new MemoryStream();
                msInput.Write(encodedMessage, 0, encodedMessage.Length);
                msInput.Position = 0;
                MemoryStream msOutput = new MemoryStream();
                DecryptionVerificationResult result = null;
                string decryptedFileName = null;
                result = _decryptor.Decrypt(msInput, decryptionKeyInfo, msOutput, out decryptedFileName);

                string plainText = System.Text.Encoding.UTF8.GetString(msOutput.ToArray());

                // Attachments are left untouched unless a passphrase was provided for the body,
                // and in that case the attachment list in the result is null.
                if (result.PassphraseProvided)
                {
                    attachments = mailItem.Attachments;
                    List<AttachmentDecryptionResult> attachmentDecryptionResults = null;
                    // The result list exists only when the item has attachments. With none, the
                    // loop below does not run and the list stays null.
                    if (attachments != null && attachments.Count > 0)
                    {
                        attachmentDecryptionResults = new List<AttachmentDecryptionResult>();
                    }
                    for (int i = 1; i <= attachments.Count; i++)
                    {
                        attachment = attachments[i];
                        string ext = Path.GetExtension(attachment.FileName).ToLower();
                        string fileName=null;
                        if (ext == ".pgp")
                        {
                            string attachmentTempName = Path.Combine(tempDirectoryPath, attachment.FileName);
                            // The output name is the lower-cased file name with ".pgp" removed, so
                            // "Report.PDF.pgp" becomes "report.pdf".
                            string attachmentTempDec =
                                Path.Combine(tempDirectoryPath, attachment.FileName.ToLower().Replace(".pgp", string.Empty));
                            attachment.SaveAsFile(attachmentTempName);
                            DecryptionVerificationResult res = null;

                            using (Stream input = new FileStream(attachmentTempName, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                using (Stream output = new FileStream(attachmentTempDec, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    res = _decryptor.Decrypt(input, decryptionKeyInfo, output, out fileName);
                                    output.Close();
                                }
                                // When the PGP data names a file, the output is renamed to that
                                // name's leaf inside the same temp directory. FileInfo.MoveTo
                                // throws if a file with that name already exists there.
                                string literalFileName = GetLeafFileName(fileName);
                                if (!string.IsNullOrWhiteSpace(literalFileName))
                                {
                                    FileInfo fi = new FileInfo(attachmentTempDec);
                                    string newAttachmentPath = Path.Combine(Path.GetDirectoryName(attachmentTempDec), literalFileName);
                                    fi.MoveTo(newAttachmentPath);
                                    attachmentTempDec = newAttachmentPath;
                                }
                                input.Close();
                            }
                            // Records the final path, renamed or not, and the encrypted copy is
                            // deleted just after.
                            attachmentDecryptionResults.Add(new AttachmentDecryptionResult(res, attachmentTempDec));
                            FileInfo f = new FileInfo(attachmentTempName);
                            if (f.Exists)
                            {
                                f.Delete();
                            }
                        }
                        Marshal.ReleaseComObject(attachment);
                        attachment = null;
                    }
                    return new MessageDecryptionResult(result, null, plainText, attachmentDecryptionResults);
                }
                return new MessageDecryptionResult(result, null, plainText, null);
            }
            finally
            {
                if (attachment != null)
                {
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }

                if (attachments != null)
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
        }

        /// <summary>
        /// Returns only the last path segment of a name, or null when that segment is empty or made
        /// only of dots. "..\\dir\\x.txt" gives "x.txt", while ".." and "   " give null. Decrypted
        /// files therefore cannot be placed outside the temp directory.
        /// </summary>
        private static string GetLeafFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            string leaf = Path.GetFileName(name.Trim());
            if (string.IsNullOrWhiteSpace(leaf) || leaf.Trim('.').Length == 0)
            {
                return null;
            }
            return leaf;
        }

        /// <summary>
        /// Verifies the clear-signed body with VerifyFile and then checks each attachment against a
        /// detached signature. All attachments are saved to the temp directory before pairing, so
        /// attachment order does not matter. A content file "a.pdf" is paired with "a.pdf.sig" in
        /// the same directory.
        /// </summary>
        private MessageDecryptionResult VerifyInlineMessage(MailItem mailItem, EncryptedMessageInfo encInfo)
        {
            Attachments attachments = null;
            Attachment attachment = null;
            try
            {
                MemoryStream inputSignedText = new MemoryStream();
                MemoryStream msOutput = new MemoryStream();
                byte[] encodedMessage = Encoding.UTF8.GetBytes(encInfo.PGPInlinePart);
                inputSignedText.Write(encodedMessage, 0, encodedMessage.Length);
                inputSignedText.Position = 0;
                SignatureInfo signatureInfo;
                string fileName;

                bool success = _decryptor.VerifyFile(inputSignedText, msOutput, out signatureInfo, out fileName);

                attachments = mailItem.Attachments;


                List<string> contentFileNames = new List<string>();

                for (int i = 1; i <= attachments.Count; i++)
                {
                    attachment = attachments[i];
                    string attachmentTemp = Path.Combine(tempDirectoryPath, attachment.FileName);
                    attachment.SaveAsFile(attachmentTemp);
                    string ext = Path.GetExtension(attachmentTemp).ToLower();
                    // .sig files are saved but not reported on their own; they exist only to be
                    // paired with content files.
                    if (ext != ".sig")
                    {
                        contentFileNames.Add(attachmentTemp);
                    }
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }

                //process signature for each attachment to conclude oveerall validity
                List<AttachmentDecryptionResult> attachmentVerificationResults = null;
                // The list stays null when every attachment is a .sig file or there are none, and
                // the foreach then does nothing.
                if (contentFileNames != null && contentFileNames.Count > 0)
                {
                    attachmentVerificationResults = new List<AttachmentDecryptionResult>();
                }
                foreach (string contentfileName in contentFileNames)
                {
                    // An attachment without its detached signature file is reported as not verified.
                    if (!File.Exists(contentfileName + ".sig"))
                    {
                        // A content file with no matching .sig gets a failed result carrying the
                        // verification-failed message.
                        attachmentVerificationResults.Add(new AttachmentDecryptionResult(new DecryptionVerificationResult(null, false, BRAVAVO.Res.Messages.msg_err_sig_ver_failed, null, false, false, false), contentfileName));
                        continue;
                    }
                    using (Stream inputSign = new FileStream(contentfileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        using (Stream inputSignature = new FileStream(contentfileName + ".sig", FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            SignatureInfo attSigInf;
                            string fName = null;
                            // fName is passed in as null and may be filled by the processor. Its
                            // value becomes the third argument of the attachment's result.
                            bool attSuccess = _decryptor.VerifyDetachedSignature(inputSign, inputSignature, out attSigInf, ref fName);
                            attachmentVerificationResults.Add(new AttachmentDecryptionResult(new DecryptionVerificationResult(null, attSuccess, fName, attSigInf, false, false, false), contentfileName));
                            continue;
                        }
                    }
                }

                string plainText = System.Text.Encoding.UTF8.GetString(msOutput.ToArray());
                // The body's verification outcome and the per-attachment results are returned
                // together, with the signed text decoded as UTF-8.
                return new MessageDecryptionResult(new DecryptionVerificationResult(null, success, fileName, signatureInfo, false, false, false), null, plainText, attachmentVerificationResults);
            }
            finally
            {
                if (attachment != null)
                {
                    Marshal.ReleaseComObject(attachment);
                    attachment = null;
                }

                if (attachments != null)
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
        }

        /// <summary>
        /// Appends every key from GetExistingKeyrings(false, true) whose user ID contains the
        /// sender address anywhere, ignoring case, and reports whether at least one matched.
        /// Entries already in the list are kept.
        /// </summary>
        private bool GetSenderDecryptionKey(MailItem mi, ref List<KeyInfo> keyInfos)
        {
            string addr = mi.SenderEmailAddress;
            List<KeyInfo> found = Utility.GetExistingKeyrings(false, true)
                .Where(x => x.UserId.ToLower().Contains(addr.ToLower())).ToList();
            if (found != null)
            {
                keyInfos.AddRange(found);
            }
            return (found != null && found.Count > 0);
        }

        /// <summary>
        /// Appends recipient private keys and then the sender's private keys to the list. It
        /// returns true when the list is non-empty afterwards, and that count includes anything the
        /// caller had already put in.
        /// </summary>
        private bool GetDecryptionKey(MailItem mailItem, ref List<KeyInfo> keyInfos)
        {
            RDOSession session = null;
            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                List<string> recipEmailAddresses;
                List<KeyInfo> recipientPrivateKeys = Utility.GetRecipientPrivateKeys(mailItem, out recipEmailAddresses, true);
                if (recipientPrivateKeys != null)
                {
                    keyInfos.AddRange(recipientPrivateKeys);
                }
                Log.DebugFormat("Matched recpt priv keys count: {0}", recipientPrivateKeys.Count);
                foreach (KeyInfo recipientKey in recipientPrivateKeys)
                {
                    Log.DebugFormat("Recipients priv key user ID = {0}", recipientKey.UserId);
                }
                string sendEmailAddress;
                var privateKeyInfos = Utility.GetSendersPrivateKey(mailItem, out sendEmailAddress);
                if (privateKeyInfos != null)
                {
                    keyInfos.AddRange(privateKeyInfos);
                }

                if (keyInfos == null || keyInfos.Count <= 0)
                {
                    Log.DebugFormat("keyInfos are null or count is zero.");
                    return false;
                }
                return true;
            }
            finally
            {
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
            }
        }


        /// <summary>
        /// Serves the decryptor's request for a public key by key ID. It walks the existing public
        /// keyrings, reading RAM-stored rings from RAMKeyStore and the others from their files, and
        /// stops at the first key whose KeyId matches. If no key matches, PublicKey is left as it
        /// was.
        /// </summary>
        private void DecryptorOnOnSignatureVerificationKeyRequired(object sender,
            SignatureVerificationKeyRequiredEventArgs signatureVerificationKeyRequiredEventArgs)
        {
            IEnumerable<KeyInfo> keys = Utility.GetExistingKeyrings(true, false);
            foreach (KeyInfo keyInfo in keys)
            {
                if (keyInfo.RAMStore)
                {

                    foreach (PgpPublicKey key in RAMKeyStore.Instance.PublicKeyRings[keyInfo.KeyId].GetPublicKeys())
                    {
                        if (key.KeyId == signatureVerificationKeyRequiredEventArgs.KeyId)
                        {
                            signatureVerificationKeyRequiredEventArgs.PublicKey = key;
                            return;
                        }
                    }
                    continue;
                }
                using (FileStream fs = new FileStream(keyInfo.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // PgpPublicKeyRing reads the whole ring in its constructor, so the file can be
                    // closed before the keys are enumerated.
                    PgpPublicKeyRing pgpPublicKeyRing = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(fs));
                    fs.Close();

                    foreach (PgpPublicKey key in pgpPublicKeyRing.GetPublicKeys())
                    {
                        if (key.KeyId == signatureVerificationKeyRequiredEventArgs.KeyId)
                        {
                            signatureVerificationKeyRequiredEventArgs.PublicKey = key;
                            return;
                        }
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Asks PassphraseManager for the passphrases of the requested key IDs. Resume is set to
        /// the negation of the savePassphrase flag that ObtainPassphrases returns through ref.
        /// </summary>
        private void DecryptorOnPassphraseRequired(object sender,
            PassphraseRequiredEventArgs passphraseRequiredEventArgs)
        {
            bool savePassphrase = true;
            passphraseRequiredEventArgs.Passphrases = PassphraseManager.Instance.ObtainPassphrases(passphraseRequiredEventArgs.Key, passphraseRequiredEventArgs.KeyIds,ref savePassphrase, GUI.OperationsRequireingPassphrase.Decrypt);
            passphraseRequiredEventArgs.Resume = !savePassphrase;
        }

        /// <summary>
        /// Builds the display item through Redemption in the add-in's "temp" store folder, filling
        /// in body, sent state, recipients, sender and subject. Attachments are added through the
        /// Outlook object model on the same item reopened by EntryID. Each attachment tuple holds a
        /// file path, an inline flag and a value for the property tag. PlainItem is set last, and
        /// every COM object is released in finally.
        /// </summary>
        private void createMailItemToDisplay(MailItem mailItem, string body, bool plainText, List<Tuple<string, bool, string>> attachFiles,
            EncryptedMessageInfo encInf, bool replaceSubject = false, string subjectReplacement = null)
        {
            RDOSession session = null;
            RDOFolder folder = null;
            Microsoft.Office.Interop.Outlook.Folder olFolder = null;
            Attachments attachments = null;
            Microsoft.Office.Interop.Outlook.Attachment tempAttach = null;
            Microsoft.Office.Interop.Outlook.Store store = null;
            RDOMail origMail = null;
            RDOItems items = null;
            MailItem actualMail = null;
            Microsoft.Office.Interop.Outlook.NameSpace outlookNs = null;
            
            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                if (!string.IsNullOrEmpty(mailItem.EntryID))
                {
                    origMail = session.GetMessageFromID(mailItem.EntryID);
                }

                // A null EntryID marks an item never stored in a folder. Such an item is not
                // marked as sent and gets no attachments.
                bool createdInBRAVAVO = mailItem.EntryID == null;
                
                string outputStoreFolder = BRAVAVOStoreManager.GetBRAVAVOStoreFolder("temp");

                folder = session.GetFolderFromID(outputStoreFolder);
                items = folder.Items;

                _mailToDestroy = items.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                if (plainText)
                {
                    _mailToDestroy.Body = body;
                }
                else
                {
                    _mailToDestroy.HTMLBody = body;
                }

                if (!createdInBRAVAVO)
                {
                    // Marks the copy as sent and keeps the original send time, so it displays as a
                    // received message.
                    _mailToDestroy.Sent = true;
                    _mailToDestroy.SentOn = mailItem.SentOn;
                }
                
                OutlookUtility.CopyRecipients(mailItem, _mailToDestroy);
                
                if (origMail != null)
                {
                    _mailToDestroy.Sender = origMail.Sender;
                    _mailToDestroy.SentOnBehalfOf = origMail.SentOnBehalfOf;
                }
                else
                {
                    _mailToDestroy.SenderEmailAddress = mailItem.SenderEmailAddress;
                }

                _mailToDestroy.Subject = mailItem.Subject;

                // The item must be saved before it has an EntryID, which the Outlook lookups below
                // need.
                _mailToDestroy.Save();

                if (!createdInBRAVAVO && attachFiles != null)
                {
                    outlookNs = AddinModule.CurrentInstance.OutlookApp.Session;
                    actualMail = outlookNs.GetItemFromID(_mailToDestroy.EntryID) as MailItem;
                    attachments = actualMail.Attachments;                    
                    foreach (var pair in attachFiles)
                    {
                        tempAttach = attachments.Add(pair.Item1);
                        // Only inline attachments with a non-empty third tuple value get that
                        // value written to the property tag.
                        if (pair.Item2)
                        {                            
                            Log.DebugFormat("Attachment inline prop is {0} and id is {1} ", pair.Item2, pair.Item3);
                            if (!string.IsNullOrEmpty(pair.Item3))
                            {
                                tempAttach.PropertyAccessor.SetProperty( 
                                    "http://schemas.microsoft.com/mapi/proptag/0x3712001E", pair.Item3);
                            }
                        }
                        Marshal.ReleaseComObject(tempAttach);
                        tempAttach = null;
                    }
                    actualMail.Save();
                }
                try
                {
                    // Saves again through Redemption after the Outlook-side save. A failure here
                    // is logged and does not stop the method.
                    _mailToDestroy.Save();
                }
                catch (Exception e)
                {
                    Log.Error("Here is the problem!!!", e);
                }
                // Source files are deleted whether or not they were attached, so callers must not
                // reuse those paths afterwards.
                if (attachFiles != null)
                {
                    foreach (var tempFile in attachFiles)
                    {
                        FileInfo f = new FileInfo(tempFile.Item1);
                        if (f.Exists)
                        {
                            f.Delete();
                        }
                    }
                    
                }
                
                _plainItem = AddinModule.CurrentInstance.OutlookApp.Session.GetItemFromID(_mailToDestroy.EntryID) as MailItem;
                if (replaceSubject)
                {
                    _plainItem.Subject = subjectReplacement;
                }
                
                // Properties are written only when the flag is true, so the stored value is always
                // "Yes".
                if (encInf.Encrypted)
                {
                    OutlookUtility.SetUserProperty(_plainItem, AddinModule.PGP_ENCRYPT_PROPERTY_NAME, encInf.Encrypted ? "Yes" : "No");
                }
                if (encInf.Signed)
                {
                    OutlookUtility.SetUserProperty(_plainItem, AddinModule.PGP_SIGN_PROPERTY_NAME, encInf.Signed ? "Yes" : "No");
                }
            }
            finally
            {
                if (origMail != null)
                {
                    Marshal.ReleaseComObject(origMail);
                    origMail = null;
                }
                
                if (folder != null)
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }


                if (olFolder != null)
                {
                    Marshal.ReleaseComObject(olFolder);
                    olFolder = null;
                }

                if (attachments != null)
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
                if (tempAttach != null)
                {
                    Marshal.ReleaseComObject(tempAttach);
                    attachments = null;
                }
                if (store != null)
                {
                    Marshal.ReleaseComObject(store);
                    store = null;
                }
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (items != null)
                {
                    Marshal.ReleaseComObject(items);
                    items = null;
                }
                if (actualMail != null)
                {
                    Marshal.ReleaseComObject(actualMail);
                    actualMail = null;
                }
                if (outlookNs != null)
                {
                    Marshal.ReleaseComObject(outlookNs);
                    outlookNs = null;
                }
            }

        }


        #endregion Methods

        #region IDisposable Support

        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Deletes the temp directory once. A failure is logged and swallowed, and later calls do
        /// nothing. A call with disposing false only marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        deleteTempDir();
                    }
                    catch (Exception ex)
                    {
                        Log.Fatal("Can not delete temp dir.", ex);
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Deletes recursively, removing saved attachments, ".dec" outputs and decrypted files
        /// along with the directory.
        /// </summary>
        private void deleteTempDir()
        {
            DirectoryInfo tempDirectoryInfo = new DirectoryInfo(tempDirectoryPath);
            if (tempDirectoryInfo.Exists)
            {
                tempDirectoryInfo.Delete(true);
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Runs the cleanup and then tells the garbage collector that no finalizer needs to
            // run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
