using System;
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace BRAVAVO.Logic.PGP
{
    /// <summary>
    /// Detached signatures (name.sig) of files, as MessageDecryptor.VerifyDetachedSignature checks
    /// them.
    /// </summary>
    public class DetachedSignatureProcessorEx
    {
        public event EventHandler<SignatureVerificationKeyRequiredEventArgs> OnSignatureVerificationKeyRequired;

        /// <summary>
        /// Writes a binary-document signature of fileToSign, made with the first signing key of
        /// secretKeyRing. output stays open.
        /// </summary>
        public static void CreateSignature(string fileToSign, Stream secretKeyRing, Stream output, char[] passphrase, bool armor)
        {
            PgpSignatureGenerator generator = SignatureProcessors.CreateGenerator(secretKeyRing, passphrase, HashAlgorithmTag.Sha256, PgpSignature.BinaryDocument);
            using (Stream input = File.OpenRead(fileToSign))
            {
                byte[] buffer = new byte[1 << 16];
                int length;
                while ((length = input.Read(buffer, 0, buffer.Length)) > 0)
                    generator.Update(buffer, 0, length);
            }
            Stream signatureOut = armor ? ArmoredOutputStreamHelper.Create(output) : output;
            generator.Generate().Encode(signatureOut);
            if (armor)
                signatureOut.Close();
        }
    }

    /// <summary>
    /// Clear-signed text: the lines stay readable and the signature follows them.
    /// </summary>
    public static class ClearSignedFileProcessorEx
    {
        /// <summary>
        /// Writes the armored clear-signed form of file to output. As OpenPGP asks, the hash
        /// covers each line without its trailing blanks, the lines joined by CR LF.
        /// </summary>
        public static void SignFile(string file, Stream secretKeyRing, Stream output, char[] passphrase, HashAlgorithmTag digest)
        {
            PgpSignatureGenerator generator = SignatureProcessors.CreateGenerator(secretKeyRing, passphrase, digest, PgpSignature.CanonicalTextDocument);
            byte[] data = File.ReadAllBytes(file);
            ArmoredOutputStream armored = ArmoredOutputStreamHelper.Create(output);
            armored.BeginClearText(digest);
            int start = 0, next;
            do
            {
                next = start;
                while (next < data.Length && data[next] != '\r' && data[next] != '\n')
                    next++;
                int end = next;
                if (next < data.Length && data[next++] == '\r' && next < data.Length && data[next] == '\n')
                    next++;
                while (end > start && (data[end - 1] == ' ' || data[end - 1] == '\t'))
                    end--;
                if (start > 0)
                    generator.Update(new byte[] { (byte)'\r', (byte)'\n' });
                generator.Update(data, start, end - start);
                armored.Write(data, start, next - start);
                start = next;
            }
            while (start < data.Length);
            if (data.Length == 0 || (data[data.Length - 1] != '\n' && data[data.Length - 1] != '\r'))
                armored.Write(new byte[] { (byte)'\r', (byte)'\n' }, 0, 2);
            armored.EndClearText();
            generator.Generate().Encode(armored);
            armored.Close();
        }
    }

    internal static class SignatureProcessors
    {
        /// <summary>
        /// A generator over the first signing key of secretKeyRing, naming its first user ID as
        /// the signer.
        /// </summary>
        internal static PgpSignatureGenerator CreateGenerator(Stream secretKeyRing, char[] passphrase, HashAlgorithmTag digest, int signatureType)
        {
            PgpSecretKey key = KeysUtility.GetFirstSigningSecretKey(secretKeyRing);
            PgpSignatureGenerator generator = new PgpSignatureGenerator(key.PublicKey.Algorithm, digest);
            generator.InitSign(signatureType, key.ExtractPrivateKeyUtf8(passphrase));
            foreach (string userId in key.PublicKey.GetUserIds())
            {
                PgpSignatureSubpacketGenerator subpackets = new PgpSignatureSubpacketGenerator();
                subpackets.AddSignerUserId(false, userId);
                generator.SetHashedSubpackets(subpackets.Generate());
                break;
            }
            return generator;
        }
    }
}
