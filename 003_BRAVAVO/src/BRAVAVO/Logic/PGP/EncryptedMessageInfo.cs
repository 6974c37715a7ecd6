/*
 * Data holders and helpers for PGP message handling. EncryptedMessageInfo records how a message
 * carries its PGP content, MessageDecryptionResult and MessageBodyDecryptionResult carry
 * decryption outcomes, and VerificationReport turns signature checks into text. KeyIdComparer
 * compares KeyInfo by key ID, and the two SecureRandom subclasses hand BouncyCastle
 * caller-supplied bytes instead of fresh randomness.
 */
using System;
using System.Collections.Generic;
using MimeKit;
using System.Windows.Forms;
using BRAVAVO.Res;
using System.IO;
using BRAVAVO.Logic.OL;
using Redemption;
using log4net;
using AddinExpress.OL;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Bcpg.Sig;


namespace BRAVAVO.Logic.PGP
{
    public class EncryptedMessageInfo
    {
        public bool BrokenFromatting { get; set; }

        public EncMsgTransport EncMsgTransport { get; set; }

        public bool Encrypted { get; set; }

        public bool Signed { get; set; }

        public string EncryptedAttachmentTempPath { get; set; }

        public string PGPInlinePart { get; set; }

        /// <summary>
        /// No constructor sets this property or WasSigned, so both stay false until assigned
        /// through their setters.
        /// </summary>
        public bool WasEncrypted { get; set; }

        public bool WasSigned { get; set; }


        public EncryptedMessageInfo(EncMsgTransport encMsgTransport, bool encrypted, bool signed)
        {
            this.EncMsgTransport = encMsgTransport;
            this.Encrypted = encrypted;
            this.Signed = signed;
        }


        public EncryptedMessageInfo(EncMsgTransport encMsgTransport, bool encrypted, bool signed, string encryptedAttachmentTempPath)
        {
            this.EncMsgTransport = encMsgTransport;
            this.Encrypted = encrypted;
            this.Signed = signed;
            this.EncryptedAttachmentTempPath = encryptedAttachmentTempPath;
        }

        /// <summary>
        /// This inline form fills PGPInlinePart and leaves EncryptedAttachmentTempPath null; the
        /// attachment-file constructor does the reverse.
        /// </summary>
        public EncryptedMessageInfo(EncMsgTransport encMsgTransport, string pgpInlinePart, bool encrypted, bool signed, bool brokenFormatting)
        {
            this.EncMsgTransport = encMsgTransport;
            this.Encrypted = encrypted;
            this.Signed = signed;
            this.PGPInlinePart = pgpInlinePart;
            this.BrokenFromatting = brokenFormatting;
        }

    }

    public class MessageDecryptionResult
    {
        public DecryptionVerificationResult Result { get; set; }

        /// <summary>
        /// If message is encrypted in file, this is file path to decrypted file. Otherwise null
        /// </summary>
        public String TempDecryptedFilePath { get; set; }

        /// <summary>
        /// If message is inline, this is decryption message body
        /// </summary>
        public string DecryptedBody { get; set; }

        public List<AttachmentDecryptionResult> DecryptedAttachmentList { get; set; }

        /// <summary>
        /// Returns null when Result or Result.Verified is null. Otherwise it gives the message line
        /// and its signature info, then one formatted line plus signature info for each attachment.
        /// Example: Verified true gives msg_confirm_sig_verification followed by "True".
        /// </summary>
        public string VerificationReport
        {
            get
            {
                if (Result != null)
                {
                    if (Result.Verified.HasValue)
                    {
                        string report = Messages.msg_confirm_sig_verification + Result.Verified;
                        report += "\r\n" + Result.SignatureInfo;

                        if (DecryptedAttachmentList != null)
                        {
                            // Attachment lines appear only when the message-level Verified has a
                            // value; an attachment whose own Verified is null is formatted as
                            // empty text.
                            foreach (AttachmentDecryptionResult attachmentDecryptionResult in DecryptedAttachmentList)
                            {
                                report += String.Format(Messages.msg_confirm_att_sig_verification, Path.GetFileName(attachmentDecryptionResult.TempDecryptedFilePath), attachmentDecryptionResult.DecryptionVerificationResult.Verified);
                                report += "\r\n" + attachmentDecryptionResult.DecryptionVerificationResult.SignatureInfo; 
                            }
                        }

                        return report;
                    }
                }

                return null;
            }
        }

        public MessageDecryptionResult(DecryptionVerificationResult result, string tempDecryptedFilePath, string decryptedBody, List<AttachmentDecryptionResult> decryptedAttachmentList)
        {
            this.Result = result;
            this.TempDecryptedFilePath = tempDecryptedFilePath;
            this.DecryptedBody = decryptedBody;
            this.DecryptedAttachmentList = decryptedAttachmentList;
        }  

    }

    public class MessageBodyDecryptionResult
    {
        /// <summary>
        /// Indikujes if message body decryption was successfull
        /// </summary>
        public bool Success { get; set; }
        
        public string Body { get; set; }

        public MessageBodyDecryptionResult(bool success, string body)
        {
            this.Success = success;
            this.Body = body;
        }

        /// <summary>
        /// Leaves Success false and Body null.
        /// </summary>
        public MessageBodyDecryptionResult()
        {
        }

    }

    /// <summary>
    /// Two KeyInfo values are equal when their KeyId values match, whatever their other fields
    /// hold; GetHashCode uses the same KeyId, as hashing collections require.
    /// </summary>
    public class KeyIdComparer : IEqualityComparer<KeyInfo>
    {
        #region IEqualityComparer<KeyInfo> Members

        public bool Equals(KeyInfo x, KeyInfo y)
        {
            return x.KeyId == y.KeyId;
        }

        public int GetHashCode(KeyInfo obj)
        {
            return obj.KeyId.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Carries no data; handlers learn only that the event happened.
    /// </summary>
    public class EncryptedMessageProcessedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Random source that hands out the bytes it was given.
    /// </summary>
    internal class FixedSecureRandom : SecureRandom
    {
        private readonly byte[] _data;

        protected FixedSecureRandom(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Copies the first bytes.Length bytes of _data on every call, so repeated calls give the
        /// same bytes; _data must be at least as long as the request, or Array.Copy throws.
        /// </summary>
        public override void NextBytes(byte[] bytes)
        {
            Array.Copy(_data, bytes, bytes.Length);
        }
    }

    internal class DsaTestSecureRandom : FixedSecureRandom
    {
        /// <summary>
        /// Returns length random bytes with the first byte overwritten by prefix; length must be at
        /// least 1. Example: prefix 1 and length 4 give 1 followed by three random bytes.
        /// </summary>
        public static byte[] GetRandomByteArray(byte prefix, int length)
        {
            byte[] buffer = new byte[length];
            SecureRandom rand = new SecureRandom();
            rand.NextBytes(buffer);
            buffer[0] = prefix;

            return buffer;
        }

        /// <summary>
        /// The clone keeps later changes to the caller's array out of what NextBytes returns.
        /// </summary>
        public DsaTestSecureRandom(byte[] value) 
            : base(Arrays.Clone(value))
        {
        }

        private bool first = true; 

        /// <summary>
        /// Only an instance's first call returns the stored bytes. Every later call leaves the
        /// buffer as passed in, except that its last byte becomes 2; for example, {5,6,7} becomes
        /// {5,6,2}.
        /// </summary>
        public override void NextBytes(byte[] bytes)
        {
            if (first)
            {
                base.NextBytes(bytes);
                first = false;
                return;
            }

            bytes[bytes.Length - 1] = 2;
        }
    }

}
