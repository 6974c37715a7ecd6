using System;
using System.Collections.Generic;
using System.IO;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using Org.BouncyCastle.Bcpg.OpenPgp;
using OL = Microsoft.Office.Interop.Outlook;

namespace Support
{
    /// <summary>
    /// Protects a mail through MessageEncryptor and reports how it went; a signing passphrase that
    /// does not open the key is reported as WrongPassphrase before anything is changed.
    /// </summary>
    internal static class MailFileProcessor
    {
        internal static EncryptSignFileResult EncryptSignMailAttachments(OL.MailItem item, bool sign, bool encrypt, List<PgpPublicKey> keys, KeyInfo signingKey, char[] passphrase, string tempDirName)
        {
            return Run(sign, encrypt, signingKey, passphrase, () => MessageEncryptor.EncryptMessageMultipartMime(item, sign, encrypt, keys, signingKey, passphrase, tempDirName));
        }

        internal static EncryptSignFileResult EncryptSignMailBody(OL.MailItem item, bool sign, bool encrypt, List<PgpPublicKey> keys, KeyInfo signingKey, char[] passphrase)
        {
            return Run(sign, encrypt, signingKey, passphrase, () => MessageEncryptor.EncryptReplaceBody(item, sign, encrypt, keys, signingKey, passphrase));
        }

        /// <summary>
        /// Replaces the attachments with their protected copies; the returned working folder is the
        /// caller's to delete.
        /// </summary>
        internal static DirectoryInfo EncryptAttachmentsToTempDirectory(string entryId, bool sign, bool encrypt, List<PgpPublicKey> keys, KeyInfo signingKey, char[] passphrase)
        {
            return sign || encrypt ? MessageEncryptor.EncryptReplaceAttachments(entryId, sign, encrypt, keys, signingKey, passphrase) : null;
        }

        /// <summary>
        /// With neither flag (the user chose to send without the missing keys) the mail stays as written.
        /// </summary>
        private static EncryptSignFileResult Run(bool sign, bool encrypt, KeyInfo signingKey, char[] passphrase, Action protect)
        {
            if (!sign && !encrypt)
                return new EncryptSignFileResult { Success = true };
            string message = null;
            if (sign && !KeysUtility.IsPassphraseValidForKey(signingKey.FilePath, passphrase, ref message))
                return new EncryptSignFileResult { ErrorMessage = message, WrongPassphrase = true };
            try
            {
                protect();
                return new EncryptSignFileResult { Success = true };
            }
            catch (PgpException e)
            {
                return new EncryptSignFileResult { ErrorMessage = e.Message };
            }
        }
    }
}
