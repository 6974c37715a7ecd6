using System;
using System.Collections.Generic;
using System.IO;
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace EOPGPWin
{
    public static class StreamEncryptor
    {
        /// <summary>
        /// Encrypts for the recipients and/or signs with the ring's first signing key; the output
        /// is ASCII armor, since callers read it back as text.
        /// </summary>
        public static EncryptSignFileResult ProcessStream(bool encrypt, bool sign, string signingKeyPath, Stream output, Stream input, string literalName, DateTime modTime, char[] passphrase, List<PgpPublicKey> recipients)
        {
            return Process(encrypt, sign, signingKeyPath, output, input, literalName, modTime, passphrase, recipients, true);
        }

        internal static EncryptSignFileResult Process(bool encrypt, bool sign, string signingKeyPath, Stream output, Stream input, string literalName, DateTime modTime, char[] passphrase, List<PgpPublicKey> recipients, bool armor)
        {
            if (!sign)
                return Utility.EncryptStream(input, literalName, modTime, output, armor, true, recipients);
            using (Stream keyIn = File.OpenRead(signingKeyPath))
            {
                if (encrypt)
                    return Utility.EncryptAndSignStream(input, literalName, modTime, keyIn, output, passphrase, armor, true, recipients);
                Utility.SignStream(input, literalName, modTime, keyIn, output, passphrase, armor);
                return new EncryptSignFileResult { Success = true };
            }
        }
    }
}
