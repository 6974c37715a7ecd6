namespace BRAVAVO.Logic.PGP
{
    using System;
    using System.Linq;
    using Org.BouncyCastle;
    using Org.BouncyCastle.Bcpg;
    using Org.BouncyCastle.Bcpg.OpenPgp;
    using System.IO;
    using System.Windows.Forms;
    using log4net;
    using global::Localization;

    public class PgpExampleUtilities
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PgpExampleUtilities));

        /// <summary>
        /// Compresses an input file with the specified compressoin algorithm
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="algorithm"></param>
        /// <returns></returns>
        internal static byte[] CompressFile(string fileName, CompressionAlgorithmTag algorithm)
        {
            MemoryStream bOut = new MemoryStream();

            PgpCompressedDataGenerator comData = new PgpCompressedDataGenerator(algorithm);
            // Writes the file as a binary literal packet inside the compressed packet. The
            // generator must be closed before ToArray, or the compressed data is left incomplete.
            PgpUtilities.WriteFileToLiteralData(comData.Open(bOut), PgpLiteralData.Binary, new FileInfo(fileName));

            comData.Close();

            return bOut.ToArray();
        }

        /// <summary>
        /// Find and extract a private key with the given secret key ring, based on the key ID
        /// </summary>
        /// <param name="secretKeyRing">The specified secret key ring</param>
        /// <param name="keyId">The id of the key to extract</param>
        /// <param name="pass">The password to use for extraction</param>
        /// <returns>A PGP private key</returns>
        internal static PgpPrivateKey ExtractPrivateKey(PgpSecretKeyRing secretKeyRing, long keyId, char[] pass)
        {
            PgpSecretKey secretKeyFromRing = secretKeyRing.GetSecretKey(keyId);
            // The logged flag is true when the key was not found.
            log.DebugFormat("Find private key with key id: {0} with result {1}", keyId.ToString(ResourceStrings.BB()), secretKeyFromRing == null);
            if (secretKeyFromRing == null)
            {
                return null;
            }
            else
            {
                // The passphrase is read as UTF-8; a wrong one makes Bouncy Castle throw rather
                // than return null.
                return secretKeyFromRing.ExtractPrivateKeyUtf8(pass);
            }
        }

        /// <summary>
        /// Read a public key from the specified file path
        /// </summary>
        /// <param name="filePath">The file to read from</param>
        /// <returns>A PGP public key</returns>
        internal static PgpPublicKey LoadPublicKey(string filePath)
        {
            using (Stream keyIn = File.OpenRead(filePath))
            {
                return ReadPublicKey(keyIn);
            }
        }

        /// <summary>
        /// Read a public key from the specified input stream
        /// </summary>
        /// <param name="keyIn">The input stream to use</param>
        /// <returns>A PGP public key</returns>
        internal static PgpPublicKey ReadPublicKey(Stream keyIn)
        {
            PgpPublicKeyRingBundle pgpPub = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));

            //
            // we just loop through the collection till we find a key suitable for encryption, in the real
            // world you would probably want to be a bit smarter about this.
            //

            foreach (PgpPublicKeyRing kRing in pgpPub.GetKeyRings())
            {
                foreach (PgpPublicKey k in kRing.GetPublicKeys())
                {
                    // Returns the first encryption-capable key in bundle order, which may be a
                    // subkey rather than the primary key.
                    if (k.IsEncryptionKey)
                    {
                        return k;
                    }
                }
            }

            throw new ArgumentException("No encryption key found in public key ring.");
        }
        
        /// <summary>
        /// Read the first PGP secret key that can be used for signing from the specified input stream
        /// </summary>
        /// <param name="keyIn">The specified input stream</param>
        /// <returns>The first PGP secret key that can be used for signing</returns>
        internal static PgpSecretKey ReadSecretKey(Stream keyIn)
        {
            PgpSecretKeyRingBundle ringBundle = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
            foreach (PgpSecretKeyRing keyRing in ringBundle.GetKeyRings())
            {
                foreach (PgpSecretKey secretKey in keyRing.GetSecretKeys())
                {
                    // Skips keys whose private part is absent, such as stub entries that cannot
                    // sign.
                    if (secretKey.IsSigningKey && !secretKey.IsPrivateKeyEmpty)
                        return secretKey;
                }
            }
            throw new ArgumentException("No signing key found in secret key ring.");
        }
    }
}
