/*
 * Manages OpenPGP keyrings for Outlook mail items with BouncyCastle. Rings live as armored files
 * in a folder under the roaming application data path, and also in the in-memory PgpKeyStore.
 * GetExistingKeyrings turns both sources into KeyInfo entries. The recipient and sender lookups
 * filter those entries with a case-insensitive substring match on the user ID, and
 * SelectPublicSubKeys then rereads the chosen files to pick an encryption key. Import, passphrase
 * change and expiration change all end in SaveKeyRing, which names each file from a key ID and an
 * extension, while the user-ID editors return new ring objects and leave saving to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BRAVAVO.Logic.OL;
using EShared;
using Localization;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using MimeKit;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using Support;

namespace BRAVAVO.Logic.PGP
{
    /// <summary>
    /// Static helpers only; the state they share is the logger, the key-storage folder on disk and
    /// the PgpKeyStore singleton.
    /// </summary>
    public class KeysUtility
    {
        #region InstanceConstructionAndDestruction

        #endregion

        #region Private Fields

        /// <summary>
        /// One logger for the whole class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region PublicProperties

        /// <summary>
        ///     inits and return the directory where BRAVAVO stores its keyrings in app data folder
        /// </summary>
        public static DirectoryInfo KeyStorageDir
        {
            // Computed on every read. The folder name comes from a localized format string applied
            // to an empty argument array and is combined with the roaming application data path.
            // The folder is created when absent, so callers can write into it without checking,
            // and each read returns a new DirectoryInfo.
            get
            {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var keyStorage = new DirectoryInfo(Path.Combine(appDataPath,
                    string.Format(ResourceStrings.TxID351_BRAVAVOKeyring___0___(), new object[] { })));
                if (!keyStorage.Exists) keyStorage.Create();
                return keyStorage;
            }
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Yields at most one encryption key per recipient that has a usable key and puts every
        /// other SMTP address in noKeyRecipients. Any exception is logged and thrown on to the
        /// caller.
        /// </summary>
        public static List<PgpPublicKey> GetRecipientPublicKeys(MailItem item, out List<string> noKeyRecipients,
            bool includeExpired = false)
        {
            try
            {
                var recipents = OutlookUtility.GetRecipentsSMTPAddresses(item);
                Log.DebugFormat(ResourceStrings.TxID760_Checking_Keys_());
                var pubKeyRings = new List<PgpPublicKey>();
                noKeyRecipients = new List<string>();
                foreach (var recipient in recipents)
                {
                    Log.DebugFormat(ResourceStrings.TxID764_Checking_recipent_public_key__0__(), recipient);
                    // Loads only public rings, file-based and in-memory alike, and does so again
                    // for every recipient.
                    var keyList = GetExistingKeyrings(true, false);
                    Log.DebugFormat(ResourceStrings.TxID736_query_for_key());
                    // The match is a case-insensitive substring test, so a user ID that wraps the
                    // address in a display name still matches. When includeExpired is false the
                    // test reads Expired == false and keeps only unexpired rings. When it is true
                    // the test reads Expired == Expired and keeps every ring. Revoked rings are
                    // always dropped.
                    var pubkeyList = keyList.Where(d => d.UserId.ToLower().Contains(recipient.ToLower()) && !d.Revoked &&
                                                        d.Expired == (includeExpired && d.Expired)).ToList();
                    Log.DebugFormat(ResourceStrings.TxID768_found_Keys_for_recipent__0__(), pubkeyList.Count);

                    if (pubkeyList != null && pubkeyList.Count > 0)
                    {
                        Log.DebugFormat(ResourceStrings.TxID772_pick_encryption_keys__0__());
                        // Each matching keyring is tried on its own, and one with no usable
                        // encryption key is passed over; a recipient left with none is listed
                        // in noKeyRecipients.
                        var key = new List<PgpPublicKey>();
                        foreach (var keyInfo in pubkeyList)
                        {
                            try { key.AddRange(SelectPublicSubKeys(new List<KeyInfo> { keyInfo })); }
                            catch (PublicKeyNotFoundException) { }
                        }
                        // Only the key chosen for the first usable keyring is used, so each
                        // recipient contributes at most one encryption key.
                        if (key != null && key.Count > 0) pubKeyRings.Add(key[0]);
                        else noKeyRecipients.Add(recipient);
                    }
                    else
                    {
                        Log.DebugFormat(ResourceStrings.TxID776_No_key());
                        noKeyRecipients.Add(recipient);
                    }
                }

                Log.DebugFormat(ResourceStrings.TxID780_Found__0__existing_recipient_keys(), pubKeyRings.Count);

                return pubKeyRings;
            }
            catch (Exception e)
            {
                Log.Error(ResourceStrings.TxID784_Unknown_Error_(), e);
                throw e;
            }
        }

        /// <summary>
        /// For each KeyInfo, rereads its ring from FilePath and picks one encryption key, returning
        /// the keys in input order. The first ring without a usable key throws
        /// PublicKeyNotFoundException, and the keys picked so far are lost. The file is opened with
        /// FileShare.None, so the open fails while another handle holds the file.
        /// </summary>
        public static List<PgpPublicKey> SelectPublicSubKeys(List<KeyInfo> encKeyInfos)
        {
            var encKeys = new List<PgpPublicKey>();
            foreach (var keyInfo in encKeyInfos)
            {
                PgpPublicKeyRing pgp = null;

                using (Stream inputStream = new FileStream(keyInfo.FilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    pgp = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(inputStream));
                }

                // A key is usable if it is an encryption key, is not revoked and is still inside
                // its validity window; GetValidSeconds of 0 means no expiry. Example: a key
                // created at noon with 86400 valid seconds passes until noon of the next day.
                var allEncryptionKeys = pgp.GetPublicKeys().Cast<PgpPublicKey>().Where(k =>
                        k.IsEncryptionKey && !k.IsRevoked() && (k.GetValidSeconds() > 0 ? k.CreationTime.AddSeconds(k.GetValidSeconds()) > DateTime.Now : true))
                    .ToList();

                // This filter only drops the master key, so every non-master encryption key
                // remains, in ring order.
                var elGamalEncryptionKeys = allEncryptionKeys.Where(k => !k.IsMasterKey).ToList();
                // First choice: a version 4 key from that list whose signature sets
                // CanEncryptCommunications in its hashed key flags; the first such key in ring
                // order wins.
                var feasibleEncryptionKeys = elGamalEncryptionKeys.Where(k =>
                {
                    return k.Version == 4;
                }).ToList();

                PgpPublicKey chosenKey = null;
                if (feasibleEncryptionKeys.Any())
                {
                    foreach (var k in feasibleEncryptionKeys)
                    {
                        var keySignatures = k.GetKeySignatures();
                        foreach (PgpSignature sig in keySignatures)
                        {
                            // The masked test needs the communications bit itself, so a key
                            // flagged only for storage encryption fails here.
                            if ((sig.GetHashedSubPackets().GetKeyFlags() & PgpKeyFlags.CanEncryptCommunications) == PgpKeyFlags.CanEncryptCommunications)
                            {
                                chosenKey = k;
                                break;
                            }
                        }
                        if (chosenKey != null) { break; } // out of the crazy nested loop :)))
                    }
                }

                // if no valid key by signatures found, try one of the previous ones (for compatibility)
                if (chosenKey == null)
                {
                    if (elGamalEncryptionKeys.Any())
                    {
                        // Second choice ignores version and flags and takes the first non-master
                        // encryption key.
                        chosenKey = elGamalEncryptionKeys[0];
                    }
                }

                // if still no valid key found, try the master encryption key (for compatibility)
                if (chosenKey == null)
                {
                    if (allEncryptionKeys.Any())
                    {
                        // Last choice can be the master key itself, when it can encrypt and no
                        // other key qualified.
                        chosenKey = allEncryptionKeys[0];
                    }
                }

                if (chosenKey == null || !chosenKey.IsEncryptionKey)
                {
                    throw new PublicKeyNotFoundException(StringResources.LocalizedText42(), null);
                }

                encKeys.Add(chosenKey);
            }
            return encKeys;
        }

        /// <summary>
        /// Returns the ring's master key, or null when no key in the ring is marked as master.
        /// </summary>
        public static PgpPublicKey GetMasterPgpPublicKey(PgpPublicKeyRing pubKeyRing)
        {
            PgpPublicKey key = null;
            //iterate keyring - find master key (there is always only one master key in a keyring)
            foreach (PgpPublicKey k in pubKeyRing.GetPublicKeys())
            {
                if (k.IsMasterKey) key = k;
            }
            return key;
        }

        /// <summary>
        /// Secret-ring counterpart of GetRecipientPublicKeys, using the same substring and
        /// includeExpired test. It returns the first matching KeyInfo per recipient and does not
        /// inspect that ring's subkeys.
        /// </summary>
        public static List<KeyInfo> GetRecipientPrivateKeys(MailItem item, out List<string> noKeyRecipients,
            bool includeExpired = false)
        {
            try
            {
                var recipents = OutlookUtility.GetRecipentsSMTPAddresses(item);
                var secKeyRings = new List<KeyInfo>();
                noKeyRecipients = new List<string>();
                foreach (var recipient in recipents) //find key for every recipent
                {
                    Log.DebugFormat(ResourceStrings.TxID877_Checking__0__for_priv_keys(), recipient);
                    var keyList = GetExistingKeyrings(false, true);
                    var privKeyList = keyList.Where(d => d.UserId.ToLower().Contains(recipient.ToLower()) && !d.Revoked &&
                                                         d.Expired == (includeExpired && d.Expired));
                    // Materializes the query once, so Any and the indexing below don't run the
                    // filter twice.
                    var pubKeyList = privKeyList as IList<KeyInfo> ?? privKeyList.ToList();
                    if (pubKeyList.Any()) //found key
                    {
                        secKeyRings.Add(pubKeyList.ToList()[0]);
                    }
                    else //no key found
                    {
                        Log.DebugFormat(ResourceStrings.TxID776_No_key());
                        noKeyRecipients.Add(recipient); //add mailaddresses with no keys in a list
                    }
                }

                Log.DebugFormat(ResourceStrings.TxID780_Found__0__existing_recipient_keys(), secKeyRings.Count);

                return secKeyRings;
            }
            catch (Exception e)
            {
                Log.Error(ResourceStrings.TxID784_Unknown_Error_(), e);
                throw e;
            }
        }

        /// <summary>
        /// Reads the secret ring at kinfPath, re-protects every key that holds private material and
        /// writes the result to the key-storage folder.
        /// </summary>
        public static void ChangeKeyringPassphrase(string kinfPath, string oldPassphrase, string newPassphrase)
        {
            PgpSecretKeyRing pp2 = null;
            using (Stream inputStream = new FileStream(kinfPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                pp2 = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream((inputStream)));
                inputStream.Close();
            }
            // The passphrases are taken as UTF-8, as KeyRingBuilder protects the keys and as
            // signing, decryption and IsPassphraseValidForKey open them.
            foreach (PgpSecretKey key in pp2.GetSecretKeys())
            {
                // Keys without private material have nothing to re-encrypt and are kept as they
                // are. InsertSecretKey replaces the entry with the same key ID rather than adding
                // a new one.
                if (!key.IsPrivateKeyEmpty)
                    pp2 = PgpSecretKeyRing.InsertSecretKey(pp2, PgpSecretKey.CopyWithNewPasswordUtf8(key, oldPassphrase.ToCharArray(),
                        newPassphrase.ToCharArray(), SymmetricKeyAlgorithmTag.Aes256, new SecureRandom()));
            }

            // The ring is re-encrypted with AES-256 and saved under its key ID with the default
            // secret extension, which replaces the existing file of that name. The passphrase is
            // checked inside CopyWithNewPasswordUtf8, so a wrong old passphrase throws there before
            // anything is written.
            SaveKeyRing(pp2, pp2.GetSecretKey().KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), null);
        }

        /// <summary>
        /// Adds userId to the master key in both rings, certified by the master private key, and
        /// returns new ring objects. Nothing is written to disk, so the caller must save the
        /// result. A user ID equal to an existing one, ignoring case, throws PgpException before
        /// the passphrase is used.
        /// </summary>
        public static KeyRings AddUserIdToKey(string userId, char[] passphrase, KeyRings keyRings)
        {
            var secretKeyRing = keyRings.PgpSecretKeyRing;
            var publicKeyRing = keyRings.PgpPublicKeyRing;

            var userIdKeyInUserC = secretKeyRing.GetPublicKey().GetUserIds();
            foreach (var useridInUserCKey in userIdKeyInUserC)
            {
                if (useridInUserCKey.ToString().ToLower() == userId.ToLower())
                {
                    throw new PgpException(StringResources.LocalizedText63());
                }
            }
            //get ExtractPrivateKey from PGPSecKeyRing
            var pgpPrivKey = secretKeyRing.GetSecretKey().ExtractPrivateKeyUtf8(passphrase);
            //create and init a signature generator based upon the userC private key's algorythm
            var sGen = new PgpSignatureGenerator(pgpPrivKey.PublicKeyPacket.Algorithm, HashAlgorithmTag.Sha512);
            // The new ID gets a positive self-certification made with the master private key over
            // SHA-512.
            sGen.InitSign(PgpSignature.PositiveCertification, pgpPrivKey);
            // The hashed subpackets carry the master key's validity seconds, marked critical, so
            // the new self-signature states the same expiry as the key; a value of 0 leaves the
            // key without expiry.
            var csGen = new PgpSignatureSubpacketGenerator();

            //make sure the userC of the pub key expires when he said it would
            csGen.SetKeyExpirationTime(true, secretKeyRing.GetPublicKey().GetValidSeconds());

            //add the subpacket to the package
            sGen.SetHashedSubpackets(csGen.Generate());

            //get grab the keys and sign/certificate the new private-public key cert
            var mailBoxSignature = sGen.GenerateCertification(userId, secretKeyRing.GetPublicKey());

            //with the signature now available, link the signature and new user ID together
            var pubKey = PgpPublicKey.AddCertification(secretKeyRing.GetPublicKey(), userId, mailBoxSignature);

            //ok all certed - now time to insert the sigs back into the keys and everything else that remains is to overlay the new pubkey into the old keyRing
            var oldPubKeyRing = PgpPublicKeyRing.RemovePublicKey(publicKeyRing, secretKeyRing.GetPublicKey());
            // The master key is taken out and put back, so the public ring holds the version with
            // the new certification. ReplacePublicKeys then copies those public parts into the
            // secret ring, which keeps both rings in step.
            var newPubKeyRing = PgpPublicKeyRing.InsertPublicKey(oldPubKeyRing, pubKey);
            var newSecKeyRing = PgpSecretKeyRing.ReplacePublicKeys(secretKeyRing, newPubKeyRing);
            //complete !
            return new KeyRings(newPubKeyRing, newSecKeyRing);
        }

        /// <summary>
        /// Mirror of AddUserIdToKey: strips userId and its certifications from the master key and
        /// rebuilds both rings the same way. No passphrase is needed because nothing is signed, and
        /// nothing is saved.
        /// </summary>
        public static KeyRings RemoveUserIdFromToKey(string userId, KeyRings keyRings)
        {
            var secretKeyRing = keyRings.PgpSecretKeyRing;
            var publicKeyRing = keyRings.PgpPublicKeyRing;

            var pubKey = PgpPublicKey.RemoveCertification(secretKeyRing.GetPublicKey(), userId);
            // removing public keys..
            var oldPubKeyRing = PgpPublicKeyRing.RemovePublicKey(publicKeyRing, secretKeyRing.GetPublicKey());
            var newPubKeyRing = PgpPublicKeyRing.InsertPublicKey(oldPubKeyRing, pubKey);
            var newSecKeyRing = PgpSecretKeyRing.ReplacePublicKeys(secretKeyRing, newPubKeyRing);
            return new KeyRings(newPubKeyRing, newSecKeyRing);
        }

        public static void SetuPrimaryUserId(string keyRingPath)
        {
            using (var input =
                   new FileStream(keyRingPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var pgpIn = new BcpgInputStream(PgpUtilities.GetDecoderStream(input));
                while (pgpIn.NextPacketTag() != PacketTag.UserId)
                {
                    pgpIn.ReadPacket();
                }

                pgpIn.ReadPacket();
            }
        }

        /// <summary>
        /// Builds the target path in KeyStorageDir from id and an extension, then delegates to the
        /// path overload and returns the full path written. A null, empty or whitespace extension
        /// is replaced by the default secret or public extension, chosen by the ring's type.
        /// </summary>
        public static string SaveKeyRing(PgpKeyRing ring, string id, string extParam)
        {
            string ext = null;
            ext = extParam;
            if (string.IsNullOrWhiteSpace(extParam))
            {
                if (ring is PgpSecretKeyRing) ext = ResourceStrings.TxBRAVAVO_SECRET_KEYRING_EXT();
                else ext = ResourceStrings.TxBRAVAVO_PUB_KEYRING_EXT();
            }
            return SaveKeyRing(
                Path.Combine(KeyStorageDir.FullName, string.Format(ResourceStrings.TxID_FORMAT1_FORMAT2(), id, ext)), ring);
        }

        /// <summary>
        /// Writes the ring in armored form to path, creating or truncating the file. A ring that is
        /// neither public nor secret throws ArgumentException after the file has already been
        /// opened for writing.
        /// </summary>
        public static string SaveKeyRing(string path, PgpKeyRing ring)
        {
            using (Stream outStream =
                new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Stream armoredOut;
                // Both ring types encode into the wrapper returned by ArmoredOutputStreamHelper.
                armoredOut = ArmoredOutputStreamHelper.Create(outStream);
                if (ring is PgpPublicKeyRing)
                {
                    (ring as PgpPublicKeyRing).Encode(armoredOut);
                }
                else if (ring is PgpSecretKeyRing)
                {
                    (ring as PgpSecretKeyRing).Encode(armoredOut);
                }
                else
                {
                    throw new ArgumentException(ResourceStrings.TxID895_WRONG_FORMAT());
                }

                // The armored stream is flushed and closed before the file stream, so anything it
                // still holds reaches the file first.
                armoredOut.Flush();
                armoredOut.Close();
                armoredOut = null;
                outStream.Flush();
                outStream.Close();
            }

            return path;
        }

        /// <summary>
        ///     Gets all BRAVAVO Keyrings from file system (app data) and from session keyrings
        /// </summary>
        /// <returns>List of key infos for the found keyrings</returns>
        public static List<KeyInfo> GetExistingKeyrings(bool pub, bool secret)
        {
            var d = KeyStorageDir;
            var secKeyRings = d.GetFiles(ResourceStrings.TxFILE_EXT_FILTER_SECRING());
            var pubKeyRings = d.GetFiles(ResourceStrings.TxFILE_EXT_FILTER_PUBRING());
            var fileList = new List<FileInfo>();
            if (secret) fileList.AddRange(secKeyRings);
            if (pub) fileList.AddRange(pubKeyRings);
            var keyList = new List<KeyInfo>();

            //add file based keyRings
            foreach (var file in fileList)
                if (file.Exists)
                {
                    FileStream stream = null;
                    try
                    {
                        // A file is parsed only when its extension equals the matching extension
                        // string exactly (case-sensitive ==) and that kind was requested. Any
                        // other file is opened and closed without adding an entry.
                        stream = file.OpenRead();
                        //get sec key
                        if (file.Extension == ResourceStrings.TxSECRET_KEYRING_FILE_EXT() && secret)
                        {
                            // A secret-ring entry describes the first secret key of the ring.
                            var secKey = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(stream)).GetSecretKey();

                            keyList.Add(KeyInfo.FromPGPSecretKey(secKey, file.FullName, false));
                        }
                        else if (file.Extension == ResourceStrings.TxPUB_KEYRING_FILE_EXT() && pub)
                        {
                            // A public-ring entry describes the master key found by
                            // GetMasterPgpPublicKey.
                            var pubKey = GetMasterPgpPublicKey(new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(stream)));

                            keyList.Add(KeyInfo.FromPGPPublicKey(pubKey, file.FullName, false));
                        }
                    }
                    catch (IOException eIO)
                    {
                        // Only IOException is caught: the file is logged and skipped, while other
                        // exceptions from parsing end the whole call.
                        Log.Error(ResourceStrings.TxID899_Error_reading_BRAVAVO_key_file_(), eIO);
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                            stream = null;
                        }
                    }
                }

            // In-memory rings come from the PgpKeyStore singleton; a null collection is treated as
            // having none of that kind.
            if (secret && PgpKeyStore.GetInstance().GetSecretKeyRings() != null)
                //add ram based keyRings
                foreach (var ring in PgpKeyStore.GetInstance().GetSecretKeyRings().Values)
                {
                    var secKey = ring.GetSecretKey();

                    keyList.Add(KeyInfo.FromPGPSecretKey(secKey, null, true));
                }

            if (pub && PgpKeyStore.GetInstance().GetPublicKeyRings() != null)
                foreach (var ring in PgpKeyStore.GetInstance().GetPublicKeyRings().Values)
                {
                    var pubKey = GetMasterPgpPublicKey(ring);
                    keyList.Add(KeyInfo.FromPGPPublicKey(pubKey, null, true));
                }

            return keyList;
        }

        /// <summary>
        /// Finds the sender's encryption key, or null when no ring matches; senderSmtpAddrees
        /// receives the resolved address. All matching unexpired, unrevoked public rings go to
        /// SelectPublicSubKeys together, so one matching ring without a usable encryption key makes
        /// the whole call throw. Otherwise the key from the first matching ring is returned.
        /// </summary>
        public static PgpPublicKey GetSendersPublicKey(MailItem sendingItemFromEvent, out string senderSmtpAddrees)
        {
            var sendersUniversalUniqueSmtpAddress = OutlookUtility.GetSendersUniversalSmtpAddress(sendingItemFromEvent);
            var fromUserId = sendersUniversalUniqueSmtpAddress.Address;
            PgpPublicKey myPubKey = null;
            Log.DebugFormat(ResourceStrings.TxID764_Checking_recipent_public_key__0__(), fromUserId);
            var keyList = GetExistingKeyrings(true, false);
            Log.DebugFormat(ResourceStrings.TxID736_query_for_key());
            Log.DebugFormat(ResourceStrings.TxID910_check_for_null(), keyList == null, string.IsNullOrEmpty(fromUserId));
            // An empty address would match every ring here, since every string contains the empty
            // string.
            var pubkeyList = keyList.Where(d => d.UserId.ToLower().Contains(fromUserId.ToLower()) && !d.Revoked &&
                                                d.Expired == false).ToList();
            Log.DebugFormat(ResourceStrings.TxID_sender_keys_found__0__(), pubkeyList.Count);
            if (pubkeyList != null && pubkeyList.Count > 0)
            {
                var key = SelectPublicSubKeys(pubkeyList);
                if (key != null && key.Count > 0)
                {
                    myPubKey = key[0];
                }
            }

            senderSmtpAddrees = fromUserId;
            return myPubKey;
        }

        /// <summary>
        /// Imports every object in the file and saves each ring under its key ID with the default
        /// extension for its type. Any failure is logged and replaced by an ApplicationException
        /// with a generic localized message. ReadKeyRings reads the whole file first, so rings
        /// saved before a failing object stay on disk.
        /// </summary>
        public static void ImportKeyRingFromFile(string fileName)
        {
            using (Stream kin = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                try
                {
                    foreach (var ring in ReadKeyRings(kin))
                    {
                        if (ring is PgpPublicKeyRing pubRing)
                        {
                            var pubKey = pubRing.GetPublicKey();
                            var path = SaveKeyRing(pubRing, pubKey.KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), null);
                        }
                        else if (ring is PgpSecretKeyRing secRing)
                        {
                            var secKey = secRing.GetSecretKey();

                            var path = SaveKeyRing(secRing, secKey.KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), null);
                        }
                        else
                        {
                            // An unknown object, or the single null that ReadKeyRings returns for
                            // an empty file, stops the import here; the catch below turns this
                            // into the generic exception.
                            kin.Close();
                            throw new ApplicationException(StringResources.LocalizedText32());
                        }
                    }
                    kin.Close();
                }
                catch (Exception e)
                {
                    Log.Error(ResourceStrings.TxID925_IMPORT_FAILED(), e);
                    throw new ApplicationException(StringResources.LocalizedText31());
                }
            }
        }


        /// <summary>
        /// Imports the clipboard's text and reports the outcome in a message box. Exceptions from
        /// parsing or saving are not caught here, and Windows Forms clipboard access needs an STA
        /// thread.
        /// </summary>
        public static void ImportKeyRingFromClipboard(IWin32Window owner)
        {
            var clipInput = Clipboard.GetText(TextDataFormat.Text);
            string message = null;
            // An empty clipboard reaches ImportKeyRingFromString as an empty string and so ends in
            // the failure box, with the reason appended.
            if (ImportKeyRingFromString(clipInput, ref message))
                MessageBox.Show(owner,
                    StringResources.LocalizedText18() + ResourceStrings.TxID2541_Hat_neue_Schl_ssel_importiert_(),
                    StringResources.LocalizedText92(), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            else
                MessageBox.Show(owner,
                    StringResources.LocalizedText25() +
                    ResourceStrings.TxID2541_Hat_neue_Schl_ssel_importiert_() + message,
                    StringResources.LocalizedText59(), MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
        }

        /// <summary>
        /// Writes input into memory through a StreamWriter (UTF-8) and imports each ring found, the
        /// same way ImportKeyRingFromFile does. It returns false and sets message when an object is
        /// not a key ring, which includes null, empty or whitespace-only input, and rings handled
        /// before that are already saved. Parse and I/O errors are thrown rather than returned as
        /// false.
        /// </summary>
        public static bool ImportKeyRingFromString(string input, ref string message)
        {
            var memStream = new MemoryStream();
            var strWriter = new StreamWriter(memStream);

            strWriter.Write(input);
            strWriter.Flush();

            // Rewinds after writing so reading starts at the first byte.
            memStream.Position = 0;
            foreach (var ring in ReadKeyRings(memStream))
            {
                if (ring is PgpPublicKeyRing pubRing)
                {
                    var pubKey = pubRing.GetPublicKey();
                    var path = SaveKeyRing(pubRing, pubKey.KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), null);
                }
                else if (ring is PgpSecretKeyRing secRing)
                {
                    var secKey = secRing.GetSecretKey();

                    var path = SaveKeyRing(secRing, secKey.KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), null);
                }
                else
                {
                    memStream.Close();

                    // message is set only on this path; on success it keeps the caller's value.
                    message = StringResources.LocalizedText26();

                    return false;
                }
            }
            memStream.Close();
            return true;
        }

        /// <summary>
        /// Every object in a binary stream or in one or more armored blocks, in order; one null
        /// when there is none, which the importers treat like an unknown packet.
        /// </summary>
        private static List<PgpObject> ReadKeyRings(Stream input)
        {
            var objects = new List<PgpObject>();
            while (true)
            {
                int c;
                // Skips leading whitespace bytes, then steps back one byte so the decoder sees the
                // first non-space byte. This needs a seekable stream, which FileStream and
                // MemoryStream both are.
                while ((c = input.ReadByte()) >= 0 && char.IsWhiteSpace((char)c)) { }
                // Once only whitespace is left, returns the objects read so far, or a single null
                // when there were none.
                if (c < 0) return objects.Count > 0 ? objects : new List<PgpObject> { null };
                input.Position--;
                // GetDecoderStream decides on each pass whether the data is armored or binary. The
                // factory yields objects until it returns null, and the outer loop then looks for
                // another block from the current position.
                var factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(input));
                PgpObject obj;
                while ((obj = factory.NextPgpObject()) != null) objects.Add(obj);
            }
        }

        /// <summary>
        /// Returns every unexpired, unrevoked secret-ring entry whose user ID contains the sender's
        /// address ignoring case, not just the first; entries with a null user ID are skipped. The
        /// result is null only when keyList is null.
        /// </summary>
        public static List<KeyInfo> GetSendersPrivateKey(MailItem sendingItemFromEvent, out string senderSmtpAddrees)
        {
            List<KeyInfo> secKeyRings = null;
            var sendersUniversalUniqueSmtpAddress = OutlookUtility.GetSendersUniversalSmtpAddress(sendingItemFromEvent);
            var fromUserId = sendersUniversalUniqueSmtpAddress.Address;
            Log.DebugFormat(ResourceStrings.TxID764_Checking_recipent_public_key__0__(), fromUserId);
            var keyList = GetExistingKeyrings(false, true);
            Log.DebugFormat(ResourceStrings.TxID2546_query_for_my_key());
            Log.DebugFormat(ResourceStrings.TxID909_check_for_null_pubkeyfromAD(), keyList == null, string.IsNullOrEmpty(fromUserId));
            if (keyList != null)
            {
                secKeyRings = keyList.Where(d => d.UserId != null && d.UserId.ToLower().Contains(fromUserId.ToLower()) && !d.Revoked &&
                                                   d.Expired == false).ToList();
                Log.DebugFormat(ResourceStrings.TxID_sender_keys_found__0__(), secKeyRings.Count);
            }

            senderSmtpAddrees = fromUserId;
            return secKeyRings;
        }

        /// <summary>
        /// Rebuilds the key from the secret ring at secKeyRingPath with a new expiration. The
        /// master key and one subkey are decrypted with passphrase and certified again under the
        /// first user ID with the new expiry. The remaining user IDs are then added back through
        /// AddUserIdToKey, and both rings are saved to the key-storage folder.
        /// </summary>
        public static void ChangeExpirtaion(string secKeyRingPath, string pubKeyRingPath, char[] passphrase,
            DateTime newExpirationDateTime)
        {
            var userIds = new List<string>();
            PgpSecretKeyRing ppin = null;
            //open secring file to get the key ids
            using (Stream inputStream = new FileStream(secKeyRingPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                ppin = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream((inputStream)));
            }

            var secretKeys = ppin.GetSecretKeys();
            PgpSecretKey masterKey = null;
            PgpSecretKey subKey = null;
            //find the subkeys on file
            foreach (PgpSecretKey key in secretKeys)
                if (key.IsMasterKey)
                {
                    // A second master key throws ArgumentException; when there are several
                    // non-master keys, only the last one seen is kept as subKey.
                    if (masterKey != null) throw new ArgumentException(ResourceStrings.TxID2547_Es_gibt_mehr_als_einen_Masterkey());

                    masterKey = key;
                }
                else
                {
                    subKey = key;
                }

            //get existing user ids
            foreach (string userId in masterKey.PublicKey.GetUserIds())
            {
                userIds.Add(userId);
            }

            //We We're gonna generate a new secret key ring
            var secKey = masterKey.ExtractPrivateKeyUtf8(passphrase);
            // The public keys are copied without user IDs so the ring generator can attach fresh
            // certifications carrying the new expiry.
            var pubKey = CopyPublicKey(masterKey.PublicKey);
            var sKey = subKey.ExtractPrivateKeyUtf8(passphrase);
            var pKey = CopyPublicKey(subKey.PublicKey);
            var masterKeypair = new PgpKeyPair(pubKey, secKey);
            var subKeyPair = new PgpKeyPair(pKey, sKey);
            // Create the Signature SubPacket for PgpKeyRingGenerator Object

            //generate Expiraton
            var subPacketGenerator = new PgpSignatureSubpacketGenerator();
            //get creation time of the master key
            var creationDate = ppin.GetPublicKey().CreationTime;
            //calc difference to expirydate
            var numOfSecondsToExpiration = (int)Math.Ceiling((newExpirationDateTime - creationDate).TotalSeconds);
            // Seconds from the master key's creation to the new expiry, rounded up. Example: 10
            // days and 0.5 seconds after creation gives 864000.5, which is stored as 864001.
            subPacketGenerator.SetKeyExpirationTime(false, numOfSecondsToExpiration);

            //generate subpacket
            var signatureSubpacket = subPacketGenerator.Generate();

            //create ring generator
            var keyRingGen = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, masterKeypair,
                    userIds[0], SymmetricKeyAlgorithmTag.Aes256, HashAlgorithmTag.Sha512, true,
                    passphrase,
                    false, signatureSubpacket, null,
                    new SecureRandom());

            //add our one and only subkey
            keyRingGen.AddSubKey(subKeyPair, HashAlgorithmTag.Sha512);

            //get the secret and pub keyring
            var skr = keyRingGen.GenerateSecretKeyRing();
            // The generator protects the secret keys with AES-256 under the same passphrase, and
            // both rings come from it, so they share the master key and the subkey.
            var keyRingsNew = new KeyRings(keyRingGen.GeneratePublicKeyRing(), skr);

            //add more user ids
            if (userIds.Count > 1)
            {
                for (var i = 1; i < userIds.Count; i++)
                {
                    // Each extra ID is certified with the master key, which AddUserIdToKey
                    // decrypts again with the same passphrase. Its self-signature copies the
                    // master's validity seconds, which are now the new value.
                    keyRingsNew = AddUserIdToKey(userIds[i], passphrase, keyRingsNew);
                }
            }

            //save them to separate files with a new name
            var secPath = SaveKeyRing(keyRingsNew.PgpSecretKeyRing, keyRingsNew.PgpSecretKeyRing.GetSecretKey().KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), ResourceStrings.TxBRAVAVO_SECRET_KEYRING_EXT());
            // Both rings are named after the master key ID with explicit extensions;
            // FileMode.Create in SaveKeyRing replaces any existing file of that name.
            var pubPath = SaveKeyRing(keyRingsNew.PgpPublicKeyRing, keyRingsNew.PgpPublicKeyRing.GetPublicKey().KeyId.ToString(ResourceStrings.TxHEX_FORMAT()), ResourceStrings.TxBRAVAVO_PUB_KEYRING_EXT());
            return;
        }

        private static PgpPublicKey CopyPublicKey(PgpPublicKey copyPublicKey)
        {
            PgpPublicKey pKeyCopy = null;
            var signatures = copyPublicKey.GetSignatures();
            foreach (PgpSignature signature in signatures)
                pKeyCopy = PgpPublicKey.RemoveCertification(copyPublicKey, signature);
            var userIds = copyPublicKey.GetUserIds();

            // Removes each user ID, together with its certifications, from the given key; the
            // returned key keeps the same key material.
            pKeyCopy = copyPublicKey;
            foreach (string userId in userIds)
                pKeyCopy = PgpPublicKey.RemoveCertification(pKeyCopy, userId);
            return pKeyCopy;
        }

        /// <summary>
        /// Reads the public key ring at the start of the file, armored or binary; the using block
        /// closes the stream even when parsing throws.
        /// </summary>
        public static PgpPublicKeyRing GetPublicKeyRingFromPath(string publicKeyFilePath)
        {
            var fi = new FileInfo(publicKeyFilePath);
            PgpPublicKeyRing ret = null;
            using (Stream input = fi.OpenRead())
            {
                ret = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(input));
                input.Flush();
                input.Close();
            }

            return ret;
        }

        /// <summary>
        /// Secret-ring counterpart of GetPublicKeyRingFromPath.
        /// </summary>
        public static PgpSecretKeyRing GetSecretKeyRingFromPath(string secretKeyFilePath)
        {
            PgpSecretKeyRing ret = null;
            var fi = new FileInfo(secretKeyFilePath);
            using (Stream input = fi.OpenRead())
            {
                ret = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(input));
                input.Flush();
                input.Close();
            }

            return ret;
        }

        /// <summary>
        /// Opens the file and delegates; the stream is disposed once the key has been found or the
        /// search has thrown.
        /// </summary>
        public static PgpSecretKey GetFirstSigningSecretKey(string fileName)
        {
            using (Stream keyIn = File.OpenRead(fileName))
            {
                return GetFirstSigningSecretKey(keyIn);
            }
        }

        /// <summary>
        /// Reads every secret ring in the input as a bundle and returns the first key, in ring
        /// order and then key order, that can sign and carries private material. Throws
        /// ArgumentException when there is none. The returned key is still encrypted.
        /// </summary>
        public static PgpSecretKey GetFirstSigningSecretKey(Stream input)
        {
            var pgpSec = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(input));

            foreach (PgpSecretKeyRing keyRing in pgpSec.GetKeyRings())
                foreach (PgpSecretKey key in keyRing.GetSecretKeys())
                    if (key.IsSigningKey && !key.IsPrivateKeyEmpty)
                        return key;

            throw new ArgumentException(ResourceStrings.TxID2554_Can_t_find_signing_key_in_key_ring());
        }

        /// <summary>
        /// File overload: opens keyIn for reading with FileShare.Read and delegates.
        /// </summary>
        public static bool IsPassphraseValidForKey(string keyIn, char[] passphrase, ref string errorMessage)
        {
            using (Stream stream = new FileStream(keyIn, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return IsPassphraseValidForKey(stream, passphrase, ref errorMessage);
            }
        }

        /// <summary>
        /// Tries to decrypt the first signing secret key with passphrase and returns true on
        /// success, leaving errorMessage unchanged. A PgpException gives false: the
        /// incorrect-passphrase text when the lower-cased message starts with the resource prefix,
        /// otherwise a recovery text followed by the exception message. Other exceptions, such as
        /// the ArgumentException for a ring without a signing key, propagate.
        /// </summary>
        public static bool IsPassphraseValidForKey(Stream keyIn, char[] passphrase, ref string errorMessage)
        {
            var valid = true;
            try
            {
                GetFirstSigningSecretKey(keyIn).ExtractPrivateKeyUtf8(passphrase);
            }
            catch (PgpException e)
            {
                if (e.Message.ToLower().StartsWith(ResourceStrings.TxwasntableToDecodeSecretKeyPleaseCheckThePassword()))
                    errorMessage = ResourceStrings.TxID2558_Incorrect_passphrase();
                else
                    errorMessage = ResourceStrings.TxID2559_could_not_recover_key() + e.Message;

                valid = false;
            }

            return valid;
        }

        #endregion
    }
}
