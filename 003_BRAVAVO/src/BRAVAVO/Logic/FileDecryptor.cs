using System;
using System.Collections.Generic;
using System.IO;
using BRAVAVO.Logic.PGP;

namespace BRAVAVO.Logic
{
    /// <summary>
    /// Decrypts and verifies files and streams through a MessageDecryptor.
    /// </summary>
    public class FileDecryptor
    {
        public event EventHandler<FileAlreadyExistsEventArgs> FileAlreadyExists;

        /// <summary>
        /// Decrypts inputPath into outputPath. With useOriginalName the file name stored in the
        /// message, when there is one, replaces outputPath's file name; without one, the input's
        /// name less its .pgp, .gpg or .asc extension does. An existing output raises
        /// FileAlreadyExists, whose handler may cancel or choose another path; with no handler it is
        /// overwritten. Nothing is written when nothing could be decrypted or verified.
        /// </summary>
        public DecryptionVerificationResult Decrypt(MessageDecryptor decryptor, string inputPath, ref string outputPath, ref string originalName, List<KeyInfo> keys, bool useOriginalName)
        {
            string tempPath = FileSystemUtility.GetTempFileName();
            try
            {
                DecryptionVerificationResult result;
                using (Stream input = File.OpenRead(inputPath))
                using (Stream output = File.Create(tempPath))
                    result = Decrypt(decryptor, input, output, ref originalName, keys);
                if (result.Decrypted == false || (result.Decrypted == null && result.Verified == null))
                    return result;
                string name = Path.GetFileName(originalName ?? string.Empty);
                if (useOriginalName && name.Trim('.').Length > 0)
                    outputPath = Path.Combine(Path.GetDirectoryName(outputPath), name);
                else if (useOriginalName && Array.IndexOf(new[] { ".pgp", ".gpg", ".asc" }, Path.GetExtension(inputPath).ToLower()) >= 0)
                    outputPath = Path.Combine(Path.GetDirectoryName(outputPath), Path.GetFileNameWithoutExtension(inputPath));
                if (File.Exists(outputPath) && FileAlreadyExists != null)
                {
                    FileAlreadyExistsEventArgs e = new FileAlreadyExistsEventArgs { FullPath = outputPath };
                    FileAlreadyExists(this, e);
                    if (e.Cancel)
                        return new DecryptionVerificationResult(false, result.Verified, "The decrypted file was not saved: " + outputPath + " exists.", result.SignatureInfo, result.PassphraseProvided, result.IntegrityProtected, result.IntegrityVerified);
                    outputPath = e.FinalPath;
                }
                File.Copy(tempPath, outputPath, true);
                return result;
            }
            finally
            {
                File.Delete(tempPath);
            }
        }

        /// <summary>
        /// name receives the file name stored in the message, when it has one.
        /// </summary>
        public DecryptionVerificationResult Decrypt(MessageDecryptor decryptor, Stream input, Stream output, ref string name, List<KeyInfo> keys)
        {
            string storedName;
            DecryptionVerificationResult result = decryptor.DecryptMessage(input, keys, output, out storedName);
            if (storedName != null)
                name = storedName;
            return result;
        }
    }

    public class FileAlreadyExistsEventArgs : EventArgs
    {
        private string _finalPath;

        public string FullPath { get; set; }
        public bool Cancel { get; set; }

        /// <summary>
        /// Where to write instead; FullPath (overwrite) unless a handler sets it.
        /// </summary>
        public string FinalPath
        {
            get { return _finalPath ?? FullPath; }
            set { _finalPath = value; }
        }
    }

    public class FolderAlreadyExistsEventArgs : FileAlreadyExistsEventArgs
    {
    }

    public class WrongPassphraseProvidedEventArgs : EventArgs
    {
        public bool TryAgain { get; set; }
    }
}
