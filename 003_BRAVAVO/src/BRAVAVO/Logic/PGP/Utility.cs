/*
 * Builds OpenPGP output with BouncyCastle: signed, encrypted, or signed and encrypted, plus
 * standalone compress and decompress helpers and localized names for key algorithms. The file
 * methods open the input, take its last-write time as the embedded modification time and hand off
 * to the matching stream method. The stream methods stack their streams from the outside in:
 * optional ASCII armor, then encryption to each recipient key when encrypting, then Zip
 * compression, then a binary literal packet. They write the input through the innermost stream and
 * close the stack from the inside out. Signing puts a one-pass signature packet before the literal
 * packet and the finished signature after it, and both are fed the same input bytes. Only
 * EncryptAndSignStream turns a PgpException into a failed result, and SignAndEncryptFile turns
 * that result back into an exception.
 */
using System;
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.Utilities.IO.Pem;
using System.Security.Cryptography;
using System.Collections.Generic;
using Org.BouncyCastle.Bcpg.Sig;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Localization;

namespace BRAVAVO.Logic.PGP
{
    public class Utility
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(Utility));

        /// <summary>
        /// Maps an OpenPGP public-key algorithm tag to a localized display string; any tag without
        /// its own case gets the unknown-type string.
        /// </summary>
        public static string GetAlgorithm(PublicKeyAlgorithmTag algId)
        {
            switch (algId)
            {
                case PublicKeyAlgorithmTag.RsaGeneral:
                    return ResourceStrings.SignatureTypeRSA_GENERAL();
                case PublicKeyAlgorithmTag.RsaEncrypt:
                    return ResourceStrings.SignatureTypeRSA_ENCRYPT();
                case PublicKeyAlgorithmTag.RsaSign:
                    return ResourceStrings.SignatureTypeRSA_SIGN();
                case PublicKeyAlgorithmTag.ElGamalEncrypt:
                    return ResourceStrings.SignatureTypeELGAMAL_ENCRYPT();
                case PublicKeyAlgorithmTag.Dsa:
                    return ResourceStrings.SignatureTypeDSA();
                case PublicKeyAlgorithmTag.ECDH:
                    return ResourceStrings.SignatureTypeEC();
                case PublicKeyAlgorithmTag.ECDsa:
                    return ResourceStrings.SignatureTypeELGAMAL_ENCRYPT2();
                case PublicKeyAlgorithmTag.ElGamalGeneral:
                    return ResourceStrings.SignatureTypeELGAMAL_GENERAL();
                case PublicKeyAlgorithmTag.DiffieHellman:
                    return ResourceStrings.SignatureTypeDIFFIE_HELLMAN();
                default: return ResourceStrings.SignatureTypeUNKNOWN();
            }
        }

        /// <summary>
        /// Compress file.
        /// </summary>
        public static void Compress(string inputFileName, string outFileName)
        {
            // Both files are opened with FileShare.None, so the call fails if the file is already
            // open elsewhere, and FileMode.Create truncates an existing output file.
            using (FileStream inputFileStream = new FileStream(inputFileName, FileMode.Open, FileAccess.Read, FileShare.None))
            using (FileStream outputFileStream = new FileStream(outFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Compress(inputFileStream, outputFileStream);
                outputFileStream.Flush();
                outputFileStream.Close();
            }
        }

        /// <summary>
        /// Decompress file.
        /// </summary>
        public static void Decompress(string inputFileName, string outFileName)
        {
            // Same locking as Compress; the input must begin with a compressed-data packet, such
            // as the one Compress writes.
            using (FileStream inputFileStream = new FileStream(inputFileName, FileMode.Open, FileAccess.Read, FileShare.None))
            using (FileStream outputFileStream = new FileStream(outFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Decompress(inputFileStream, outputFileStream);
                inputFileStream.Close();
                outputFileStream.Close();
            }
        }

        private static void Compress(Stream stream, Stream outputStream)
        {
            // ZLib is used here, while the signed and encrypted paths use Zip; Decompress reads
            // either because it only needs a compressed-data packet.
            PgpCompressedDataGenerator eDataGenerator = new PgpCompressedDataGenerator(CompressionAlgorithmTag.ZLib);
            // The parameter is reassigned to the compressing stream, so CopyTo below writes
            // through the compressor instead of straight to the file.
            outputStream = eDataGenerator.Open(new FilterStream(outputStream));
            stream.CopyTo(outputStream);
            // Closing the generator finishes the compressed packet, so the flushes after it come
            // once every compressed byte has been passed down.
            eDataGenerator.Close();
            stream.Flush();
            outputStream.Flush();
        }

        private static void Decompress(Stream inputStream, Stream outputStream)
        {
            // Only the first packet is read and cast to PgpCompressedData; an empty input or a
            // different first packet ends in an exception instead of output, and packets after the
            // first are ignored.
            Stream graph = ((PgpCompressedData)new PgpObjectFactory(inputStream).NextPgpObject()).GetDataStream();
            // The data stream decompresses as it is read; for input made by Compress this gives
            // back the original file bytes, since Compress puts no literal packet inside.
            Streams.PipeAll(graph, outputStream);
            graph.Flush();
            outputStream.Flush();
        }

        internal static EncryptSignFileResult EncryptAndSignFile(string filePath, string embeddedFileName, Stream keyIn, Stream outputStream, char[] passphrase, bool armor, bool withIntegrityCheck, List<PgpPublicKey> publicKeyEncryptionKeys)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            EncryptSignFileResult result = null;
            using (Stream input = fileInfo.OpenRead())
            {
                // The file's last-write time becomes the literal packet's modification time; the
                // using block closes the input even if EncryptAndSignStream throws.
                result = EncryptAndSignStream(input, embeddedFileName, fileInfo.LastWriteTime, keyIn, outputStream, passphrase, armor, withIntegrityCheck, publicKeyEncryptionKeys);
                input.Close();
            }

            return result;
        }
        /// <summary>
        /// Signs with the first signing key found in keyIn and encrypts to every key in the list in
        /// a single pass over the input; a PgpException anywhere in the pipeline becomes a result
        /// with Success false, while any other exception reaches the caller.
        /// </summary>
        internal static EncryptSignFileResult EncryptAndSignStream(Stream inputStream, string embeddedFileName, DateTime modificationTime, Stream keyIn, Stream outputStream, char[] passphrase, bool armor, bool withIntegrityCheck, List<PgpPublicKey> publicKeyEncryptionKeys)
        {
            bool status;
            string errorMessage = null;
            bool isWongPassphrase = false;

            try
            {
                // CAST5 encrypts the content; withIntegrityCheck selects the integrity-protected
                // packet form that carries a modification-detection code.
                PgpEncryptedDataGenerator encryptedDataGenerator = new PgpEncryptedDataGenerator(
                    SymmetricKeyAlgorithmTag.Cast5, withIntegrityCheck, new SecureRandom());

                // Each key added here gets its own encrypted copy of the session key, so the
                // secret key of any one recipient can decrypt; Open needs at least one key in the
                // list.
                foreach (PgpPublicKey pgpPublicKey in publicKeyEncryptionKeys)
                {
                    encryptedDataGenerator.AddMethod(pgpPublicKey);
                }

                // Armor wraps the output before encryption, so the encrypted packets are what gets
                // radix-64 encoded; from here on the local outputStream refers to the wrapper.
                if (armor)
                {
                    outputStream = ArmoredOutputStreamHelper.Create(outputStream);
                }

                // The 1 << 16 = 65,536-byte buffer lets the generator write the packet in chunks
                // of that size without knowing the total length up front.
                Stream encryptedOut = encryptedDataGenerator.Open(outputStream, new byte[1 << 16]);

                PgpCompressedDataGenerator compressedDataGenerator = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
                Stream compressedStreamOut = compressedDataGenerator.Open(encryptedOut);

                PgpSecretKey pgpSecKey = KeysUtility.GetFirstSigningSecretKey(keyIn);
                // The passphrase is read as UTF-8; a wrong passphrase throws PgpException here,
                // and the catch below examines its message.
                PgpPrivateKey pgpPrivKey = pgpSecKey.ExtractPrivateKeyUtf8(passphrase);
                // The hash is SHA-256 and the algorithm is the key's own; BinaryDocument means the
                // bytes are hashed exactly as read, with no line-ending changes.
                PgpSignatureGenerator signatureGenerator = new PgpSignatureGenerator(
                    pgpSecKey.PublicKey.Algorithm, HashAlgorithmTag.Sha256);

                signatureGenerator.InitSign(PgpSignature.BinaryDocument, pgpPrivKey);

                // A key with no user IDs skips the loop, gets no hashed subpackets, and is still
                // used to sign.
                foreach (string userId in pgpSecKey.PublicKey.GetUserIds())
                {
                    PgpSignatureSubpacketGenerator subpacketGenerator = new PgpSignatureSubpacketGenerator();
                    subpacketGenerator.SetSignerUserId(false, userId);
                    signatureGenerator.SetHashedSubpackets(subpacketGenerator.Generate());
                    // Just the first one!
                    break;
                }

                // The one-pass packet must come before the literal data so a reader can hash while
                // reading and check the trailing signature at the end.
                signatureGenerator.GenerateOnePassVersion(false).Encode(compressedStreamOut);

                PgpLiteralDataGenerator literalDataGenerator = new PgpLiteralDataGenerator();
                // The literal packet records embeddedFileName and modificationTime, not the path
                // the data was read from.
                Stream literalOut = literalDataGenerator.Open(
                    compressedStreamOut, PgpLiteralData.Binary, embeddedFileName, modificationTime, new byte[1 << 16]);

                byte[] buf = new byte[1 << 16];

                int length;

                // Each chunk goes both to the literal packet and to the signature hash, so the
                // signature covers exactly the bytes written; an empty input gives an empty
                // literal packet and a signature over no data.
                while ((length = inputStream.Read(buf, 0, buf.Length)) > 0)
                {
                    literalOut.Write(buf, 0, length);
                    signatureGenerator.Update(buf, 0, length);
                }

                // The literal packet must be closed before the signature is generated, so the
                // signature packet lands after it inside the compressed stream.
                literalOut.Flush();
                literalOut.Close();
                literalDataGenerator.Close();

                // This creates and completes a signature packet
                signatureGenerator.Generate().Encode(compressedStreamOut);

                // The stack closes innermost first, compressed and then encrypted, so each outer
                // stream gets its inner stream's final bytes before finishing its own packet.
                compressedStreamOut.Flush();
                compressedStreamOut.Close();
                compressedDataGenerator.Close();

                encryptedOut.Flush();
                encryptedOut.Close();
                encryptedDataGenerator.Close();

                // This closes the caller's input stream; EncryptAndSignFile's using block closing
                // it again is allowed for a FileStream.
                inputStream.Flush();
                inputStream.Close();

                // Only the armor wrapper made above is closed here; without armor nothing in this
                // method closes the caller's outputStream.
                if (armor)
                {
                    outputStream.Close();
                }

                status = true;
            }
            catch (PgpException pgpException)
            {

                // The message is lowercased and matched against a resource prefix: a match is
                // reported as a wrong passphrase, and any other PgpException as a generic message
                // with the library text appended.
                if (pgpException.Message.ToLower().StartsWith(ResourceStrings.ChecksumErrorPrefix()))
                {
                    errorMessage = ResourceStrings.ErrorTheSecretKeyPassphraseIsntCorrect();
                    isWongPassphrase = true;
                }
                else
                {
                    errorMessage = ResourceStrings.ErrorCantFindTheSymmetricPassphrase() + pgpException.Message;
                }

                status = false;
            }

            // status is set on both paths, so reaching here means either full success or a caught
            // PgpException; ErrorMessage stays null on success.
            EncryptSignFileResult result = new EncryptSignFileResult()
            {
                Success = status,
                ErrorMessage = errorMessage,
                WrongPassphrase = isWongPassphrase
            };

            return result;
        }

        /// <summary>
        /// EncryptAndSignFile for callers that do not read the result: a failure is thrown as a
        /// PgpException carrying the result's message.
        /// </summary>
        public static EncryptSignFileResult SignAndEncryptFile(string filePath, string embeddedFileName, Stream keyIn, Stream outputStream, char[] passphrase, bool armor, bool withIntegrityCheck, List<PgpPublicKey> encryptionKeys)
        {
            EncryptSignFileResult result = EncryptAndSignFile(filePath, embeddedFileName, keyIn, outputStream, passphrase, armor, withIntegrityCheck, encryptionKeys);
            if (!result.Success)
                throw new PgpException(result.ErrorMessage);
            return result;
        }

        // Key look-ups, done by KeysUtility.
        public static List<KeyInfo> GetExistingKeyrings(bool filterSecretKeys, bool filterPublicKeys) => KeysUtility.GetExistingKeyrings(filterSecretKeys, filterPublicKeys);
        public static List<PgpPublicKey> GetRecipientPublicKeys(Microsoft.Office.Interop.Outlook.MailItem item, out List<string> noKeyRecipients, bool includeExpired = false) => KeysUtility.GetRecipientPublicKeys(item, out noKeyRecipients, includeExpired);
        public static List<KeyInfo> GetRecipientPrivateKeys(Microsoft.Office.Interop.Outlook.MailItem item, out List<string> noKeyRecipients, bool includeExpired = false) => KeysUtility.GetRecipientPrivateKeys(item, out noKeyRecipients, includeExpired);
        public static PgpPublicKey GetSendersPublicKey(Microsoft.Office.Interop.Outlook.MailItem item, out string senderSmtpAddress) => KeysUtility.GetSendersPublicKey(item, out senderSmtpAddress);
        public static List<KeyInfo> GetSendersPrivateKey(Microsoft.Office.Interop.Outlook.MailItem item, out string senderSmtpAddress) => KeysUtility.GetSendersPrivateKey(item, out senderSmtpAddress);

        /// <summary>
        /// SignFile() Create signed stream
        /// </summary>
        /// <param name="inputFilePath">File path</param>
        /// <param name="embeddedFileName">Document name</param>
        /// <param name="outputStream">destination stream</param>
        public static void SignFile(string inputFilePath,
                string embeddedFileName, Stream keyIn, Stream outputStream,
                    char[] password, bool armor)
        {
            // The file's last-write time is embedded as the literal packet's modification time.
            FileInfo fInfo = new FileInfo(inputFilePath);
            using (Stream inputStream = fInfo.OpenRead())
            {
                SignStream(inputStream, embeddedFileName, fInfo.LastWriteTime, keyIn, outputStream, password, armor);
                inputStream.Close();
            }
        }

        /// <summary>
        /// SignStream() Create the signed stream
        /// </summary>
        /// <param name="inputStream">A stream</param>
        /// <param name="embeddedFileName">Document name</param>
        /// <param name="modificationTime">Last change date</param>
        /// <param name="keyIn">Private key</param>
        /// <param name="outputStream">destination stream</param>
        /// <param name="password">Password</param>
        /// <param name="armor">True if it's armored</param>
        public static void SignStream(Stream inputStream,
                string embeddedFileName, DateTime modificationTime,
                Stream keyIn, Stream outputStream, char[] password, bool armor)
        {
            // Same packet order as EncryptAndSignStream minus the encryption layer: optional
            // armor, Zip compression, one-pass signature, literal data, then signature.
            if (armor)
            {
                outputStream = ArmoredOutputStreamHelper.Create(outputStream);
            }

            PgpCompressedDataGenerator			cDataGenerator = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
            Stream								compressedOut = cDataGenerator.Open(outputStream);

            PgpSecretKey						pgpSecKey = KeysUtility.GetFirstSigningSecretKey(keyIn);
            // There is no catch in this method, so a wrong passphrase reaches the caller as an
            // exception, unlike in EncryptAndSignStream.
            PgpPrivateKey						pgpPrivKey = pgpSecKey.ExtractPrivateKeyUtf8(password);

            PgpSignatureGenerator				signatureGenerator = new PgpSignatureGenerator(pgpSecKey.PublicKey.Algorithm, HashAlgorithmTag.Sha256);
            signatureGenerator.InitSign(PgpSignature.BinaryDocument, pgpPrivKey);

            foreach (string userId in pgpSecKey.PublicKey.GetUserIds())
            {
                PgpSignatureSubpacketGenerator subpacketGenerator = new PgpSignatureSubpacketGenerator();
                subpacketGenerator.SetSignerUserId(false, userId);
                signatureGenerator.SetHashedSubpackets(subpacketGenerator.Generate());
                // Just the first one!
                break;
            }

            signatureGenerator.GenerateOnePassVersion(false).Encode(compressedOut);

            PgpLiteralDataGenerator literalDataGenerator = new PgpLiteralDataGenerator();
            Stream literalOut = literalDataGenerator.Open(
                compressedOut, PgpLiteralData.Binary, embeddedFileName, modificationTime, new byte[1 << 16]);

            byte[] buf = new byte[1 << 16];

            int length;

            while ((length = inputStream.Read(buf, 0, buf.Length)) > 0)
            {
                literalOut.Write(buf, 0, length);
                signatureGenerator.Update(buf, 0, length);
            }

            // Closing the literal stream before Generate keeps the signature after the literal
            // data; the stack then closes from the inside out.
            literalOut.Close();
            literalDataGenerator.Close();

            // This creates and completes a signature packet
            signatureGenerator.Generate().Encode(compressedOut);

            compressedOut.Close();
            cDataGenerator.Close();

            // This closes the caller's stream, and SignFile's using block then disposes a stream
            // that is already closed, which FileStream allows.
            inputStream.Close();

            if (armor)
            {
                outputStream.Close();
            }
        }

        /// <summary>
        /// The encrypt-only counterpart of EncryptAndSignFile; only the recipients' public keys are
        /// used, so no key ring or passphrase is taken.
        /// </summary>
        internal static EncryptSignFileResult EncryptFile(string filePath, string embeddedFileName, Stream outputStream, bool armor, bool withIntegrityCheck, List<PgpPublicKey> publicKeyEncryptionKeys)
        {
            EncryptSignFileResult result = null;

            FileInfo fileInfo = new FileInfo(filePath);
            using(Stream input = fileInfo.OpenRead())
            {
                result = EncryptStream(input, embeddedFileName, fileInfo.LastWriteTime, outputStream, armor, withIntegrityCheck, publicKeyEncryptionKeys);
                input.Close();
            }

            return result;
        }

        internal static EncryptSignFileResult EncryptStream(Stream inputStream, string embeddedFileName, DateTime modificationTime, Stream outputStream, bool armor, bool withIntegrityCheck, List<PgpPublicKey> publicKeyEncryptionKeys)
        {

            // Same CAST5 and integrity settings as the signed path; the session key is wrapped
            // once for each key in the list.
            PgpEncryptedDataGenerator encryptedDataGenerator = new PgpEncryptedDataGenerator(
                SymmetricKeyAlgorithmTag.Cast5, withIntegrityCheck, new SecureRandom());

            foreach (PgpPublicKey pgpPublicKey in publicKeyEncryptionKeys)
            {
                encryptedDataGenerator.AddMethod(pgpPublicKey);
            }

            if (armor)
            {
                outputStream = ArmoredOutputStreamHelper.Create(outputStream);
            }

            Stream encryptedOut = encryptedDataGenerator.Open(outputStream, new byte[1 << 16]);

            PgpCompressedDataGenerator compressedDataGenerator = new
                PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
            Stream compressedStreamOut = compressedDataGenerator.Open(encryptedOut);

            PgpLiteralDataGenerator literalDataGenerator = new PgpLiteralDataGenerator();
            Stream literalOut = literalDataGenerator.Open(
                compressedStreamOut, PgpLiteralData.Binary, embeddedFileName, modificationTime, new byte[1 << 16]);

            byte[] buf = new byte[1 << 16];

            int length;

            // The input is copied straight into the literal packet; with no signature, nothing
            // else reads each chunk.
            while ((length = inputStream.Read(buf, 0, buf.Length)) > 0)
            {
                literalOut.Write(buf, 0, length);
            }

            literalOut.Flush();
            literalOut.Close();
            literalDataGenerator.Close();

            compressedStreamOut.Flush();
            compressedStreamOut.Close();
            compressedDataGenerator.Close();

            encryptedOut.Flush();
            encryptedOut.Close();
            encryptedDataGenerator.Close();

            inputStream.Close();


            // outputStream is either the armor wrapper or the caller's own stream, and both are
            // closed here, so without armor the caller cannot write to its stream after this call.
            if (outputStream != null)
            {
                outputStream.Flush();
                outputStream.Close();
            }

            // Success is true in every case that reaches this line; there is no catch, so a
            // failure reaches the caller as an exception, not as a result with Success false.
            EncryptSignFileResult result = new EncryptSignFileResult()
            {
                Success = true,
                WrongPassphrase = false
            };

            return result;
        }

    }
}
