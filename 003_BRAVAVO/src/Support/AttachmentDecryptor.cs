/*
 * Turns an Outlook mail protected by PGP, or one carrying an encrypted attachment, into a readable
 * copy and reports what was decrypted or verified. ResolveMailContent classifies the mail by its
 * attachment names, its original content-type header and the start of its body, and saves an
 * encrypted attachment into a per-instance temporary directory when it finds one.
 * DecryptVerifyOutlookMessage then routes the mail to DecryptMimeMessage, DecryptMessageBody or
 * VerifySignedMessageBody. Keys are searched among the recipient's private keys, with sender keys
 * as a fallback, and the MessageDecryptor calls back through two event handlers for verification
 * keys and passphrases. Unless only a summary is wanted, SendEmail writes the result as a new item
 * in the drafts folder through Redemption and stores it for GetResultMail. Dispose deletes the
 * temporary directory.
 */
#region Uses

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using BRAVAVO;
using BRAVAVO.GUI;
using BRAVAVO.Logic;
using BRAVAVO.Logic.OL;
using BRAVAVO.Logic.PGP;
using Org.BouncyCastle.Bcpg.OpenPgp;
using log4net;
using MimeKit;
using MimeKit.Encodings;
using Office = Microsoft.Office.Interop.Outlook;
using RDO = Redemption;

#endregion

namespace Support
{
    /// <summary>
    /// Decrypts and verifies mail items and their attachments
    /// </summary>
    internal class AttachmentDecryptor : IDisposable
    {
        #region Fields

        private const string PgpMessageBegin = "-----BEGIN PGP MESSAGE-----";
        private const string PgpMessageEnd = "-----END PGP MESSAGE-----";
        private const string PgpSignedMessageBegin = "-----BEGIN PGP SIGNED MESSAGE-----";
        private const string PgpSignatureBegin = "-----BEGIN PGP SIGNATURE-----";
        private const string PgpSignatureEnd = "-----END PGP SIGNATURE-----";

        /// <summary>
        /// Multicast delegate of the registered handlers. It is changed only through the
        /// compare-exchange loops in AddCompletedHandler and RemoveCompletedHandler, so a
        /// concurrent add and remove cannot overwrite each other's update.
        /// </summary>
        private EventHandler<PgpBlock> _operationProcessedEventHandler;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AttachmentDecryptor));

        /// <summary>
        /// Shares the signature-verification key lookup handler with _messageDecryptor, so both
        /// look keys up the same way.
        /// </summary>
        private DetachedSignatureProcessorEx _pgpSignatureProcessor;
        private MessageDecryptor _messageDecryptor;
        /// <summary>
        /// Per-instance working directory. It is created in the constructor and holds saved
        /// attachments and decrypted files. Cleanup deletes it recursively on Dispose.
        /// </summary>
        private string _tempPath;
        /// <summary>
        /// The Redemption message last created by SendEmail. Its EntryID is used to reopen the same
        /// message as an Outlook item.
        /// </summary>
        private RDO.RDOMail _rdoMail;
        /// <summary>
        /// The readable copy built by SendEmail. It stays null until SendEmail or SetResultMail
        /// assigns it.
        /// </summary>
        private Office.MailItem _mailItem;
        /// <summary>
        /// Makes Dispose2 run its cleanup at most once.
        /// </summary>
        private bool _disposedValue;
        private FileDecryptor _fileDecryptor;

        /// <summary>
        /// Adds a handler that is raised when operation is processed.
        /// </summary>
        internal void AddCompletedHandler(EventHandler<PgpBlock> value)
        {
            // Lock-free add: read the current delegate, build the combined one, and publish it
            // only if the field still holds what was read. If another thread changed the field in
            // between, CompareExchange returns that newer value, which differs from comparand, so
            // the loop rebuilds the combination from the newer list.
            EventHandler<PgpBlock> initialValue;
            EventHandler<PgpBlock> comparand;
            initialValue = _operationProcessedEventHandler;
            do
            {
                comparand = initialValue;
                EventHandler<PgpBlock> value2 = (EventHandler<PgpBlock>)Delegate.Combine(comparand, value);
                // CompareExchange returns the value the field held before the call, so equality
                // with comparand means this thread's swap took effect.
                initialValue = System.Threading.Interlocked.CompareExchange(ref _operationProcessedEventHandler, value2, comparand);
            }
            while (initialValue != comparand);
        }

        /// <summary>
        /// Removes a handler that is raised when operation is processed.
        /// </summary>
        internal void RemoveCompletedHandler(EventHandler<PgpBlock> value)
        {
            // Same retry pattern as AddCompletedHandler, using Delegate.Remove. Removing a handler
            // that is not registered leaves the list as it was, and removing the only one leaves
            // the field null.
            EventHandler<PgpBlock> initialValue;
            EventHandler<PgpBlock> comparand;
            initialValue = _operationProcessedEventHandler;
            do
            {
                comparand = initialValue;
                EventHandler<PgpBlock> value2 = (EventHandler<PgpBlock>)Delegate.Remove(comparand, value);
                initialValue = System.Threading.Interlocked.CompareExchange(ref _operationProcessedEventHandler, value2, comparand);
            }
            while (initialValue != comparand);
        }

        /// <summary>
        /// Processed mail item
        /// </summary>
        internal Office.MailItem GetResultMail()
        {
            // Whatever SendEmail last stored or SetResultMail set. Null before either runs.
            return _mailItem;
        }

        /// <summary>
        /// Processed mail item
        /// </summary>
        internal void SetResultMail(Office.MailItem value)
        {
            _mailItem = value;
        }

        #endregion

        #region ctor
        /// <summary>
        /// Creates the working directory at the path FileSystemUtility.GetTempFileName returns,
        /// then wires the key and passphrase callbacks. They must be attached before any decrypt or
        /// verify call, because the decryptors obtain public keys and passphrases only through
        /// them.
        /// </summary>
        internal AttachmentDecryptor()
        {
            _fileDecryptor = new FileDecryptor();
            _tempPath = FileSystemUtility.GetTempFileName(null);
            DirectoryInfo di = new DirectoryInfo(_tempPath);
            // DirectoryInfo.Create does nothing when the directory already exists.
            di.Create();

            _messageDecryptor = new MessageDecryptor();
            _messageDecryptor.OnSignatureVerificationKeyRequired += _messageDecryptor_OnSignatureVerificationKeyRequired;
            _messageDecryptor.OnPassphraseRequired += _messageDecryptor_OnPassphraseRequired;

            _pgpSignatureProcessor = new DetachedSignatureProcessorEx();
            _pgpSignatureProcessor.OnSignatureVerificationKeyRequired += _messageDecryptor_OnSignatureVerificationKeyRequired;
        }
        #endregion

        #region Cleanup links

        /// <summary>
        /// Reads a MimeKit TextPart as ASCII, line by line. A line starting with
        /// SmimeConstants.HTTP_CONTENT_TYPE starts collecting. Following lines are collected until
        /// one starts with the content-disposition or transfer-encoding header names; that line
        /// stops collecting until the next content-type line. Each collected line is then decoded
        /// by CleanupContent. The body must be a TextPart, since the as-cast is dereferenced
        /// directly.
        /// </summary>
        private string CleanupLinks(MimeEntity body, ref bool smimeEmail)
        {
            StringReader sr = new StringReader((body as TextPart).GetText(Encoding.ASCII));
            List<string> list = new List<string>();
            string ln;
            bool copyLines = false;
            while ((ln = sr.ReadLine()) != null)
            {
                if (ln.ToLower().StartsWith(SmimeConstants.HTTP_CONTENT_TYPE)) //Content-Type: multipart/signed; micalg=sha1; protocol="application/pkcs7-signature";
                {
                    // Drops the header name: only the text after the first Constants.C_COLON is
                    // kept.
                    list.Add(ln.Substring(ln.IndexOf(Constants.C_COLON) + 1));

                    copyLines = true;
                }
                else if (copyLines && !ln.ToLower().StartsWith(SmimeConstants.CONTENT_DISPOSITION) && !ln.ToLower().StartsWith(SmimeConstants.CONTENT_TRANSFER_ENCODING))
                {
                    list.Add(ln);
                }
                else
                {
                    copyLines = false;
                }
            }

            // The collected pieces are concatenated with no separator, so the line breaks between
            // them are not kept.
            StringBuilder sb = new StringBuilder();

            foreach (string bb in list)
            {
                sb.Append(CleanupContent(bb));
            }

            // Set unconditionally, whatever the loop found.
            smimeEmail = true; //S/MIME opaque signed e-mail message

            return sb.ToString();
        }

        /// <summary>
        /// Matches the line against Constants.RE_CONTENT. A match yields its charset, encoding and
        /// content groups, and the content is decoded as base64 or quoted-printable into text of
        /// that charset. A match with any other encoding returns null, and a line that does not
        /// match is returned unchanged. Encoding.GetEncoding throws for an unknown charset name,
        /// and Convert.FromBase64String throws FormatException on malformed input.
        /// </summary>
        private string CleanupContent(string ln)
        {
            Regex reContent = new Regex(Constants.RE_CONTENT);
            Match m = reContent.Match(ln);

            string content = null;

            if (m.Success)
            {
                string charset = m.Groups["charset"].Value;
                string encoding = m.Groups["encoding"].Value;
                string text = m.Groups["content"].Value;

                // Encoding names are compared case-insensitively through ToUpper, so "base64" and
                // "Base64" both take this branch.
                if (encoding.ToUpper() == "BASE64")
                {
                    byte[] data = Convert.FromBase64String(text);

                    content = Encoding.GetEncoding(charset).GetString(data);
                }
                else if (encoding.ToUpper() == "QUOTED-PRINTABLE")
                {
                    byte[] data = Encoding.ASCII.GetBytes(text);
                    // Quoted-printable decoding never yields more bytes than it reads, so this
                    // buffer is always large enough. Its unused tail stays zero, which is why NUL
                    // characters are trimmed afterwards. Example: the 6 input bytes "=C3=A9"
                    // decode to 2 bytes in a 12-byte buffer, leaving 10 zero bytes to trim.
                    byte[] data2 = new byte[data.Length * 2];

                    QuotedPrintableDecoder decoder = new QuotedPrintableDecoder();

                    decoder.Decode(data, 0, data.Length, data2);
                    content = Encoding.GetEncoding(charset).GetString(data2).TrimEnd(new[] { (char)0x00 });
                }
            }
            else
            {
                content = ln;
            }

            return content;
        }

        #endregion

        #region Reading resources

        /// <summary>
        /// Returns the whole text of the file at Constants.RESOURCEPATH_DECRYPT_DLL. StreamReader
        /// detects the encoding from a byte-order mark and otherwise reads UTF-8. The using block
        /// closes the file even when reading throws.
        /// </summary>
        internal string ReadEmbeddedText(string name)
        {
            string ret = null;

            using (StreamReader reader = new StreamReader(Constants.RESOURCEPATH_DECRYPT_DLL))
            {
                ret = reader.ReadToEnd();
            }

            return ret;
        }

        #endregion

        #region Decrypt

        /// <summary>
        /// Returns the text of the first MIME part delimited by the boundary captured in the
        /// "boundary" group of Constants.RE_ANY_MESSAGE, or an empty string when the pattern does
        /// not match. Example with boundary "b1": "...\r\n--b1\r\nPART\r\n--b1--" yields "PART".
        /// This assumes Environment.NewLine is "\r\n" and Constants.C_2DASHES is the boundary's
        /// dash prefix. Both the opening and the closing boundary line must be present with that
        /// newline, or the substring calls misplace or throw.
        /// </summary>
        internal string Defaults(string cipherText)
        {
            string ret = string.Empty;

            Match m = Regex.Match(cipherText, Constants.RE_ANY_MESSAGE);

            if (m.Success)
            {
                string boundaryBegin = Environment.NewLine + Constants.C_2DASHES + m.Groups["boundary"].Value + Environment.NewLine;
                string boundaryEnd = Environment.NewLine + Constants.C_2DASHES + m.Groups["boundary"].Value + Constants.C_2DASHES;

                int ind = cipherText.IndexOf(boundaryBegin);
                cipherText = cipherText.Substring(ind + boundaryBegin.Length);

                int ind2 = cipherText.IndexOf(boundaryEnd);

                ret = cipherText.Substring(0, ind2);
            }

            return ret;
        }

        /// <summary>
        /// Decrypts an inline PGP body. Keys are searched among the recipient's private keys first,
        /// and among the sender's public keyrings only when none are found. The UTF-8 bytes of
        /// mailInfo.Content are decrypted in memory, and the output is read back as UTF-8. When the
        /// result reports a passphrase was provided, every attachment goes through
        /// DecryptAttachmentFile with the same keys. COM references are released one by one in the
        /// loop and again in finally.
        /// </summary>
        private DecryptionSummary DecryptMessageBody(Office.MailItem item, MailSecurityInfo mailInfo)
        {
            Office.Attachments attaches = null;
            Office.Attachment attachedFile = null;
            try
            {
                byte[] cipherData = Encoding.UTF8.GetBytes(mailInfo.Content);
                List<KeyInfo> selKeys = new List<KeyInfo>();

                bool keysFound = FindRecipientPrivateKeys(item, ref selKeys);
                _logger.DebugFormat("DecryptMessageBody: private keys found: {0}", keysFound);

                if (!keysFound)
                {
                    _logger.DebugFormat("DecryptMessageBody: looking for sender keys.");
                    keysFound = FindSenderKeyrings(item, ref selKeys);
                    _logger.DebugFormat("DecryptMessageBody: sender keys found: {0}", keysFound);
                }

                if (!keysFound)
                {
                    _logger.DebugFormat("DecryptMessageBody: NO keys for decryption.");
                    // Decrypted false and Verified null, with the localized message, so
                    // DecryptVerifyOutlookMessage builds no readable copy.
                    return new DecryptionSummary(new DecryptionVerificationResult(false, null, StringResources.LocalizedText45(), null, false, false, false, false), null, null, null);
                }

                _logger.DebugFormat("DecryptMessageBody: decrypting message.");

                MemoryStream inputStream = new MemoryStream();
                inputStream.Write(cipherData, 0, cipherData.Length);
                inputStream.Position = 0L;

                MemoryStream outputStream = new MemoryStream();
                DecryptionVerificationResult result = null;
                string originalFileName;
                // Writes the plain bytes into outputStream. The original file name reported by the
                // decryptor is not used for a body.
                result = _messageDecryptor.DecryptStream(inputStream, selKeys, outputStream, out originalFileName);

                string plainText = Encoding.UTF8.GetString(outputStream.ToArray());

                // Attachments are only attempted on this branch; otherwise the summary carries the
                // body text with no attachment results.
                if (result.PassphraseProvided)
                {
                    attaches = item.Attachments;
                    List<AttachmentDecryptionResult> attachmentResults = null;

                    if (attaches != null && attaches.Count > 0)
                    {
                        attachmentResults = new List<AttachmentDecryptionResult>();
                    }

                    // Outlook collections are 1-based, hence 1 through Count.
                    for (int i = 1; i <= attaches.Count; i++)
                    {
                        attachedFile = attaches[i];

                        string decryptedFilePath = null;
                        // Attachments whose extension is not one of the encrypted ones give a null
                        // result and a null path, but still get an entry in the list.
                        DecryptionVerificationResult attachmentResult = DecryptAttachmentFile(attachedFile, selKeys, ref decryptedFilePath);
                        attachmentResults.Add(new AttachmentDecryptionResult(attachmentResult, decryptedFilePath));

                        // Released as soon as it is done and set to null, so finally does not
                        // release the same reference again.
                        Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                    }

                    return new DecryptionSummary(result, null, plainText, attachmentResults);
                }

                return new DecryptionSummary(result, null, plainText, null);
            }
            finally
            {
                // Only non-null when an exception left the loop partway, so each reference is
                // released exactly once.
                if (attachedFile != null)
                {
                    Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                }

                if (attaches != null)
                {
                    Marshal.ReleaseComObject(attaches); attaches = null;
                }
            }
        }

        /// <summary>
        /// Verifies a clear-signed body and saves every attachment into the working directory. Each
        /// file whose extension is not Constants.C_FILE_EXT_SIG is treated as signed data.
        /// Signature files are saved too, so they sit beside their data files, but they are not
        /// verified on their own. The body's own verification result and message go into the
        /// summary, together with the text from the verifier's output.
        /// </summary>
        private DecryptionSummary VerifySignedMessageBody(Office.MailItem item, MailSecurityInfo mailInfo)
        {
            Office.Attachments attaches = null;
            Office.Attachment attachedFile = null;
            try
            {
                MemoryStream inputStream = new MemoryStream();
                MemoryStream outputStream = new MemoryStream();
                byte[] signedData = Encoding.UTF8.GetBytes(mailInfo.Content);
                inputStream.Write(signedData, 0, signedData.Length);
                inputStream.Position = 0L;

                SignatureInfo signatureInfo;
                string verificationMessage;
                // The output stream receives the signed text, which becomes the summary's plain
                // text below.
                bool verified = _messageDecryptor.VerifyStream(inputStream, outputStream, out signatureInfo, out verificationMessage);

                attaches = item.Attachments;
                List<string> signedFiles = new List<string>();
                List<AttachmentDecryptionResult> attachmentResults;
                string plainText;

                for (int i = 1; i <= attaches.Count; i++)
                {
                    attachedFile = attaches[i];

                    string filePath = Path.Combine(_tempPath, Path.GetFileName(attachedFile.FileName));
                    attachedFile.SaveAsFile(filePath);

                    // The extension is lowercased before comparison, so an upper-case signature
                    // extension is also recognized as a signature file.
                    if (Path.GetExtension(filePath).ToLower() != Constants.C_FILE_EXT_SIG)
                    {
                        signedFiles.Add(filePath);
                    }

                    Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                }

                attachmentResults = null;
                if (signedFiles != null && signedFiles.Count > 0)
                {
                    attachmentResults = new List<AttachmentDecryptionResult>();
                }

                // Each file is checked against the file of the same path plus the signature
                // extension, so both must keep the names they were saved under. A file without
                // such a signature file counts as not verified.
                foreach (string signedFile in signedFiles)
                {
                    string fileMessage = null;
                    SignatureInfo fileSignatureInfo = null;
                    // The && short-circuits, so VerifyDetachedFileSignature only opens files when
                    // the signature file exists. For a data file "report.pdf" it looks for
                    // "report.pdf" followed by Constants.C_FILE_EXT_SIG.
                    bool fileVerified = File.Exists(signedFile + Constants.C_FILE_EXT_SIG) && VerifyDetachedFileSignature(signedFile, ref fileMessage, ref fileSignatureInfo);
                    attachmentResults.Add(new AttachmentDecryptionResult(new DecryptionVerificationResult(null, fileVerified, fileMessage, fileSignatureInfo, false, false, false, false), signedFile));
                }

                plainText = Encoding.UTF8.GetString(outputStream.ToArray());

                // Decrypted null marks a verify-only result. DecryptVerifyOutlookMessage builds a
                // copy for it whether Verified is true or false.
                return new DecryptionSummary(new DecryptionVerificationResult(null, verified, verificationMessage, signatureInfo, false, false, false, false), null, plainText, attachmentResults);
            }
            finally
            {
                if (attachedFile != null)
                {
                    Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                }

                if (attaches != null)
                {
                    Marshal.ReleaseComObject(attaches); attaches = null;
                }
            }
        }

        /// <summary>
        /// Opens the data file and its sibling signature file with FileShare.None. Both are closed
        /// by the using blocks before the result returns. It throws if either file cannot be
        /// opened.
        /// </summary>
        private bool VerifyDetachedFileSignature(string filePath, ref string message, ref SignatureInfo signatureInfo)
        {
            using (Stream dataStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (Stream signatureStream = new FileStream(filePath + Constants.C_FILE_EXT_SIG, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return _messageDecryptor.VerifyDetachedSignature(dataStream, signatureStream, out signatureInfo, ref message);
                }
            }
        }

        /// <summary>
        /// Acts only when the lowercased extension equals one of the P7M, P7 or ASC constants;
        /// otherwise it returns null and leaves decryptedFilePath unchanged. The output name is the
        /// lowercased attachment name with those extensions removed. Replace strips every
        /// occurrence, not only a trailing one, so the same text in the middle of a name is removed
        /// too.
        /// </summary>
        private DecryptionVerificationResult DecryptAttachmentFile(Office.Attachment attachment, List<KeyInfo> selKeys, ref string decryptedFilePath)
        {
            string ext = Path.GetExtension(attachment.FileName).ToLower();
            string originalFileName = null;
            DecryptionVerificationResult result = null;

            if (ext == Constants.C_FILE_EXT_P7M || ext == Constants.C_FILE_EXT_P7 || ext == Constants.C_FILE_EXT_ASC)
            {
                string attachmentFileName = Path.GetFileName(attachment.FileName);
                string encryptedFilePath = Path.Combine(_tempPath, attachmentFileName);
                decryptedFilePath = Path.Combine(_tempPath, attachmentFileName.ToLower().Replace(Constants.C_FILE_EXT_P7M, string.Empty).Replace(Constants.C_FILE_EXT_ASC, string.Empty).Replace(Constants.C_FILE_EXT_P7, string.Empty));

                attachment.SaveAsFile(encryptedFilePath);

                // FileDecryptor may change decryptedFilePath through the ref parameter. The saved
                // encrypted copy is deleted afterwards. The decrypted file stays in the working
                // directory until SendEmail or Cleanup removes it.
                result = _fileDecryptor.Decrypt(_messageDecryptor, encryptedFilePath, ref decryptedFilePath, ref originalFileName, selKeys, false);

                FileInfo fi = new FileInfo(encryptedFilePath);
                if (fi.Exists)
                    fi.Delete();
            }

            return result;
        }

        /// <summary>
        /// Decrypts a single attachment of its parent mail. Only the recipient's private keys are
        /// searched here; unlike DecryptMessageBody, it does not fall back to sender keyrings. The
        /// parent must be a MailItem, since the as-cast result is passed straight on.
        /// </summary>
        internal AttachmentDecryptionResult ProcessAttachment(Office.Attachment attachment)
        {
            Office.MailItem item = attachment.Parent as Office.MailItem;
            ResolveMailContent(item);

            List<KeyInfo> selKeys = new List<KeyInfo>();
            bool keysFound = FindRecipientPrivateKeys(item, ref selKeys);

            AttachmentDecryptionResult result = null;

            if (keysFound)
            {
                string decryptedFilePath = null;
                result = new AttachmentDecryptionResult(DecryptAttachmentFile(attachment, selKeys, ref decryptedFilePath), decryptedFilePath);
            }
            else
            {
                // Same no-keys failure as in DecryptMessageBody, with no file path.
                result = new AttachmentDecryptionResult(new DecryptionVerificationResult(false, null, StringResources.LocalizedText45(), null, false, false, false, false), (string)null);
            }

            return result;
        }

        /// <summary>
        /// Decrypts a file on disk into a sibling file named filePath plus
        /// Constants.C_FILE_EXT_DECRYPTED, which is created or overwritten. That output path is
        /// handed back as the summary's second constructor argument, which DecryptMimeMessage reads
        /// as Signer.
        /// </summary>
        private DecryptionSummary DecryptFile(Office.MailItem item, string filePath)
        {
            string decryptedFilePath = filePath + Constants.C_FILE_EXT_DECRYPTED;
            List<KeyInfo> selKeys = new List<KeyInfo>();

            // An item with no EntryID has not been saved to a store, so the sender's keyrings are
            // searched. A saved item uses the recipient's private keys. SendEmail uses the same
            // EntryID test.
            if (!(item.EntryID == null ? FindSenderKeyrings(item, ref selKeys) : FindRecipientPrivateKeys(item, ref selKeys)))
            {
                return new DecryptionSummary(new DecryptionVerificationResult(false, null, StringResources.LocalizedText45(), null, false, false, false, false), null, null, null);
            }

            DecryptionVerificationResult result = null;

            using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (FileStream outputStream = new FileStream(decryptedFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    string originalFileName;
                    result = _messageDecryptor.DecryptStream(inputStream, selKeys, outputStream, out originalFileName);
                    outputStream.Close();
                }

                inputStream.Close();
            }

            return new DecryptionSummary(result, decryptedFilePath, null, null);
        }

        #endregion Decrypt

        #region Decrypt and verify a whole mail

        // The names the add-in's callers use.
        internal AttachmentDecryptionResult A(Office.Attachment attachment) => ProcessAttachment(attachment);
        /// <summary>
        /// Thin aliases that forward unchanged, so each keeps the behaviour and preconditions of
        /// the method it calls.
        /// </summary>
        internal MailSecurityInfo Analyze(Office.MailItem item) => ResolveMailContent(item);
        internal DecryptionSummary Decrypt(Office.MailItem item, bool summaryOnly) => DecryptVerifyOutlookMessage(item, summaryOnly);
        internal Office.MailItem GetDecryptedItem() => GetResultMail();
        internal Office.MailItem DecryptedItemUI => GetResultMail();

        /// <summary>
        /// Decrypts and/or verifies the mail and, unless summaryOnly, saves the readable copy that
        /// GetResultMail returns: when decryption succeeded, or when a signed mail was checked.
        /// Null when the mail is neither encrypted nor signed.
        /// </summary>
        internal DecryptionSummary DecryptVerifyOutlookMessage(Office.MailItem item, bool summaryOnly)
        {
            // ResolveMailContent may already have saved an encrypted attachment into the working
            // directory. Null means the mail is neither kind it recognizes, and nothing further
            // happens.
            MailSecurityInfo mailInfo = ResolveMailContent(item);
            if (mailInfo == null)
                return null;
            if (mailInfo.Kind == MailKind.SmimeOpaqueEncrypted)
                return DecryptMimeMessage(item, mailInfo, summaryOnly);

            // A PGP mail that is not flagged as encrypted is handled as clear-signed.
            DecryptionSummary summary = mailInfo.IsPGPEncrypted ? DecryptMessageBody(item, mailInfo) : VerifySignedMessageBody(item, mailInfo);
            DecryptionVerificationResult result = summary.Verification;
            // Example: when no keys were found, Decrypted is false, so no copy is made and the
            // summary alone carries the message. A verify-only result has Decrypted null and
            // Verified set, so it does get a copy.
            if (!summaryOnly && (result.Decrypted == true || (result.Decrypted == null && result.Verified != null)))
            {
                List<Tuple<string, bool, string>> files = new List<Tuple<string, bool, string>>();
                // Only the files decrypted or verified here go into the copy (Operation holds the
                // plain body).
                foreach (AttachmentDecryptionResult attachmentResult in summary.Attachments ?? new List<AttachmentDecryptionResult>())
                {
                    if (attachmentResult.TempDecryptedFilePath != null && File.Exists(attachmentResult.TempDecryptedFilePath))
                        files.Add(Tuple.Create(attachmentResult.TempDecryptedFilePath, false, (string)null));
                }
                // The body is always passed as plain text here. SendEmail deletes the listed files
                // after attaching them.
                SendEmail(item, summary.Operation, true, files, mailInfo);
            }
            return summary;
        }

        /// <summary>
        /// PGP/MIME: the decrypted attachment is a whole MIME message, whose body, attachments and
        /// (protected) subject make up the copy.
        /// </summary>
        private DecryptionSummary DecryptMimeMessage(Office.MailItem item, MailSecurityInfo mailInfo, bool summaryOnly)
        {
            // Decrypts the attachment file that ResolveMailContent saved.
            DecryptionSummary summary = DecryptFile(item, mailInfo.TempFilePath);
            // On summaryOnly or failure no copy is built, so GetResultMail keeps its earlier
            // value.
            if (summaryOnly || summary.Verification.Decrypted == false || (summary.Verification.Decrypted == null && summary.Verification.Verified == null))
                return summary;

            // DecryptFile hands back the decrypted file's path as the summary's Signer.
            MimeMessage message = MimeMessage.Load(summary.Signer);
            List<Tuple<string, bool, string>> files = new List<Tuple<string, bool, string>>();
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                // A part with no file name gets a random name. Path.GetFileName drops any
                // directory part of the name, so the file is written directly inside the working
                // directory.
                string path = Path.Combine(_tempPath, Path.GetFileName(part.FileName ?? Path.GetRandomFileName()));
                using (FileStream fs = File.Create(path))
                    part.Content.DecodeTo(fs);
                files.Add(Tuple.Create(path, false, (string)null));
            }
            // The HTML body is preferred; the text body is used only when the message has no HTML
            // body.
            bool plainText = message.HtmlBody == null;
            // genFileName is true only when the decrypted message has a subject. SendEmail then
            // puts that subject on the saved copy in place of the outer one.
            SendEmail(item, plainText ? message.TextBody : message.HtmlBody, plainText, files, mailInfo, !string.IsNullOrEmpty(message.Subject), message.Subject);
            return summary;
        }

        #endregion

        #region Prepare Email

        /// <summary>
        /// Hlavna metoda na podchytenie spravy
        /// </summary>
        internal MailSecurityInfo ResolveMailContent(Office.MailItem item)
        {
            // Classifies the mail. A first pass scans attachment names for the S/MIME markers. If
            // one is found, or the original content-type header starts with
            // SmimeConstants.HTTP_CONTENT_TYPE, the mail is reported as SmimeOpaqueEncrypted.
            // Otherwise the start of the trimmed body is tested for the PGP message marker, then
            // for the signed-message marker.
            Office.Attachments attaches = null;
            Office.Attachment attachedFile = null;
            string fileToBeDecrypted = null;
            DirectoryInfo di = new DirectoryInfo(_tempPath);
            try
            {
                string resultFormat = OutlookUtility.GetOriginalHeaderContentType(item);
                bool usesS_MIME = false;
                attaches = item.Attachments;
                for (int i = 1; i <= attaches.Count; i++)
                {
                    attachedFile = attaches[i];

                    if (attachedFile.FileName.ToLower().EndsWith(Constants.C_FILE_EXT_SMIME) || //S/MIME certificate exchange e-mail message
                        attachedFile.FileName.ToLower().Contains(Constants.C_SMIME_S) || // "smime.p7s" //S/MIME detached signed e-mail message 
                        attachedFile.FileName.ToLower().Contains(Constants.C_SMIME_SMIME) // "winmail.dat" //TNEF supporting S/MIME opaque signed e-mail message
                        )
                    {
                        usesS_MIME = true;
                    }

                    Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                }

                if ((resultFormat != null && resultFormat.ToLower().StartsWith(SmimeConstants.HTTP_CONTENT_TYPE)) || usesS_MIME)
                {
                    if (resultFormat != null)
                    {
                        Regex re = new Regex(Constants.RE_CONTENT_TYPE);
                        Match m = re.Match(resultFormat.ToLower());
                        string sMIME = m.Groups[Constants.C_NAME].Value;
                        string boundary = m.Groups[Constants.C_BOUNDARY].Value;
                        string charset = m.Groups[Constants.C_CHARSET].Value;
                        string protocol = m.Groups[Constants.C_PROTOCOL].Value;
                    }
                    for (int i = 1; i <= attaches.Count; i++)
                    {
                        attachedFile = attaches[i];
                        string ext = Path.GetExtension(attachedFile.FileName);
                        // A .p7m/.p7-type attachment is saved only when a marker attachment was
                        // found. A header match alone still returns the S/MIME kind, with a null
                        // file path.
                        if ((ext.ToLower() == Constants.C_FILE_EXT_P7M || ext.ToLower() == Constants.C_FILE_EXT_P7) && usesS_MIME)
                        {
                            fileToBeDecrypted = Path.Combine(_tempPath, Path.GetFileName(attachedFile.FileName));
                            if (!di.Exists)
                            {
                                // The working directory is recreated if it no longer exists.
                                di.Create();
                            }

                            attachedFile.SaveAsFile(fileToBeDecrypted);

                            // The break leaves attachedFile still held; the finally block releases
                            // it.
                            break;
                        }

                        Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                    }

                    // TempFilePath is null when no matching attachment was saved.
                    return new MailSecurityInfo(MailKind.SmimeOpaqueEncrypted, true, true, fileToBeDecrypted);
                }

              // Despite its name, this holds the whole body in upper case. Only its start after
              // Trim is tested, so leading blank lines or spaces before the marker are tolerated.
              string firstLine = item.Body == null ? string.Empty : item.Body.ToUpper();


                bool smimeByBodyEmail = false;
                if (firstLine.Trim().StartsWith(Constants.PGP_MESSAGE))
                {
                    // Extraction works on the original body, not the upper-cased copy.
                    string msg = ExtractPgpBlock(item.Body, ref smimeByBodyEmail);

                    return new MailSecurityInfo(MailKind.Pgp, msg, true, true, smimeByBodyEmail);
                }

                if (firstLine.Trim().StartsWith(Constants.PGP_SIGNED_MESSAGE))
                {
                    string msg = ExtractClearSignedBody(item.Body, ref smimeByBodyEmail);

                    return new MailSecurityInfo(MailKind.Pgp, msg, false, true, smimeByBodyEmail);
                }

                return null;
            }
            finally
            {
                if (attachedFile != null)
                {
                    Marshal.ReleaseComObject(attachedFile); attachedFile = null;
                }

                if (attaches != null)
                {
                    Marshal.ReleaseComObject(attaches); attaches = null;
                }
            }
        }

        /// <summary>
        /// Takes the text from the first PGP_SIGNED_MESSAGE up to the end of the last
        /// PGP_SIGNATURE_END, marker included. The length is last-end index minus start index plus
        /// the end marker's length. This text is then split into headers and the rest. If the rest
        /// contains PGP_LINEEND, the flag is set and the line-end sequences are rewritten.
        /// </summary>
        internal string ExtractClearSignedBody(string body, ref bool smimeByBodyEmail)
        {
            string ln = body.Substring(body.IndexOf(Constants.PGP_SIGNED_MESSAGE), (body.LastIndexOf(Constants.PGP_SIGNATURE_END) - body.IndexOf(Constants.PGP_SIGNED_MESSAGE) + Constants.PGP_SIGNATURE_END.Length));

            // Headers keep everything up to and including the first character of the first
            // PGP_HeaderEnd; the rest starts just after that character.
            string subln = ln.Substring(ln.IndexOf(Constants.PGP_HeaderEnd) + 1);

            string headers = ln.Substring(0, ln.IndexOf(Constants.PGP_HeaderEnd) + 1);

            if (subln.IndexOf(Constants.PGP_LINEEND) >= 0)
                smimeByBodyEmail = true;

            if (smimeByBodyEmail)
            {
                // The order matters: existing soft line feeds become spaces first. Only then do
                // PGP_LINEEND sequences become soft line feeds, so the newly inserted ones are not
                // turned into spaces as well.
                subln = subln.Replace(Constants.HTTP_SOFTLINEFEED, Constants.C_WSPACE);
                subln = subln.Replace(Constants.PGP_LINEEND, Constants.HTTP_SOFTLINEFEED);
            }

            return headers + subln;
        }

        /// <summary>
        /// Finds the markers in an upper-cased copy so the match ignores case, then cuts the same
        /// positions out of the original body. This relies on ToUpper keeping the text's length.
        /// The first end marker is used, unlike ExtractClearSignedBody, which uses the last
        /// signature end. The same line-end rewrite is applied when PGP_LINEEND occurs.
        /// </summary>
        internal string ExtractPgpBlock(string body, ref bool smimeByBodyEmail)
        {
            string ln = body.ToUpper();
            int index = ln.IndexOf(Constants.PGP_MESSAGE);
            int indexEnd = ln.IndexOf(Constants.PGP_MESSAGE_END);

            string subln = body.Substring(index, (indexEnd - index + Constants.PGP_MESSAGE_END.Length));

            if (subln.IndexOf(Constants.PGP_LINEEND) >= 0)
                smimeByBodyEmail = true;

            if (smimeByBodyEmail)
            {
                subln = subln.Replace(Constants.HTTP_SOFTLINEFEED, Constants.C_WSPACE);
                subln = subln.Replace(Constants.PGP_LINEEND, Constants.HTTP_SOFTLINEFEED);
            }

            return subln;
        }

        /// <summary>
        /// Appends, without clearing selKeys, every public keyring whose UserId contains the sender
        /// address, compared case-insensitively as a substring. A user id that merely contains the
        /// address also matches. ToList never returns null, so the match count alone decides the
        /// result.
        /// </summary>
        protected bool FindSenderKeyrings(Office.MailItem item, ref List<KeyInfo> selKeys)
        {
            //get all public keys
            var keys = KeysUtility.GetExistingKeyrings(false, true).Where(k => k.UserId.ToLower().Contains(item.SenderEmailAddress.ToLower())).ToList();

            if (keys != null)
                selKeys.AddRange(keys);

            return keys != null && keys.Count > 0;
        }

        /// <summary>
        /// Appends the recipients' private keys, then the private keys
        /// KeysUtility.GetSendersPrivateKey returns. The list of missing recipient keys and the
        /// sender name are not used here. The result counts everything in selKeys, including keys
        /// that were already in it on entry.
        /// </summary>
        protected bool FindRecipientPrivateKeys(Office.MailItem item, ref List<KeyInfo> selKeys)
        {
            //GetPassphrase keys for decryption
            RDO.RDOSession _rdoSession = null;
            try
            {
                _rdoSession = AddinModule.CurrentInstance.RDOSession;

                List<string> missingRecipientKeys;
                var recipient = KeysUtility.GetRecipientPrivateKeys(item, out missingRecipientKeys, true);
                if (recipient != null)
                    selKeys.AddRange(recipient);

                _logger.DebugFormat("GetPGPKeyForDecryption: privateKeys: {0}", recipient.Count);
                foreach (var k in recipient)
                {
                    _logger.DebugFormat("  GetPGPKeyForDecryption: privateKeys - id {0}", k.UserId);
                }

                string messageSender;
                var recipientPrivateKeys = KeysUtility.GetSendersPrivateKey(item, out messageSender);
                if (recipientPrivateKeys != null)
                    selKeys.AddRange(recipientPrivateKeys);

                if (selKeys == null || selKeys.Count <= 0)
                {

                    _logger.DebugFormat("GetPGPPublicKeyForDecryption : NO selected keys.");
                    return false;
                }

                return true;
            }
            finally
            {
                if (_rdoSession != null)
                {
                    Marshal.ReleaseComObject(_rdoSession); _rdoSession = null;
                }
            }
        }

        /// <summary>
        /// Answers the decryptors' request for the public key with e.KeyId. It scans the keyrings
        /// from GetExistingKeyrings(true, false) and every key of each ring, so a subkey can match
        /// too. Rings flagged RAMStore are read from the in-memory PgpKeyStore by the ring's KeyId;
        /// the others are parsed from their file. The first matching key is returned, and
        /// e.PublicKey is left untouched when nothing matches.
        /// </summary>
        private void _messageDecryptor_OnSignatureVerificationKeyRequired(object sender, SignatureVerificationKeyRequiredEventArgs e)
        {
            //1.0- based on key-id find the exact key
            var res = KeysUtility.GetExistingKeyrings(true, false);
            foreach (var k in res)
            {
                //2.0- If key is RAM, it reads datas from memory.
                if (k.RAMStore)
                {
                    foreach (PgpPublicKey pk in PgpKeyStore.GetInstance().GetPublicKeyRings()[k.KeyId].GetPublicKeys())
                    {
                        if (pk.KeyId == e.KeyId)
                        {
                            e.PublicKey = pk;
                            return;
                        }
                    }

                    continue;
                }

                //3.0- If key is SD, it reads datas from a sys. file.
                using (FileStream fs = new FileStream(k.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // GetDecoderStream accepts both armored and binary input. The ring is parsed
                    // completely in the constructor, so the file can be closed before its keys are
                    // enumerated.
                    PgpPublicKeyRing pgpPub = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(fs));
                    fs.Close();

                    foreach (PgpPublicKey pk in pgpPub.GetPublicKeys())
                    {
                        if (pk.KeyId == e.KeyId)
                        {
                            e.PublicKey = pk;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills e.Passphrases from PassphraseManager for the requested key ids. resume starts true
        /// and may be changed through the ref parameter; e.Resume receives its negation.
        /// </summary>
        private void _messageDecryptor_OnPassphraseRequired(object sender, PassphraseRequiredEventArgs e)
        {
            bool resume = true;

            e.Passphrases = PassphraseManager.Instance.ObtainPassphrases(e.Key, e.KeyIds, ref resume, OperationsRequireingPassphrase.Decrypt);

            e.Resume = !resume;
        }

        #endregion Prepare Email

        #region Send Email

        /// <summary>
        /// Builds the readable copy as a new Redemption message in the folder that
        /// GetOrCreateFolder(Constants.FOLDER_DRAFT) returns. It sets the body, sent state,
        /// recipients, sender and subject, then saves. Files are attached through the Outlook
        /// object model and the item saved again, after which the temporary files are deleted. The
        /// message is then reopened as an Outlook MailItem into _mailItem, where the subject
        /// override and PGP user properties are applied.
        /// </summary>
        private void SendEmail(Office.MailItem orginalEmailItem,
                               string body,
                               bool isplainText,
                               List<Tuple<string, bool, string>> listOfTemporaryFileswithProperty,
                               MailSecurityInfo mailInfo,
                               bool genFileName = false,
                               string fileNameSubject = null)
        {
            RDO.RDOSession rdoSession = null;
            RDO.RDOFolder rdoTopFolder = null;
            Office.Folder mapiFolder = null;
            Office.Attachments attachements = null;
            Office.Attachment att = null;
            Office.Store store = null;
            RDO.RDOMail orgEmailItemAsRDOItem = null;
            RDO.RDOItems rdoItems = null;
            Office.MailItem newlyCreatedEmailItem = null;
            Office.NameSpace ns = null;

            try
            {
                rdoSession = AddinModule.CurrentInstance.RDOSession;

                if (!string.IsNullOrEmpty(orginalEmailItem.EntryID))
                    orgEmailItemAsRDOItem = rdoSession.GetMessageFromID(orginalEmailItem.EntryID);

                // With no EntryID the copy is not marked as sent and gets no attachments, though
                // the listed files are still deleted below.
                bool draftOriginal = (orginalEmailItem.EntryID == null); //if original will be replaced with new one then omit some properties push to new email

                /* Open Drafts folder */
                string draftFolder = OutlookStoreHelper.GetOrCreateFolder(Constants.FOLDER_DRAFT);
                rdoTopFolder = rdoSession.GetFolderFromID(draftFolder);
                rdoItems = rdoTopFolder.Items;

                /* Create a new message */
                _rdoMail = rdoItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);

                /* Work with new message */
                if (isplainText)
                    _rdoMail.Body = body;
                else
                    _rdoMail.HTMLBody = body;

                if (!draftOriginal)
                {
                    _rdoMail.Sent = true;
                    _rdoMail.SentOn = orginalEmailItem.SentOn;
                }

                OutlookUtility.CopyRecipients(orginalEmailItem, _rdoMail);

                // For a saved original, sender, on-behalf-of and account come from its Redemption
                // view; otherwise only the sender address string is copied.
                if (orgEmailItemAsRDOItem != null)
                {
                    _rdoMail.Sender = orgEmailItemAsRDOItem.Sender;

                    _rdoMail.SentOnBehalfOf = orgEmailItemAsRDOItem.SentOnBehalfOf;

                    //if email item has was sent using different account than default. The EntryID of orginal email item should ensure that correct account will be used to send this email item. But we're filling this property too.
                    _rdoMail.Account = orgEmailItemAsRDOItem.Account;
                }
                else
                {
                    _rdoMail.SenderEmailAddress = orginalEmailItem.SenderEmailAddress;
                }

                _rdoMail.Subject = orginalEmailItem.Subject;

                // This first save gives the new message the EntryID used to reopen it through the
                // Outlook namespace.
                _rdoMail.Save();

                ns = AddinModule.CurrentInstance.OutlookApp.Session;

                /* Add attachments to the message.*/
                if (!draftOriginal && listOfTemporaryFileswithProperty != null)
                {
                    newlyCreatedEmailItem = ns.GetItemFromID(_rdoMail.EntryID) as Office.MailItem;

                    attachements = newlyCreatedEmailItem.Attachments;

                    //Never add attachments to the opened item, you will get error "attachment is corrupted and can't be opened".
                    foreach (Tuple<string, bool, string> file in listOfTemporaryFileswithProperty)
                    {
                        att = attachements.Add(file.Item1);

                        // When Item2 is true and Item3 is non-empty, Item3 is written into the
                        // attachment's MAPI property through PropertyAccessor.
                        if (file.Item2)
                        {
                            _logger.DebugFormat("SendEmail: setting PGP flag {0} - fn {1}", file.Item2, file.Item3);
                            if (!string.IsNullOrEmpty(file.Item3))
                                att.PropertyAccessor.SetProperty(@"http://schemas.microsoft.com/mapi/proptag/0x3703001E", file.Item3);
                        }

                        Marshal.ReleaseComObject(att); att = null;
                    }
                    // The attachments were added through the Outlook item, so that item is saved
                    // as well; saving the Redemption object alone does not keep them.
                    newlyCreatedEmailItem.Save();
                }

                // A failure of this second save is logged, not thrown, so the temporary files are
                // still deleted and _mailItem is still set.
                try
                {
                    _rdoMail.Save();
                }
                catch (Exception ex)
                {
                    _logger.Error("SendEmail", ex);
                }

                /*after saving it do some cleanup*/
                if (listOfTemporaryFileswithProperty != null)
                {
                    foreach (Tuple<string, bool, string> file in listOfTemporaryFileswithProperty)
                    {
                        FileInfo fi = new FileInfo(file.Item1);
                        if (fi.Exists)
                            fi.Delete();
                    }
                }

                // Reopens the saved copy as the Outlook item that GetResultMail returns. The
                // subject and properties below are applied to this object.
                _mailItem = ns.GetItemFromID(_rdoMail.EntryID) as Office.MailItem;

                if (genFileName)
                    _mailItem.Subject = fileNameSubject;

                // Written only when the flag is set, so the value stored here is always
                // Constants.C_BOOLEAN_TRUE; the same holds for the signing property below.
                if (mailInfo.IsPGPEncrypted)
                    OutlookUtility.SetUserProperty(_mailItem, AddinModule.PGP_ENCRYPT_PROPERTY_NAME, mailInfo.IsPGPEncrypted ? Constants.C_BOOLEAN_TRUE : Constants.C_BOOLEAN_FALSE);

                if (mailInfo.IsPGPSigned)
                    OutlookUtility.SetUserProperty(_mailItem, AddinModule.PGP_SIGN_PROPERTY_NAME, mailInfo.IsPGPSigned ? Constants.C_BOOLEAN_TRUE : Constants.C_BOOLEAN_FALSE);
            }
            finally
            {
                // Releases every COM reference taken in this call. _rdoMail and _mailItem are
                // kept, since they are instance state.
                if (orgEmailItemAsRDOItem != null)
                {
                    Marshal.ReleaseComObject(orgEmailItemAsRDOItem); orgEmailItemAsRDOItem = null;
                }

                if (rdoTopFolder != null)
                {
                    Marshal.ReleaseComObject(rdoTopFolder); rdoTopFolder = null;
                }

                if (mapiFolder != null)
                {
                    Marshal.ReleaseComObject(mapiFolder); mapiFolder = null;
                }

                if (attachements != null)
                {
                    Marshal.ReleaseComObject(attachements); attachements = null;
                }

                if (att != null)
                {
                    Marshal.ReleaseComObject(att); attachements = null;
                }

                if (store != null)
                {
                    Marshal.ReleaseComObject(store); store = null;
                }

                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession); rdoSession = null;
                }

                if (rdoItems != null)
                {
                    Marshal.ReleaseComObject(rdoItems); rdoItems = null;
                }

                if (newlyCreatedEmailItem != null)
                {
                    Marshal.ReleaseComObject(newlyCreatedEmailItem); newlyCreatedEmailItem = null;
                }

                if (ns != null)
                {
                    Marshal.ReleaseComObject(ns); ns = null;
                }
            }
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Dispose the processing engine
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose2(bool disposing)
        {
            // Runs Cleanup only when disposing is true, and only once. A cleanup error is logged
            // as fatal and swallowed, so Dispose does not throw. The flag is set even after a
            // failed cleanup, so a second Dispose does not retry.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        /*cleanup work dir, but don't until processed message exists*/
                        Cleanup();
                    }
                    catch (Exception ex)
                    {
                        _logger.Fatal("Cleanup", ex);
                    }
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Deletes the working directory recursively, including files whose paths were returned
        /// earlier, such as DecryptFile's output or an attachment result's TempDecryptedFilePath.
        /// Callers must finish with those paths before disposing.
        /// </summary>
        private void Cleanup()
        {
            DirectoryInfo di = new DirectoryInfo(_tempPath);
            if (di.Exists)
                di.Delete(true);
        }

        /// <summary>
        /// Dispose current instance
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose2(bool disposing) above.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
