using BRAVAVO.Logic.PGP;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// A key of the key manager: the public ring's KeyInfo, plus the secret ring's when the key
    /// pair is held.
    /// </summary>
    public class KeyManagementEntry : KeyInfo
    {
        public KeyManagementEntry(KeyInfo publicKeyInfo, KeyInfo secretKeyInfo)
            : base(publicKeyInfo.LongKeyId, publicKeyInfo.Type, publicKeyInfo.UserId, publicKeyInfo.Fingerprint, publicKeyInfo.FilePath, publicKeyInfo.IsSecretKey, publicKeyInfo.Revoked, publicKeyInfo.CreationDate, publicKeyInfo.ExpirationDateTime, publicKeyInfo.RAMStore)
        {
            SecretKeyInfo = secretKeyInfo;
        }

        public KeyInfo SecretKeyInfo { get; }
        public bool SecretKeyAvailable => SecretKeyInfo != null;
        public string PublicKeyFilePath => FilePath;
        public string SecretKeyFilePath => SecretKeyInfo?.FilePath;
    }
}
