using System.Collections.Generic;
using System.IO;
using BRAVAVO.Logic;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace EOPGPWin
{
    public static class FileEncryptor
    {
        /// <summary>
        /// Binary OpenPGP output; the literal packet keeps the input's name and write time.
        /// </summary>
        public static EncryptSignFileResult EncryptFile(bool encrypt, bool sign, string signingKeyPath, string outputPath, string inputPath, char[] passphrase, List<PgpPublicKey> recipients)
        {
            using (Stream input = File.OpenRead(inputPath))
            using (Stream output = File.Create(outputPath))
                return StreamEncryptor.Process(encrypt, sign, signingKeyPath, output, input, Path.GetFileName(inputPath), File.GetLastWriteTime(inputPath), passphrase, recipients, false);
        }
    }
}
