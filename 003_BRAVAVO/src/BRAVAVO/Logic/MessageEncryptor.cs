/*
 * Applies OpenPGP signing, encryption or both to an Outlook mail item in one of three ways: one
 * output file per attachment, the plain-text body replaced in place, or the whole message turned
 * into a MIME file that becomes the only attachment. Each method branches the same way on the
 * flags. With both set it calls SignAndEncryptFile using the signing key file opened from
 * KeyInfo.FilePath. With encrypt alone it calls EncryptFile to the given public keys. With sign
 * alone it makes a detached signature, a clear-signed body or a Utility.SignFile output.
 * Intermediate files go under temporary paths, and COM objects taken from Outlook are released in
 * finally blocks. A license of Expired or Missing adds notice text to the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.Office.Interop.Outlook;
using BRAVAVO.Logic.PGP;

using Org.BouncyCastle.Bcpg.OpenPgp;

using log4net;
using BRAVAVO.Logic.QLM;
using BRAVAVO.Res;

namespace BRAVAVO.Logic {
    public class MessageEncryptor {
        /// <summary>
        /// Shared by EncryptReplaceBody and EncryptMessageMultipartMime, which log a debug line
        /// when they are entered.
        /// </summary>
        private readonly static ILog Log = LogManager.GetLogger(typeof(MessageEncryptor));
        /// <summary>
        /// Saves every attachment to a new temporary directory and writes a .pgp or .sig file next
        /// to each saved copy. It then adds those output files to the item. When encrypting, the
        /// originals are removed, so each one is replaced by its .pgp file. When only signing, the
        /// originals stay and a .sig file is added for each. The directory is returned even when
        /// the item has no attachments; in that case it is never created.
        /// </summary>
        public static DirectoryInfo EncryptReplaceAttachments(string mailItemID, bool sign, bool encrypt, List<PgpPublicKey> encryptionKeys, KeyInfo signingKey, char[] passphrase) {
            Attachments attachments = null;
            Attachment attach = null;
            NameSpace session = null;
            MailItem item = null;
            try {
                session = AddinModule.CurrentInstance.OutlookApp.Session;
                item = session.GetItemFromID(mailItemID, Type.Missing) as MailItem;
                attachments = item.Attachments;
                List<string> sourceFileNames = null;
                string tempDirName = FileSystemUtility.GetTempFileName(null);
                DirectoryInfo di = new DirectoryInfo(tempDirName);
                if (attachments != null && attachments.Count > 0) {
                    sourceFileNames = new List<string>();
                    di.Create();
                    if (encrypt) {
                        // Outlook collections are 1-based, and each pass removes item 1, so Count
                        // falls until the loop ends.
                        while (attachments.Count > 0) {
                            attach = attachments[1];
                            // Each file gets a folder of its own, so attachments of one name keep their own content.
                            string tempFileName = System.IO.Path.Combine(tempDirName, sourceFileNames.Count.ToString(), attach.FileName);
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tempFileName));
                            ((Attachment)attach).SaveAsFile(tempFileName);
                            sourceFileNames.Add(tempFileName);
                            attachments.Remove(1);
                            Marshal.ReleaseComObject(attach);
                            attach = null;
                        }
                    } else {
                        //NOTE for signature, leaving attachments in place
                        for (int i = 1; i <= attachments.Count; i++) {
                            attach = attachments[i];
                            // Each file gets a folder of its own, so attachments of one name keep their own content.
                            string tempFileName = System.IO.Path.Combine(tempDirName, sourceFileNames.Count.ToString(), attach.FileName);
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tempFileName));
                            ((Attachment)attach).SaveAsFile(tempFileName);
                            sourceFileNames.Add(tempFileName);
                            Marshal.ReleaseComObject(attach);
                            attach = null;
                        }
                    }
                }
                if (sourceFileNames != null && sourceFileNames.Count > 0) {
                    foreach (string sourceFileName in sourceFileNames) {
                        // Sign-only output is a detached signature, so it gets .sig; any
                        // encrypting path produces .pgp.
                        string destinationFileName = encrypt ? sourceFileName + ".pgp" :
                        sourceFileName + ".sig";
                        using (FileStream outStream = new FileStream(destinationFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                            if (encrypt & sign) {
                                using (FileStream signingKeyStream = new FileStream(signingKey.FilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                                    // The two true values are armor and withIntegrityCheck,
                                    // matching the named arguments in EncryptReplaceBody.
                                    BRAVAVO.Logic.PGP.Utility.SignAndEncryptFile(sourceFileName, System.IO.Path.GetFileName(sourceFileName), signingKeyStream, outStream, passphrase, true, true, encryptionKeys);
                                }
                            } else if (encrypt) {
                                BRAVAVO.Logic.PGP.Utility.EncryptFile(sourceFileName, System.IO.Path.GetFileName(sourceFileName), outStream, true, true, encryptionKeys);
                            } else if (sign) {
                                using (Stream signingKeyStream = new FileStream(signingKey.FilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                                    DetachedSignatureProcessorEx.CreateSignature(sourceFileName, signingKeyStream, outStream, passphrase, true);
                                    signingKeyStream.Close();
                                }
                            }
                        }
                        // The output file is attached from its temporary path, so that file must
                        // still exist when this call runs.
                        attachments.Add(destinationFileName);
                    }
                }
                return di;
            } finally {
                // attach is still set only when a loop threw before releasing the current
                // attachment.
                if (attach != null) {
                    Marshal.ReleaseComObject(attach);
                    attach = null;
                }
                if (attachments != null) {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
                if (session != null) {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (item != null) {
                    Marshal.ReleaseComObject(item);
                    item = null;
                }
            }
        }

        /// <summary>
        /// Forces the item to plain text and writes its body to a temporary file, passing along any
        /// license notice. It then signs and/or encrypts that file into memory and puts the armored
        /// text back as the body.
        /// </summary>
        public static void EncryptReplaceBody(MailItem item, bool sign, bool encrypt, List<PgpPublicKey> encryptionKeys, KeyInfo signingKey, char[] passphrase) {
            Log.Debug("EncryptReplaceBody entry");
            string additionalBodyMsg = null;
            // Inside this branch the second condition is already true, so {1} is
            // msg_plain_encrypted_with; {0} names what was done: both, encrypted, signed, or
            // empty.
            if (LicManager.License == BRAVAVO.Logic.QLM.LicType.Expired || LicManager.License == LicType.Missing)
                additionalBodyMsg = string.Format(
                "\r\n_____________________________________________________________\r\n\r\n{0} {1}\r\n",
(encrypt ? sign ? Messages.msg_part_encrypted_and_signed1 : Messages.msg_part_encrypted : sign ? Messages.msg_part_signed : ""),
(LicManager.License == BRAVAVO.Logic.QLM.LicType.Expired || LicManager.License == LicType.Missing ? Messages.msg_plain_encrypted_with : string.Empty));
            BRAVAVO.Logic.OL.OutlookUtility.ForcePlain(item);
            string tempFileName = BRAVAVO.Logic.OL.OutlookUtility.WriteMessageBodyToTempFile(item, true, additionalBodyMsg);
            MemoryStream outStream = new MemoryStream();
            try {
                if (encrypt & sign) {
                    using (FileStream signingKeyStream = new FileStream(signingKey.FilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        Utility.SignAndEncryptFile(tempFileName, System.IO.Path.GetFileName(tempFileName), signingKeyStream, outStream, passphrase, armor: true, withIntegrityCheck: true, encryptionKeys: encryptionKeys);
                    }
                } else if (encrypt) {
                    Utility.EncryptFile(tempFileName, System.IO.Path.GetFileName(tempFileName), outStream, true, true, encryptionKeys);
                } else if (sign) {
                    using (FileStream signingKeyStream = new FileStream(signingKey.FilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        // 65001 is the UTF-8 code page, matching the UTF-8 decoding used when the
                        // clear-signed text becomes the body.
                        item.InternetCodepage = 65001;
                        ClearSignedFileProcessorEx.SignFile(tempFileName, signingKeyStream, outStream, passphrase, Org.BouncyCastle.Bcpg.HashAlgorithmTag.Sha256);
                    }
                }
            } finally {
                FileInfo tempFile = new FileInfo(tempFileName);
                // The plaintext temp copy is deleted once the output is held in memory, or when
                // signing or encryption throws.
                if (tempFile.Exists) tempFile.Delete();
            }
            // The output is read back as UTF-8 text and set as a plain-format body.
            outStream.Position = 0;
            item.BodyFormat = OlBodyFormat.olFormatPlain;
            item.Body = Encoding.UTF8.GetString(outStream.ToArray());
            outStream.Close();
            outStream = null;
        }
        /// <summary>
        /// Converts the whole item to a MIME file in tempDirName, taking the subject protection
        /// options into account. That file is processed into encrypted.eml.pgp, which then replaces
        /// all attachments, and the HTML body is reduced to a short notice. The .pgp name is used
        /// even in the sign-only case. The caller supplies tempDirName, and it is created if it
        /// does not exist.
        /// </summary>
        public static void EncryptMessageMultipartMime(MailItem item, bool sign, bool encrypt, List<PgpPublicKey> encryptionKeys, KeyInfo signingKey, char[] passphrase, string tempDirName) {
            Log.DebugFormat("EncryptMessageMultipartMime enter");
            Attachments attachments = null;
            Attachment attach = null;
            try {
                DirectoryInfo di = new DirectoryInfo(tempDirName);
                if (!di.Exists) di.Create();
                string tempMailFile = BRAVAVO.Logic.MIME.MailItemToMultipartMimeConverter.Convert(item, tempDirName, Options.Default.ProtectSubject, Options.Default.SubjectReplacementString);
                string tempFileName = System.IO.Path.Combine(tempDirName, "encrypted.eml.pgp");
                if (encrypt & sign) {
                    using (FileStream signingKeyStream = new FileStream(signingKey.FilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        using (FileStream outStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                            Utility.SignAndEncryptFile(tempMailFile, System.IO.Path.GetFileName(tempMailFile), signingKeyStream, outStream, passphrase, true, true, encryptionKeys);
                        }
                    }
                } else if (encrypt) {
                    using (FileStream outStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                        Utility.EncryptFile(tempMailFile, System.IO.Path.GetFileName(tempMailFile), outStream, true, true, encryptionKeys);
                    }
                } else if (sign) {
                    using (FileStream signingKeyStream = new FileStream(signingKey.FilePath, FileMode.Open, FileAccess.Read, FileShare.None)) {
                        using (FileStream outStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                            Utility.SignFile(tempMailFile, System.IO.Path.GetFileName(tempMailFile), signingKeyStream, outStream, passphrase, true);
                        }
                    }
                }
                // Every existing attachment is removed, because the MIME file already carries
                // them.
                attachments = ((Attachments)item.Attachments);
                if (attachments != null) {
                    while (attachments.Count > 0) {
                        attachments.Remove(1);
                    }
                }
                attach = attachments.Add(tempFileName, Type.Missing, Type.Missing, Type.Missing);
                // The notice picks msg_part_encrypted_and_signed1, msg_part_encrypted,
                // msg_part_signed or nothing from the flags, followed by msg_html_encrypted_with
                // when the license is Expired or Missing.
                item.HTMLBody = string.Format("<html><head></head><body>{0} {1}</body></html>", (encrypt ? sign ? Messages.msg_part_encrypted_and_signed1 : Messages.msg_part_encrypted : sign ? Messages.msg_part_signed : ""),
(LicManager.License == BRAVAVO.Logic.QLM.LicType.Expired || LicManager.License == LicType.Missing ? Messages.msg_html_encrypted_with : string.Empty));
            } finally {
                if (attach != null) {
                    Marshal.ReleaseComObject(attach);
                    attach = null;
                }
                if (attachments != null) {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
        }
    }

    /// <summary>
    /// Carries only a message; nothing in these methods throws it.
    /// </summary>
    public class PassphraseNotProvidedException : System.Exception {
        public PassphraseNotProvidedException(string message) : base(message) { }
    }
}
