/*
 * Describes one OpenPGP key as flat fields that the rest of the program reads: its id, algorithm
 * name, joined user IDs, fingerprint, dates, revocation and the key-ring file it came from. The
 * static factories pull these values out of a BouncyCastle public or secret key. FromPGPRingPath
 * opens a ring file, picks the parser by extension and hands the parsed key to one of those
 * factories. Dates are held as UTC and converted to local time on read, and Expired compares that
 * local value with the local clock. ToPgpPublicKeyRing and ToPgpSecretKeyRing go the other way and
 * re-read the whole ring from FilePath.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.Encoders;
using System.IO;
using Org.BouncyCastle.Bcpg;

namespace BRAVAVO.Logic.PGP
{
    public class KeyInfo
    {
        /// <summary>
        /// True if this UID is already loaded in RAM
        /// </summary>
        public bool RAMStore { get; set; }
        /// <summary>
        /// Formatted from LongKeyId in the constructor with Constants.KeyIdNumberFormat;
        /// KeyInfoKeyIdComparer matches on it and the key-server refresh sends it as the lookup id.
        /// </summary>
        public string KeyId { get; set; }
        /// <summary>
        /// The last eight characters of KeyId, cut in the constructor.
        /// </summary>
        public string KeyId4b { get; set; }
        /// <summary>
        /// Algorithm name that Utility.GetAlgorithm derives from the key's algorithm tag.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// UserId - Name and Email
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// hex string
        /// </summary>
        public string Fingerprint { get; set; }
        /// <summary>
        /// Ring file the key was read from; both To... methods reopen it, so it must still exist
        /// and be readable.
        /// </summary>
        public string FilePath { get; set; }
        public bool IsSecretKey { get; set; }
        public bool Revoked { get; set; }
        /// <summary>
        /// Treated as UTC by CreationDateLocal.
        /// </summary>
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Null when the key has no validity period; otherwise creation time plus the key's valid
        /// seconds, in UTC.
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }
        public long LongKeyId { get; set; }

        /// <summary>
        /// If expiration time == null, then expired always == false
        /// </summary>
        public bool Expired
        {
            get
            {
                if (this.ExpirationDateTime == null)
                {
                    return false;
                }
                // Both sides are local time; e.g. an expiry of 12:00 UTC seen at UTC+2 becomes
                // 14:00 and is compared with the local 14:00-style clock.
                return this.ExpirationDateTimeLocal < DateTime.Now;
            }
        }
        /// <summary>
        /// Local timezone !
        /// </summary>
        public DateTime CreationDateLocal
        {
            get
            {
                return TimeZoneInfo.ConvertTimeFromUtc(this.CreationDate, TimeZoneInfo.Local);
            }
        }
        /// <summary>
        /// Local timezone
        /// </summary>
        public DateTime? ExpirationDateTimeLocal
        {
            get
            {
                if (this.ExpirationDateTime == null)
                {
                    return null;
                }
                return TimeZoneInfo.ConvertTimeFromUtc(this.ExpirationDateTime.Value, TimeZoneInfo.Local);
            }
        }

        /// <summary>
        /// Combination UserId + KeyId4b
        /// </summary>
        public string UserIdKeyIdString
        {
            get
            {
                // With several user IDs, UserId already holds them all joined by
                // MultipleUidSeparator, so the short id follows the whole list.
                return this.UserId + Constants.UserId_KeyIdSeparator + this.KeyId4b;
            }
        }

        public KeyInfo(long longKeyId, string type, string userId, string fingerprint, string filePath, bool isSecretKey, bool revoked, DateTime creationDateTime, DateTime? expirationDateTime, bool pRAMStore = false)
        {
            this.RAMStore = pRAMStore;
            this.LongKeyId = longKeyId;
            this.KeyId = longKeyId.ToString(Constants.KeyIdNumberFormat);
            this.Type = type;
            this.UserId = userId;
            this.Fingerprint = fingerprint;
            this.FilePath = filePath;
            this.IsSecretKey = isSecretKey;
            this.Revoked = revoked;
            // KeyId must be at least eight characters long, or Substring throws; e.g. a
            // 16-character KeyId yields its characters 8 to 15.
            this.KeyId4b = this.KeyId.Substring(this.KeyId.Length - 8, 8);
            this.CreationDate = creationDateTime;
            this.ExpirationDateTime = expirationDateTime;
        }

        public PgpPublicKeyRing ToPgpPublicKeyRing()
        {
            PgpPublicKeyRing ret = null;
            // FileShare.None opens the file exclusively, so the read fails while another handle
            // holds it; the ring is fully parsed before the using block closes the stream.
            using (var inputStream = new FileStream(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {

                // GetDecoderStream accepts both ASCII-armored and binary ring data.
                ret = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(inputStream));
            }
            return ret;
        }

        public PgpSecretKeyRing ToPgpSecretKeyRing()
        {
            PgpSecretKeyRing ret = null;
            using (var inputStream = new FileStream(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {

                // Same as ToPgpPublicKeyRing, but the file must hold a secret ring; parsing does
                // not unlock the secret keys.
                ret = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(inputStream));
            }
            return ret;
        }



        /// <summary>
        /// Extracts info from PGP public key
        /// </summary>
        public static KeyInfo FromPGPPublicKey(PgpPublicKey pubKey, string filePath, bool ramKeyStore)
        {

            StringBuilder sb = new StringBuilder();
            bool first = true;
            // User IDs are joined in ring order with MultipleUidSeparator between them and none
            // before the first; a key with no user IDs gives an empty string.
            foreach (string s in pubKey.GetUserIds())
            {
                if (!first)
                {
                    sb.Append(Constants.MultipleUidSeparator);
                }
                sb.Append(s);
                first = false;
            }
            // Zero valid seconds means the key never expires; e.g. 86400 valid seconds puts the
            // expiry one day after CreationTime.
            DateTime? expDateTime = (pubKey.GetValidSeconds() == 0) ? null : (DateTime?)pubKey.CreationTime.AddSeconds(pubKey.GetValidSeconds());

            // The fingerprint is kept as hex text, and IsSecretKey is false because only public
            // material was read.
            return new KeyInfo(pubKey.KeyId, Utility.GetAlgorithm(pubKey.Algorithm), sb.ToString(), Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(pubKey.GetFingerprint()), filePath, false, pubKey.IsRevoked(), pubKey.CreationTime, expDateTime, ramKeyStore);
        }

        /// <summary>
        /// Extracts info from pgp secret key
        /// </summary>
        public static KeyInfo FromPGPSecretKey(PgpSecretKey secretKey, string fileName, bool ramKeyStore)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string s in secretKey.UserIds)
            {
                if (!first)
                {
                    sb.Append(Constants.MultipleUidSeparator);
                }
                sb.Append(s);
                first = false;
            }
            // Expiry and revocation come from the public half of the secret key, with the same
            // zero-means-never rule as FromPGPPublicKey.
            DateTime? expDateTime = (secretKey.PublicKey.GetValidSeconds() == 0) ? null : (DateTime?)secretKey.PublicKey.CreationTime.AddSeconds(secretKey.PublicKey.GetValidSeconds());
            return new KeyInfo(secretKey.KeyId, Utility.GetAlgorithm(secretKey.PublicKey.Algorithm), sb.ToString(), Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(secretKey.PublicKey.GetFingerprint()), fileName, true, secretKey.PublicKey.IsRevoked(), secretKey.PublicKey.CreationTime, expDateTime, false);
        }

        /// <summary>
        /// Создает KeyInfo объект из путьа к PGP файлу
        /// </summary>
        public static KeyInfo FromPGPRingPath(string path)
        {
            FileInfo f = new FileInfo(path);
            // Extensions are compared as exact strings, so a differently cased extension falls
            // through to the probing branch.
            if (f.Extension == Constants.SecKeyRingExtension)
            {
                //Форматирование имени файла закрытого ключа
                using (FileStream fs = f.OpenRead())
                {
                    PgpSecretKeyRing collection = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(fs));
                    // GetSecretKey returns the ring's first secret key, which is the master key.
                    PgpSecretKey key = collection.GetSecretKey();
                    return FromPGPSecretKey(key, path, false);
                }
            }
            else if (f.Extension == Constants.PubKeyRingExtension)
            {
                //Форматирование имени файла открытого ключа
                using (FileStream fs = f.OpenRead())
                {
                    PgpPublicKeyRing collection = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(fs));
                    PgpPublicKey key = KeysUtility.GetMasterPgpPublicKey(collection);

                    // The public branches store the absolute FullName, while the secret branches
                    // store path as it was passed in.
                    return FromPGPPublicKey(key, f.FullName, false);
                }
            }
            else
            {
                //Неизвестное расширение - нужно определить, это открытый ключ или закрытый        
                try
                {
                    // An unknown extension is tried as a public ring first.
                    using (FileStream fs = f.OpenRead())
                    {
                        PgpPublicKeyRing collection = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(fs));
                        PgpPublicKey key = KeysUtility.GetMasterPgpPublicKey(collection);

                        return FromPGPPublicKey(key, f.FullName, false);
                    }
                }
                catch (IOException)
                {
                    using (FileStream fs = f.OpenRead())
                    {
                        PgpSecretKeyRing collection = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(fs));
                        PgpSecretKey key = collection.GetSecretKey();

                        return FromPGPSecretKey(key, path, false);
                    }
                }
            }

        }
    }
}
