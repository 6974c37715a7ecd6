using System;
using BRAVAVO.GUI;
using Support;

namespace BRAVAVO.Logic.PGP
{
    /// <summary>
    /// Defines a signature information that can be output for Sign and signVerfy operations
    /// </summary>
    public class SignatureInfo
    {
        private KeyInfo keyInfo;
        /// <summary>
        /// Key information of the signing key
        /// </summary>
        public KeyInfo KeyInfo
        {
            get { return keyInfo; }
            set { keyInfo = value; }
        }

        private DateTime signedOn;

        /// <summary>
        /// The date and time this document was signed
        /// </summary>
        public DateTime SignedOn
        {
            get { return signedOn; }
            set { signedOn = value; }
        }

        private string keyId;
        /// <summary>
        /// The ID of the key this document was signed with
        /// </summary>
        public string KeyId
        {
            get { return keyId; }
            set { keyId = value; }
        }

        private string hashAlgorythm;
        /// <summary>
        /// The hash algory formatted as string
        /// </summary>
        public string HashAlgorythm
        {
            get { return hashAlgorythm; }
            set { hashAlgorythm = value; }
        }

        private string signatureType;

        /// <summary>
        /// The signature type formated as string
        /// </summary>
        public string SignatureType
        {
            get { return signatureType; }
            set { signatureType = value; }
        }

        private string userID;
        /// <summary>
        /// The user ID of the user that was used to sign the document
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        /// <summary>
        /// Creates the signature info
        /// </summary>
        public SignatureInfo(DateTime signedOn, string keyId, string hashAlgorythm, string signatureType, string userID)
        {
            SignedOn = signedOn;
            KeyId = keyId;
            HashAlgorythm = hashAlgorythm;
            SignatureType = signatureType;
            UserID = userID;
        }

        /// <summary>
        /// Gives the representtion of the object as a string
        /// </summary>
        /// <returns>A string representation of SignatureInfo instance</returns>
        public override string ToString()
        {
            // The signer's user ID appears only when KeyInfo has been set after construction,
            // because the constructor never sets it.
            if (KeyInfo == null)
                return string.Format(StringResources.LocalizedText87(), SignedOn, KeyId,
                    HashAlgorythm, SignatureType);
            else
                return string.Format(StringResources.LocalizedText88(), SignedOn, KeyId, HashAlgorythm, SignatureType, KeyInfo.UserId);
        }
    }
}
