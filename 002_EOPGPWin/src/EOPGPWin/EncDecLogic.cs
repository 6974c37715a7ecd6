/*
 * Runs the OpenPGP operations of a Windows front end: encrypt, sign and encrypt, sign, decrypt and
 * verify, for files, folders and clipboard text, using BouncyCastle types and helper classes. The
 * signing paths first load the first signing secret key from the given ring and raise
 * OnPassphraseRequired to collect a passphrase. If the key rejects the passphrase, they raise
 * OnWrongPassphraseProvided and call themselves again when the handler asks to retry. Folders
 * become temporary tars, and package mode tars all inputs into one archive; these tars are deleted
 * after processing. Decryption and verification forward the decryptor's passphrase and public-key
 * requests through this object's events and its keyring lookup.
 */
using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using log4net;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EOPGPWin
{
    /// <summary>
    /// Holds no per-operation state apart from the shared FileDecryptor, so each public call is
    /// self-contained and reports results through out or ref parameters or a returned list.
    /// </summary>
    public class EncDecLogic
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(EncDecLogic));

        /// <summary>
        /// Raised when an output file path is already taken. The handler may set Cancel, or set
        /// FinalPath to redirect the write. The FileDecryptor's own collisions are relayed through
        /// this same event.
        /// </summary>
        public event EventHandler<FileAlreadyExistsEventArgs> FileAlreadyExists;

        /// <summary>
        /// Raised during Decrypt when a decrypted tar would extract over an existing folder. The
        /// handler either cancels that file or supplies FinalPath as the extraction target.
        /// </summary>
        public event EventHandler<FolderAlreadyExistsEventArgs> FolderAlreadyExists;

        /// <summary>
        /// The handler must set Resume and, when resuming, fill Passphrases under the requested key
        /// ID. Decryption passphrase requests are also forwarded here.
        /// </summary>
        public event EventHandler<PassphraseRequiredEventArgs> OnPassphraseRequired;

        /// <summary>
        /// The handler sets TryAgain to restart the whole signing operation with a fresh passphrase
        /// prompt.
        /// </summary>
        public event EventHandler<WrongPassphraseProvidedEventArgs> OnWrongPassphraseProvided;

        /// <summary>
        /// Created once per instance and reused by every Decrypt and DecryptClipboard call, so its
        /// FileAlreadyExists subscription only needs to be made once.
        /// </summary>
        private FileDecryptor fileDecryptor;

        public EncDecLogic()
        {
            fileDecryptor = new FileDecryptor();
            // Subscribing here ties the decryptor's collision prompts to this object's
            // FileAlreadyExists event for the lifetime of the instance.
            fileDecryptor.FileAlreadyExists += OnFileAlreadyExists;
        }

        private void OnFileAlreadyExists(object sender, FileAlreadyExistsEventArgs e)
        {
            // Re-raises with this object as sender, so UI handlers see the same source for
            // encryption and decryption collisions.
            FileAlreadyExists.Invoke(this, e);
        }

        /// <summary>
        /// Produces one signed and encrypted file per input, or a single one for the whole tarred
        /// set when package is true, and lists the outputs in resultFilesPaths. showReport ends
        /// false when the user cancels the prompt, rejects a retry, or cancels an overwrite.
        /// </summary>
        public void SignAndEncrypt(IEnumerable<string> inputFiles, List<KeyInfo> encKeyInfos, string outDirPath, string signingKeyPath, out List<string> resultFilesPaths, ref bool showReport, bool package)
        {
            // Defaults to showing the report; every abandon path below turns it off.
            showReport = true;

            PgpSecretKey signingKey = KeysUtility.GetFirstSigningSecretKey(signingKeyPath);
            PassphraseRequiredEventArgs e = new PassphraseRequiredEventArgs();
            // Only the single signing key's ID is requested, so the handler's answer is read back
            // under KeyIds[0].
            e.KeyIds = new long[] { signingKey.KeyId };
            e.Key = KeyInfo.FromPGPRingPath(signingKeyPath);
            if (OnPassphraseRequired != null)
            {
                OnPassphraseRequired(this, e);
            }
            // Resume false means the prompt was dismissed; the else branch then returns no
            // results.
            if (e.Resume)
            {
                char[] passphrase = e.Passphrases[e.KeyIds[0]];
                string usedKeyId = null;
                // The passphrase is checked against the ring before any file is touched, so a
                // wrong passphrase never leaves partial output.
                if (!KeysUtility.IsPassphraseValidForKey(signingKeyPath, passphrase, ref usedKeyId))
                {
                    if (OnWrongPassphraseProvided != null)
                    {
                        WrongPassphraseProvidedEventArgs e2 = new WrongPassphraseProvidedEventArgs();
                        OnWrongPassphraseProvided.Invoke(this, e2);
                        if (e2.TryAgain)
                        {
                            // Each retry re-enters from the top: it prompts again and fills the
                            // out and ref parameters itself, so this frame returns straight away
                            // to avoid overwriting them.
                            SignAndEncrypt(inputFiles, encKeyInfos, outDirPath, signingKeyPath, out resultFilesPaths, ref showReport, package);
                            return;
                        }
                    }
                    // Reached when nobody handles the wrong-passphrase event or the user declines
                    // to retry.
                    showReport = false;
                    resultFilesPaths = null;
                    return;
                }
                // Recipients are resolved once and shared by every file written below.
                List<PgpPublicKey> recipients = KeysUtility.SelectPublicSubKeys(encKeyInfos);
                resultFilesPaths = new List<string>();
                List<string> tempPaths = new List<string>();
                if (package)
                {
                    List<string> patchesToBeTarred = new List<string>(inputFiles);
                    // All inputs, files and folders alike, go into one tar. The tar is temporary
                    // and joins tempPaths so it is deleted once encrypted.
                    string tarOfInputFilesPath = FolderPackager.TarPaths(patchesToBeTarred);
                    tempPaths.Add(tarOfInputFilesPath);

                    // The output name is the tar's file name plus the encrypted extension, placed
                    // in outDirPath rather than beside the tar.
                    string tarOfInputFilesPathOutputPath = Path.Combine(outDirPath, Path.GetFileName(tarOfInputFilesPath + EncFileExtStorage.ENC_FILE_EXTENSION));
                    // The overwrite prompt only happens when a handler is attached; without one
                    // the existing path is passed on to EncryptFile unchanged.
                    if (new FileInfo(tarOfInputFilesPathOutputPath).Exists)
                    {
                        if (FileAlreadyExists != null)
                        {
                            FileAlreadyExistsEventArgs e3 = new FileAlreadyExistsEventArgs { FullPath = tarOfInputFilesPathOutputPath, Cancel = false };
                            FileAlreadyExists.Invoke(this, e3);
                            if (e3.Cancel)
                            {
                                showReport = false;
                                // Cancelling returns immediately, and resultFilesPaths keeps only
                                // what was already produced.
                                return;
                            }
                            // The handler may redirect to another path; that path is used for both
                            // the write and the reported result.
                            tarOfInputFilesPathOutputPath = e3.FinalPath;
                        }
                    }
                    // The second flag is true only in the calls that also pass a signing key path
                    // and passphrase.
                    FileEncryptor.EncryptFile(true, true, signingKeyPath, tarOfInputFilesPathOutputPath, tarOfInputFilesPath, passphrase, recipients);
                    resultFilesPaths.Add(tarOfInputFilesPathOutputPath);
                }
                else
                {
                    foreach (string filePath in inputFiles)
                    {
                        bool isDirectory = false;
                        // A plain file comes back unchanged. A folder is first tarred beside
                        // itself, and the tar path is returned.
                        string pathToBeTarred = GetPathToBeTarred(filePath, ref isDirectory);
                        if (isDirectory)
                        {
                            //If this was a folder,
                            //we don't want to delete it so we delete the tar that represented it
                            //at the end
                            tempPaths.Add(pathToBeTarred);
                        }
                        // For a folder, the output name is the folder's name plus the tar
                        // extension plus the encrypted extension.
                        string pathToBeTarredOutputPath = Path.Combine(outDirPath, Path.GetFileName(pathToBeTarred + EncFileExtStorage.ENC_FILE_EXTENSION));
                        if (new FileInfo(pathToBeTarredOutputPath).Exists)
                        {
                            if (FileAlreadyExists != null)
                            {
                                FileAlreadyExistsEventArgs e3 = new FileAlreadyExistsEventArgs { FullPath = pathToBeTarredOutputPath, Cancel = false };
                                FileAlreadyExists.Invoke(this, e3);
                                if (e3.Cancel)
                                {
                                    showReport = false;
                                    return;
                                }
                                pathToBeTarredOutputPath = e3.FinalPath;
                            }
                        }
                        FileEncryptor.EncryptFile(true, true, signingKeyPath, pathToBeTarredOutputPath, pathToBeTarred, passphrase, recipients);
                        resultFilesPaths.Add(pathToBeTarredOutputPath);
                    }
                }
                // Runs only when every file completed; a cancel or an exception skips it.
                DeleteSilently(tempPaths);
            }
            else
            {
                showReport = false;
                resultFilesPaths = null;
            }
        }

        /// <summary>
        /// Replaces the clipboard text with its signed and encrypted form, following the same
        /// passphrase and retry flow as SignAndEncrypt.
        /// </summary>
        public void SignAndEncryptClipboard(List<KeyInfo> encKeyInfos, string signingKeyPath, ref bool showReport)
        {
            showReport = true;

            PgpSecretKey signingKey = KeysUtility.GetFirstSigningSecretKey(signingKeyPath);
            PassphraseRequiredEventArgs e = new PassphraseRequiredEventArgs();
            e.KeyIds = new long[] { signingKey.KeyId };
            e.Key = KeyInfo.FromPGPRingPath(signingKeyPath);
            if (OnPassphraseRequired != null)
            {
                OnPassphraseRequired(this, e);
            }
            if (e.Resume)
            {
                // Reading the answer under the requested ID relies on the handler having filled
                // Passphrases whenever it set Resume.
                char[] passphrase = e.Passphrases[e.KeyIds[0]];
                string usedKeyId = null;
                if (!KeysUtility.IsPassphraseValidForKey(signingKeyPath, passphrase, ref usedKeyId))
                {
                    if (OnWrongPassphraseProvided != null)
                    {
                        WrongPassphraseProvidedEventArgs e2 = new WrongPassphraseProvidedEventArgs();
                        OnWrongPassphraseProvided.Invoke(this, e2);
                        if (e2.TryAgain)
                        {
                            // The retry re-prompts and, on success, rewrites the clipboard itself;
                            // this frame must not continue.
                            SignAndEncryptClipboard(encKeyInfos, signingKeyPath, ref showReport);
                            return;
                        }
                    }
                    showReport = false;
                    return;
                }
                List<PgpPublicKey> recipients = KeysUtility.SelectPublicSubKeys(encKeyInfos);
                string resultText = null;
                using (var ms = new MemoryStream())
                using (var sw = new StreamWriter(ms))
                {
                    string clipboardText = Clipboard.GetText();
                    sw.Write(clipboardText);
                    // Flush pushes the buffered text into ms, and the rewind lets the encryptor
                    // read from the start. Without both, it would see an empty or partial stream.
                    sw.Flush();
                    ms.Position = 0;
                    using (var result = new MemoryStream())
                    {
                        // The literal data packet is labelled "content" and stamped with the
                        // current local time, since clipboard text has no file name or timestamp.
                        StreamEncryptor.ProcessStream(true, true, signingKeyPath, result, ms, "content", DateTime.Now, passphrase, recipients);
                        result.Position = 0;
                        // The result is read back as text, which assumes the encryptor writes
                        // textual output.
                        resultText = new StreamReader(result).ReadToEnd();
                    }
                }
                // The clipboard is overwritten only after encryption finished, so a failure
                // earlier leaves the original text in place.
                Clipboard.SetText(resultText);
            }
        }

        /// <summary>
        /// Best-effort cleanup: each path is tried separately, and a failure is logged and skipped
        /// so the remaining paths are still deleted.
        /// </summary>
        private void DeleteSilently(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                try
                {
                    FileInfo fi = new FileInfo(path);
                    // Missing paths are skipped, so a tar already removed elsewhere causes no
                    // error.
                    if (fi.Exists)
                    {
                        fi.Delete();
                    }
                }
                catch (Exception)
                {
                    Logger.Error("Couldn't delete temporary tar files created in the process of encrypting folder content");
                }
            }
        }

        /// <summary>
        /// Turns an input path into something a single file operation can consume. A directory is
        /// tarred to its own path plus the tar extension, for example folder C:\data\docs becomes
        /// C:\data\docs plus the tar extension, and isDirectory is set so the caller can delete
        /// that tar later.
        /// </summary>
        private string GetPathToBeTarred(string pathToBeTarred, ref bool isDirectory)
        {
            // Throws if the path does not exist, and that ends the whole batch.
            FileAttributes attr = File.GetAttributes(pathToBeTarred);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                //it is a directory
                string tarPathToTemp = pathToBeTarred + FolderPackager.TarExt;
                // The tar is written next to the source folder, so that folder must be writable.
                FolderPackager.TarFolder(tarPathToTemp, pathToBeTarred);
                isDirectory = true;
                return tarPathToTemp;
            }
            return pathToBeTarred;
        }

        /// <summary>
        /// Encrypts to recipients without signing, so there is no passphrase flow and no
        /// showReport. Unlike the signing variants it performs no existing-file check before
        /// writing.
        /// </summary>
        public void Encrypt(IEnumerable<string> inputFiles, List<KeyInfo> encKeyInfos, string outDirPath, out List<string> resultFilesPaths, bool package)
        {
            List<PgpPublicKey> recipients = KeysUtility.SelectPublicSubKeys(encKeyInfos);
            resultFilesPaths = new List<string>();
            List<string> tempPaths = new List<string>();
            if (package)
            {
                List<string> patchesToBeTarred = new List<string>(inputFiles);
                string tarOfInputFilesPath = FolderPackager.TarPaths(patchesToBeTarred);
                tempPaths.Add(tarOfInputFilesPath);

                string tarOfInputFilesPathOutputPath = Path.Combine(outDirPath, Path.GetFileName(tarOfInputFilesPath + EncFileExtStorage.ENC_FILE_EXTENSION));
                // A null signing key path and a null passphrase pair with the false sign flag.
                FileEncryptor.EncryptFile(true, false, null, tarOfInputFilesPathOutputPath, tarOfInputFilesPath, null, recipients);
                resultFilesPaths.Add(tarOfInputFilesPathOutputPath);
            }
            else
            {
                foreach (string filePath in inputFiles)
                {
                    bool isDirectory = false;
                    string pathToBeTarred = GetPathToBeTarred(filePath, ref isDirectory);
                    if (isDirectory)
                    {
                        //If this was a folder,
                        //we don't want to delete it so we delete the tar that represented it
                        //at the end
                        tempPaths.Add(pathToBeTarred);
                    }
                    string pathToBeTarredOutputPath = Path.Combine(outDirPath, Path.GetFileName(pathToBeTarred + EncFileExtStorage.ENC_FILE_EXTENSION));
                    // The path is recorded before the write, so if EncryptFile throws, the list
                    // already names a file that may not exist.
                    resultFilesPaths.Add(pathToBeTarredOutputPath);
                    FileEncryptor.EncryptFile(true, false, null, pathToBeTarredOutputPath, pathToBeTarred, null, recipients);
                }
            }
            // Deletes the package tar or the per-folder tars; the original inputs are never
            // touched.
            DeleteSilently(tempPaths);
        }

        /// <summary>
        /// Encrypts the clipboard text to the selected recipients and puts the result back on the
        /// clipboard.
        /// </summary>
        public void EncryptClipboard(List<KeyInfo> encKeyInfos)
        {
            List<PgpPublicKey> recipients = KeysUtility.SelectPublicSubKeys(encKeyInfos);
            string resultText = null;
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms))
            {
                string clipboardText = Clipboard.GetText();
                sw.Write(clipboardText);
                sw.Flush();
                ms.Position = 0;
                using (var result = new MemoryStream())
                {
                    // Same stream layout as the signed variant, with signing disabled and no key
                    // or passphrase.
                    StreamEncryptor.ProcessStream(true, false, null, result, ms, "content", DateTime.Now, null, recipients);
                    result.Position = 0;
                    resultText = new StreamReader(result).ReadToEnd();
                }
            }
            Clipboard.SetText(resultText);
        }

        /// <summary>
        /// Produces a signed but unencrypted version of the clipboard text. It does not initialise
        /// showReport and only sets it false on a failed passphrase check.
        /// </summary>
        public void SignClipboard(string signingKeyPath, ref bool showReport)
        {
            PgpSecretKey signingKey = KeysUtility.GetFirstSigningSecretKey(signingKeyPath);
            PassphraseRequiredEventArgs e = new PassphraseRequiredEventArgs();
            e.KeyIds = new long[] { signingKey.KeyId };
            e.Key = KeyInfo.FromPGPRingPath(signingKeyPath);
            if (OnPassphraseRequired != null)
            {
                OnPassphraseRequired(this, e);
            }
            if (e.Resume)
            {
                char[] passphrase = e.Passphrases[e.KeyIds[0]];
                string usedKeyId = null;
                if (!KeysUtility.IsPassphraseValidForKey(signingKeyPath, passphrase, ref usedKeyId))
                {
                    if (OnWrongPassphraseProvided != null)
                    {
                        WrongPassphraseProvidedEventArgs e2 = new WrongPassphraseProvidedEventArgs();
                        OnWrongPassphraseProvided.Invoke(this, e2);
                        if (e2.TryAgain)
                        {
                            SignClipboard(signingKeyPath, ref showReport);
                            return;
                        }
                    }
                    showReport = false;
                    return;
                }
                string resultText = null;
                using (var ms = new MemoryStream())
                using (var sw = new StreamWriter(ms))
                {
                    string clipboardText = Clipboard.GetText();
                    sw.Write(clipboardText);
                    sw.Flush();
                    ms.Position = 0;
                    using (var result = new MemoryStream())
                    {
                        // The first flag is false and recipients are null here, the only
                        // ProcessStream call that does not encrypt.
                        StreamEncryptor.ProcessStream(false, true, signingKeyPath, result, ms, "content", DateTime.Now, passphrase, null);
                        result.Position = 0;
                        resultText = new StreamReader(result).ReadToEnd();
                    }
                }
                Clipboard.SetText(resultText);
            }
        }

        /// <summary>
        /// Writes detached signatures to outDir, one per input, or one for a single tar of all
        /// inputs in package mode. In package mode the tar itself is also copied into outDir so the
        /// data and its signature travel together.
        /// </summary>
        public void Sign(IEnumerable<string> inputFiles, string outDir, string signingKeyPath, out List<string> resultFilesPaths, ref bool showReport, bool package)
        {
            PgpSecretKey signingKey = KeysUtility.GetFirstSigningSecretKey(signingKeyPath);
            PassphraseRequiredEventArgs e = new PassphraseRequiredEventArgs();
            e.KeyIds = new long[] { signingKey.KeyId };
            e.Key = KeyInfo.FromPGPRingPath(signingKeyPath);
            // Same prompt as the other signing paths. A dismissed prompt only nulls
            // resultFilesPaths and leaves showReport as the caller passed it.
            if (OnPassphraseRequired != null)
            {
                OnPassphraseRequired(this, e);
            }
            if (e.Resume)
            {
                char[] passphrase = e.Passphrases[e.KeyIds[0]];
                string usedKeyId = null;
                if (!KeysUtility.IsPassphraseValidForKey(signingKeyPath, passphrase, ref usedKeyId))
                {
                    if (OnWrongPassphraseProvided != null)
                    {
                        WrongPassphraseProvidedEventArgs e2 = new WrongPassphraseProvidedEventArgs();
                        OnWrongPassphraseProvided.Invoke(this, e2);
                        if (e2.TryAgain)
                        {
                            // The retry fills resultFilesPaths and showReport through its own out
                            // and ref parameters.
                            Sign(inputFiles, outDir, signingKeyPath, out resultFilesPaths, ref showReport, package);
                            return;
                        }
                    }
                    showReport = false;
                    resultFilesPaths = null;
                    return;
                }

                resultFilesPaths = new List<string>();
                List<string> tempPaths = new List<string>();
                if (package)
                {
                    List<string> patchesToBeTarred = new List<string>(inputFiles);
                    string tarOfInputFilesPath = FolderPackager.TarPaths(patchesToBeTarred);
                    tempPaths.Add(tarOfInputFilesPath);
                    // The signed tar stays beside its signature in the output folder.
                    resultFilesPaths.Add(Path.Combine(outDir, Path.GetFileName(tarOfInputFilesPath)));
                    // Overwrites an existing file of the same name in outDir without raising
                    // FileAlreadyExists.
                    File.Copy(tarOfInputFilesPath, resultFilesPaths[0], true);

                    // The signature is named after the tar plus the signature extension, and sits
                    // next to the copied tar.
                    string tarOfInputFilesPathOutputPath = Path.Combine(outDir, Path.GetFileName(tarOfInputFilesPath + EncFileExtStorage.SIGNATURE_FILE_EXTENSION));
                    // FileMode.Create truncates any existing signature file of the same name.
                    using (FileStream outputStream = new FileStream(tarOfInputFilesPathOutputPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // The secret key ring is reopened for each signature and locked with
                        // FileShare.None while it is read.
                        using (Stream inputSecretKeyRingStream = new FileStream(signingKeyPath, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            DetachedSignatureProcessorEx.CreateSignature(tarOfInputFilesPath, inputSecretKeyRingStream, outputStream, passphrase, true);
                            inputSecretKeyRingStream.Close();
                        }
                    }
                    // In package mode the result list holds the copied tar first, then its
                    // signature.
                    resultFilesPaths.Add(tarOfInputFilesPathOutputPath);
                }
                else
                {
                    foreach (string filePath in inputFiles)
                    {
                        bool isDirectory = false;
                        string pathToBeTarred = GetPathToBeTarred(filePath, ref isDirectory);
                        if (isDirectory)
                        {
                            //If this was a folder,
                            //we don't want to delete it so we delete the tar that represented it
                            //at the end
                            tempPaths.Add(pathToBeTarred);
                        }
                        // For plain files only signatures are produced; the signed files stay
                        // where they are, so the signatures must be moved together with them to
                        // verify later.
                        string pathToBeTarredOutputPath = Path.Combine(outDir, Path.GetFileName(pathToBeTarred + EncFileExtStorage.SIGNATURE_FILE_EXTENSION));
                        using (FileStream outputStream = new FileStream(pathToBeTarredOutputPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (Stream inputSecretKeyRingStream = new FileStream(signingKeyPath, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                DetachedSignatureProcessorEx.CreateSignature(pathToBeTarred, inputSecretKeyRingStream, outputStream, passphrase, true);
                                inputSecretKeyRingStream.Close();
                            }
                        }
                        resultFilesPaths.Add(pathToBeTarredOutputPath);
                    }
                }
                // Removes the folder tars, which are no longer needed once their signatures exist.
                DeleteSilently(tempPaths);
            }
            else
            {
                resultFilesPaths = null;
            }
        }

        /// <summary>
        /// Decrypts each file and returns one result entry per input. When the decrypted output is
        /// a tar, it is extracted and the result's path points at the extraction folder.
        /// </summary>
        public List<FSFileDecryptionVerificationResult> Decrypt(List<string> encryptedFilePaths)
        {
            List<FSFileDecryptionVerificationResult> result = new List<FSFileDecryptionVerificationResult>();
            DecryptionVerificationResult decryptionVerificationResult = null;
            // One MessageDecryptor serves the whole batch, with its prompts routed to this
            // object's passphrase event and keyring lookup.
            MessageDecryptor decryptor = new MessageDecryptor();

            decryptor.OnPassphraseRequired += OnPassphraseRequiredHandler;
            decryptor.OnSignatureVerificationKeyRequired += Decryptor_OnSignatureVerificationKeyRequired;
            foreach (string filePath in encryptedFilePaths)
            {
                // The starting output path is the input's directory plus its file name plus the
                // encrypted extension. It is passed by ref, so the value used afterward is
                // whatever fileDecryptor.Decrypt left in it.
                string completeDecPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(filePath + EncFileExtStorage.ENC_FILE_EXTENSION));
                // The secret keyrings are listed again for every file, so keys added during the
                // batch are picked up.
                List<KeyInfo> secretKeyRingPaths = KeysUtility.GetExistingKeyrings(false, true);
                string suggestedKeyName = Path.GetFileName(completeDecPath);
                decryptionVerificationResult = fileDecryptor.Decrypt(decryptor, filePath, ref completeDecPath, ref suggestedKeyName, secretKeyRingPaths, true);
                // The comparison is done in lower case, so a tar extension in any letter case
                // triggers extraction.
                if (completeDecPath.ToLower().EndsWith(FolderPackager.TarExt))
                {
                    //lets see if the content of the tar exists already in the base folder
                    DirectoryInfo possibleExtractedFolder = new DirectoryInfo(completeDecPath.ToLower().Replace(FolderPackager.TarExt, string.Empty));
                    // By default the tar is extracted into the directory that holds it.
                    string extractTo = Path.GetDirectoryName(completeDecPath);
                    if (possibleExtractedFolder.Exists)
                    {
                        FolderAlreadyExistsEventArgs e = new FolderAlreadyExistsEventArgs
                        {
                            FullPath = possibleExtractedFolder.FullName,
                            Cancel = false
                        };
                        FolderAlreadyExists(this, e);
                        if (e.Cancel)
                        {
                            // A cancelled extraction is recorded as a failed entry with an
                            // explanatory message, and the decrypted tar is left on disk.
                            decryptionVerificationResult = new DecryptionVerificationResult(false, false, "Extraction of a tar content has been canceled.", null, false, false, false, false);
                            result.Add(new FSFileDecryptionVerificationResult(decryptionVerificationResult, filePath, completeDecPath));
                            continue;
                        }
                        // The handler's FinalPath replaces the extraction target; the existing
                        // folder itself is not removed here.
                        extractTo = e.FinalPath;
                    }
                    FolderPackager.ExtractTar(completeDecPath, extractTo);
                    FileInfo hiddenTarCreatedByDecryptor = new FileInfo(completeDecPath);
                    if (hiddenTarCreatedByDecryptor.Exists)
                    {
                        // The intermediate tar is deleted after extraction, so the extracted
                        // content is the only output.
                        hiddenTarCreatedByDecryptor.Delete();
                    }
                    // The reported path becomes the extraction folder rather than the tar.
                    completeDecPath = extractTo;
                }
                result.Add(new FSFileDecryptionVerificationResult(decryptionVerificationResult, filePath, completeDecPath));
            }
            return result;
        }

        /// <summary>
        /// Decrypts or verifies the clipboard text with the locally known secret keyrings and
        /// writes any non-empty output back to the clipboard. The returned result describes the
        /// outcome.
        /// </summary>
        public DecryptionVerificationResult DecryptClipboard()
        {
            DecryptionVerificationResult decryptionVerificationResult = null;
            MessageDecryptor decryptor = new MessageDecryptor();

            decryptor.OnPassphraseRequired += OnPassphraseRequiredHandler;
            decryptor.OnSignatureVerificationKeyRequired += Decryptor_OnSignatureVerificationKeyRequired;
            List<KeyInfo> secretKeyRings = KeysUtility.GetExistingKeyrings(false, true);
            // Starts out null because clipboard content has no file name to suggest; it is passed
            // by ref for the decryptor to fill.
            string suggestedKeyName = null;
            string resultText = null;
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms))
            {
                string clipboardText = Clipboard.GetText();
                sw.Write(clipboardText);
                sw.Flush();
                ms.Position = 0;
                using (var result = new MemoryStream())
                {
                    decryptionVerificationResult = fileDecryptor.Decrypt(decryptor, ms, result, ref suggestedKeyName, secretKeyRings);
                    result.Position = 0;
                    resultText = new StreamReader(result).ReadToEnd();
                }
            }
            // An empty result leaves the clipboard untouched, so a failed decryption keeps the
            // original ciphertext available.
            if (!string.IsNullOrEmpty(resultText))
            {
                Clipboard.SetText(resultText);
            }
            return decryptionVerificationResult;
        }

        /// <summary>
        /// Relays the decryptor's passphrase requests to this object's subscribers, keeping the
        /// decryptor's object as sender. With no subscriber the args are returned unchanged.
        /// </summary>
        private void OnPassphraseRequiredHandler(object sender, PassphraseRequiredEventArgs e)
        {
            if (OnPassphraseRequired != null)
            {
                OnPassphraseRequired(sender, e);
            }
        }

        /// <summary>
        /// Supplies the public key needed to check a signature by searching the public keyrings
        /// this program manages. The key is returned by setting e.PublicKey.
        /// </summary>
        public void Decryptor_OnSignatureVerificationKeyRequired(object sender, SignatureVerificationKeyRequiredEventArgs e)
        {
            //iterate over all public keyrings that are managed by us and see if we can find the public key for the key id we requested
            KeyInfo signKeyRing = KeysUtility.GetExistingKeyrings(true, false).Where(p => p.LongKeyId == e.KeyId).ToList().FirstOrDefault();
            // No ring for the key ID leaves e.PublicKey unset; the report names the unknown signer.
            if (signKeyRing == null)
            {
                return;
            }
            using (var fs = new FileStream(signKeyRing.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The decoder stream accepts both armored and binary ring files.
                PgpPublicKeyRing signPubKeyRing = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(fs));
                foreach (PgpPublicKey signPubKey in signPubKeyRing.GetPublicKeys())
                {
                    // The ring is scanned again for the exact key ID; if more than one key
                    // matched, the last one assigned would win.
                    if ((signPubKey as PgpPublicKey).KeyId == e.KeyId)
                    {
                        e.PublicKey = signPubKey as PgpPublicKey;
                    }
                }
            }
        }

        /// <summary>
        /// Checks each detached signature against the file next to it and returns one result per
        /// signature file, in input order.
        /// </summary>
        public List<FSFileDecryptionVerificationResult> Verify(IEnumerable<string> signatureFilesPaths)
        {
            MessageDecryptor decryptor = new MessageDecryptor();

            decryptor.OnPassphraseRequired += OnPassphraseRequiredHandler;
            decryptor.OnSignatureVerificationKeyRequired += Decryptor_OnSignatureVerificationKeyRequired;

            List<FSFileDecryptionVerificationResult> fsFileDecryptionVerificationResultsList = new List<FSFileDecryptionVerificationResult>();
            foreach (string signatureFilePath in signatureFilesPaths)
            {
                SignatureInfo signInfo = null;
                string usedKeyId = string.Empty;
                // The signed file is assumed to share the signature's path with every occurrence
                // of the signature extension removed.
                string signedFilePath = signatureFilePath.Replace(EncFileExtStorage.SIGNATURE_FILE_EXTENSION, string.Empty);
                // Inputs without the signature extension get an IOError entry and are skipped, so
                // one wrong selection does not stop the batch.
                if (!signatureFilePath.ToLower().EndsWith(EncFileExtStorage.SIGNATURE_FILE_EXTENSION))
                {
                    DecryptionVerificationResult decryptionVerificationResult = new DecryptionVerificationResult(null, false, "File " + signatureFilePath + " is not a signature file.", null, false, false, false, false);
                    fsFileDecryptionVerificationResultsList.Add(new FSFileDecryptionVerificationResult(decryptionVerificationResult, signedFilePath, null) { IOError = true });
                    continue;
                }
                // Opening the signed file with FileShare.None fails if another process has it
                // open, and that exception ends the whole batch.
                using (FileStream signedFileStream = new FileStream(signedFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    using (FileStream signatureFileStream = new FileStream(signatureFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // usedKeyId is passed by ref and filled by the verifier. It then goes into
                        // the result slot that carries the message text for a non-signature file.
                        bool verified = decryptor.VerifyDetachedSignature(signedFileStream, signatureFileStream, out signInfo, ref usedKeyId);
                        DecryptionVerificationResult decryptionVerificationResult = new DecryptionVerificationResult(null, verified, usedKeyId, signInfo, false, false, false, false);
                        fsFileDecryptionVerificationResultsList.Add(new FSFileDecryptionVerificationResult(decryptionVerificationResult, signedFilePath, null));
                    }
                }
            }
            return fsFileDecryptionVerificationResultsList;
        }
    }
}
