using BRAVAVO.Logic.PGP;

namespace BRAVAVO.Logic
{
    /// <summary>
    /// Outcome of a decryption and/or verification. Decrypted and Verified are null when the data
    /// was not encrypted or not signed, false when that step failed.
    /// </summary>
    public class DecryptionVerificationResult
    {
        public DecryptionVerificationResult(bool? decrypted, bool? verified, string message, SignatureInfo signatureInfo, bool passphraseProvided, bool integrityProtected, bool integrityVerified, bool passphraseError = false)
        {
            Decrypted = decrypted;
            Verified = verified;
            Message = message;
            SignatureInfo = signatureInfo;
            PassphraseProvided = passphraseProvided;
            IntegrityProtected = integrityProtected;
            IntegrityVerified = integrityVerified;
            PassphraseError = passphraseError;
        }

        public bool? Decrypted { get; }
        public bool? Verified { get; }
        public string Message { get; }
        public SignatureInfo SignatureInfo { get; }
        public bool PassphraseProvided { get; }
        public bool IntegrityProtected { get; }
        public bool IntegrityVerified { get; }
        public bool PassphraseError { get; }

        /// <summary>
        /// Nothing failed and at least one of decryption or verification took place.
        /// </summary>
        public bool Success => Decrypted != false && Verified != false && (Decrypted == true || Verified == true);
    }

    public class EncryptSignFileResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public bool WrongPassphrase { get; set; }
    }
}
