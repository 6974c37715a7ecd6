/*
 * Decrypts and verifies OpenPGP data with BouncyCastle, turning most failures into a
 * DecryptionVerificationResult rather than an exception. DecryptMessage reads the first packet
 * and, for encrypted data, calls FindPrivateKey, which uses findSecretKey to search the supplied
 * key list and raises OnPassphraseRequired when no passphrase is cached. The decrypted or
 * decompressed literal data then goes through pipeAll into the output stream, which also feeds a
 * one-pass signature when a key is known. Any trailing signature is then judged by
 * checkSignatureResult. Public keys for verification come from OnSignatureVerificationKeyRequired,
 * which the clear-signed and detached verification paths also use. Passphrases returned by the
 * handler stay in _passphrases for later calls on the same instance.
 */
using EShared;
using Localization;
using log4net;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace BRAVAVO.Logic
{
    /// <summary>
    /// Holds per-instance state in _passphrases, so one instance reused for several messages
    /// prompts only once for a key whose passphrase the handler already returned.
    /// </summary>
    public class MessageDecryptor
    {
        internal static readonly ILog logger = LogManager.GetLogger(typeof(MessageDecryptor));

        /// <summary>
        /// Occurs, when signatures shall be verified and the public key needs to be retrieved from the key ring.
        /// </summary>
        public event EventHandler<SignatureVerificationKeyRequiredEventArgs> OnSignatureVerificationKeyRequired;

        /// <summary>
        /// Occurs, when a passphrase for the private key which is used to decrypt the message has not yet been cached.
        /// </summary>
        public event EventHandler<PassphraseRequiredEventArgs> OnPassphraseRequired;

        /// <summary>
        /// Null until the first passphrase prompt, then replaced wholesale by the dictionary the
        /// OnPassphraseRequired handler returns, keyed by private key id.
        /// </summary>
        private Dictionary<long, char[]> _passphrases;

        // The names the decryptors call these by.
        internal DecryptionVerificationResult Decrypt(Stream input, List<Logic.PGP.KeyInfo> keys, Stream output, out string filename) => DecryptMessage(input, keys, output, out filename);
        internal DecryptionVerificationResult DecryptStream(Stream input, List<Logic.PGP.KeyInfo> keys, Stream output, out string filename) => DecryptMessage(input, keys, output, out filename);
        /// <summary>
        /// Both verify aliases run the clear-signed check; the recovered clear text is written into
        /// the given MemoryStream.
        /// </summary>
        internal bool VerifyFile(Stream input, MemoryStream text, out Logic.PGP.SignatureInfo sigInfo, out string message) => VerifyClearSigned(input, text, out sigInfo, out message);
        internal bool VerifyStream(Stream input, MemoryStream text, out Logic.PGP.SignatureInfo sigInfo, out string message) => VerifyClearSigned(input, text, out sigInfo, out message);

        /// <summary>
        /// Handles three kinds of first packet: an encrypted-data list (possibly after a marker),
        /// compressed data, or anything else, which yields an all-null result. Exceptions inside
        /// the try become failure results, so callers read the outcome from the returned object.
        /// </summary>
        internal DecryptionVerificationResult DecryptMessage(Stream encryptedStream, List<Logic.PGP.KeyInfo> keys, Stream resultStream, out string filename)
        {
            filename = null;

            bool resB = false;
            string message = string.Empty;
            // Stays -1 until FindPrivateKey finds a key; the PgpException handler uses this to
            // decide whether cached passphrases should be dropped.
            long keyId = -1;

            bool isencrypted = false;
            bool issigned = false;
            bool integrityProtected = false;
            bool integrityCheck = false;

            BRAVAVO.Logic.PGP.SignatureInfo info = null;

            // Accepts both ASCII-armored and binary input, since the decoder stream removes armor
            // when it is present.
            Stream decoderStream = PgpUtilities.GetDecoderStream(encryptedStream);


            PgpCompressedData cData = null;
            Stream compressedStream = null;
            PgpEncryptedDataList enc = null;

            PgpPrivateKey privKey = null;
            PgpPublicKeyEncryptedData pbe = null;

            PgpOnePassSignature ops = null;
            PgpPublicKey pubKey = null;

            PgpObject obj = null;
            PgpSignature pgpSignature = null;

            try
            {
                PgpObjectFactory objfact = new PgpObjectFactory(decoderStream);

                obj = objfact.NextPgpObject();

                if (obj is PgpEncryptedDataList)
                {
                    enc = (PgpEncryptedDataList)obj;
                    isencrypted = true;
                }
                else if (obj is PgpMarker)
                {
                    // A marker packet carries no data, so the object after it is taken as the
                    // encrypted-data list.
                    enc = (PgpEncryptedDataList)objfact.NextPgpObject();
                    isencrypted = true;
                }
                else if (obj is PgpCompressedData)
                {
                    cData = obj as PgpCompressedData;
                }
                else if (obj is PgpSignatureList)
                {
                    //Signature
                    throw new Exception(ResourceStrings.dF());
                }
                else
                {
                    // Unrecognized leading content is not treated as an error; every status field
                    // of the result is null or false.
                    return new DecryptionVerificationResult(null, null, null, null, false, false, false, false);
                }

                if (isencrypted)
                {
                    logger.DebugFormat(ResourceStrings.df());
                    try
                    {
                        // FindPrivateKey fills pbe with the recipient entry that matched and keyId
                        // with the key id. This happens before any passphrase use, so a later
                        // PgpException can still clear that key's passphrases.
                        privKey = FindPrivateKey(keys, enc, ref pbe, ref keyId);
                        logger.DebugFormat(ResourceStrings.dG(), privKey == null);
                    }
                    catch (Support.KeyAccessException ex)
                    {
                        logger.Error(ResourceStrings.dg(), ex);
                        // A declined passphrase prompt, or a handler that supplied no passphrase
                        // for this key, ends here with the exception message as result text.
                        return new DecryptionVerificationResult(false, false, ex.Message, null, false, false, false, false);
                    }
                    catch (ArgumentException ex)
                    {
                        logger.Error(ResourceStrings.dg(), ex);
                        // FindPrivateKey throws ArgumentException when no key file in the list
                        // holds any recipient key.
                        return new DecryptionVerificationResult(false, false, ex.Message, null, false, false, false, false);
                    }

                    // The secret key needed to decrypt the data was not found in the specified key rings.
                    if (privKey == null)
                    {
                        logger.DebugFormat(ResourceStrings.dH());
                        return new DecryptionVerificationResult(false, false, StringResources.LocalizedText54(), null, false, false, false, false);
                    }

                    // Opening the data stream with the private key yields the decrypted packet
                    // sequence, which is parsed by a fresh factory.
                    PgpObjectFactory pgpFactory1 = new PgpObjectFactory(pbe.GetDataStream(privKey));

                    obj = pgpFactory1.NextPgpObject();

                    // Checking if we are dealing with signed information
                    if (obj is PgpOnePassSignatureList)
                    {
                        issigned = true;
                        // Only the first one-pass signature is used; any further signers in the
                        // list are ignored.
                        ops = (obj as PgpOnePassSignatureList)[0];
                        // When the handler supplies no key, the content is still written out but
                        // not hashed, and message records the signer's key id formatted with
                        // ResourceStrings.BB().
                        pubKey = this.getSignatureVerificationKey(ops);
                        if (pubKey != null)
                        {
                            resB = true;
                            ops.InitVerify(pubKey);
                        }
                        else
                        {
                            message = string.Format(StringResources.LocalizedText48(), ops.KeyId.ToString(ResourceStrings.BB()));
                        }
                        obj = pgpFactory1.NextPgpObject();
                    }

                    // Literal data directly inside the encryption, with no compression layer;
                    // filename is left null on this path.
                    if (obj is PgpLiteralData)
                    {
                        PgpLiteralData ld = obj as PgpLiteralData;
                        Stream rStrm = ld.GetInputStream();

                        // The whole literal stream must be read before the trailing signature
                        // packet and the integrity check can be reached.
                        this.pipeAll(rStrm, issigned, resB, resultStream, ops);

                        if (issigned)
                        {
                            obj = pgpFactory1.NextPgpObject();
                            if (obj != null && obj is PgpSignatureList)
                            {
                                info = this.getSignatureInfo(obj as PgpSignatureList, out pgpSignature);
                            }
                            // Only data carrying a modification-detection code can be
                            // integrity-checked; otherwise integrityCheck stays false.
                            integrityProtected = pbe != null && pbe.IsIntegrityProtected();
                            if (integrityProtected)
                                integrityCheck = pbe.Verify();
                            return this.checkSignatureResult(pubKey, pgpSignature, isencrypted, issigned, info, ops, resB, message, integrityProtected, integrityCheck);
                        }
                        else
                        {
                            integrityProtected = pbe != null && pbe.IsIntegrityProtected();
                            if (integrityProtected)
                                integrityCheck = pbe.Verify();
                            return new DecryptionVerificationResult(true, null, null, null, true, integrityProtected, integrityCheck, false);
                        }

                    }


                    // Encrypted-then-compressed data continues to the shared decompression path
                    // below.
                    if (obj is PgpCompressedData)
                    {
                        cData = (PgpCompressedData)obj;
                        compressedStream = cData.GetDataStream();
                    }
                }

                // if unecnrypted resolve compression
                else if (cData != null)
                {
                    compressedStream = cData.GetDataStream();
                }

                // If both, encryption and compression are missing (should not be)
                else
                {
                    return this.checkSignatureResult(pubKey, pgpSignature, isencrypted, issigned, info, ops, resB, message, integrityProtected, integrityCheck);
                }

                // Shared by plain compressed messages and by compressed content found inside the
                // encryption.
                PgpObjectFactory pgpFactory = new PgpObjectFactory(compressedStream);

                obj = pgpFactory.NextPgpObject();

                // issigned is set again from the decompressed content, so a one-pass signature
                // list here is detected even for unencrypted input.
                issigned = obj is PgpOnePassSignatureList;

                if (issigned == true)
                {
                    ops = (obj as PgpOnePassSignatureList)[0];
                    pubKey = this.getSignatureVerificationKey(ops);
                    if (pubKey != null)
                    {
                        resB = true;
                        ops.InitVerify(pubKey);
                    }
                    else
                    {
                        message = string.Format(StringResources.LocalizedText48(), ops.KeyId.ToString(ResourceStrings.BB()));
                    }
                    obj = pgpFactory.NextPgpObject();
                }


                if (obj is PgpLiteralData)
                {
                    PgpLiteralData ld = (PgpLiteralData)obj;
                    // The file name from the literal packet is reported only on this compressed
                    // path.
                    filename = ld.FileName;
                    Stream rStrm = ld.GetInputStream();

                    this.pipeAll(rStrm, issigned, resB, resultStream, ops);
                }
                else
                {
                    // A compressed body without literal data produces a result carrying
                    // LocalizedText40 and whatever flags were gathered so far.
                    return new DecryptionVerificationResult(
                        isencrypted == true ? (bool?)true : (bool?)null,
                        issigned == true ? (bool?)true : (bool?)null,
                        StringResources.LocalizedText40(),
                        info,
                        true, integrityProtected, integrityCheck, false);
                }


                // In the one-pass layout the signature list follows the literal data, so it can be
                // read only after pipeAll has consumed the content.
                obj = pgpFactory.NextPgpObject();
                if (obj != null && obj is PgpSignatureList)
                {
                    info = this.getSignatureInfo(obj as PgpSignatureList, out pgpSignature);
                }

                // pbe is null for unencrypted compressed input, so integrityProtected is false
                // there.
                integrityProtected = pbe != null && pbe.IsIntegrityProtected();
                if (integrityProtected)
                    integrityCheck = pbe.Verify();
                return this.checkSignatureResult(pubKey, pgpSignature, isencrypted, issigned, info, ops, resB, message, integrityProtected, integrityCheck);

            }
            catch (PgpException ex)
            {
                // The exception text is compared case-insensitively against the prefix from
                // ResourceStrings.dh().
                if (ex.Message.ToLower().StartsWith(ResourceStrings.dh().ToLower()))
                {
                    // Only when FindPrivateKey had already found a key are its passphrases
                    // removed, and they are removed from PassphraseManager, not from _passphrases.
                    if (keyId != -1)
                    {
                        // deleting all the stored passphrases for that key
                        Logic.PGP.PassphraseManager.Instance.RemovePassphrases(new long[] { keyId });
                    }
                    return new DecryptionVerificationResult(false, false, ResourceStrings.dI(), null, true, integrityProtected, integrityCheck, true);
                }
                else
                {
                    return new DecryptionVerificationResult(false, false, ex.Message, null, false, integrityProtected, integrityCheck, false);
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // Index errors from the library are mapped to the fixed text from
                // ResourceStrings.dJ().
                logger.Error(ResourceStrings.di(), ex);
                return new DecryptionVerificationResult(false, false, ResourceStrings.dJ(), null, false, integrityProtected, integrityCheck, false);
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.di(), ex);
                // The lower-cased exception message is searched for the text from
                // ResourceStrings.dj(). A match gives the dJ() text, and any other failure gives
                // the dK() text.
                return (ex.Message.ToLower().Contains(ResourceStrings.dj()) ? new DecryptionVerificationResult(false, false, ResourceStrings.dJ(), null, false, integrityProtected, integrityCheck, false) : new DecryptionVerificationResult(false, false, ResourceStrings.dK(), null, false, integrityProtected, integrityCheck, false));
            }
        }

        /// <summary>
        /// Reads only the first signature of the list and returns it through pgpSignature for the
        /// later check; the signer user id is null when the signature has no hashed subpackets.
        /// </summary>
        private Logic.PGP.SignatureInfo getSignatureInfo(PgpSignatureList pgpSignatureList, out PgpSignature pgpSignature)
        {
            pgpSignature = pgpSignatureList[0];
            PgpSignatureSubpacketVector spv1 = pgpSignature.GetHashedSubPackets();
            return new Logic.PGP.SignatureInfo(
                        pgpSignature.CreationTime,
                        pgpSignature.KeyId.ToString(ResourceStrings.BB()),
                        PgpUtilities.GetDigestName(pgpSignature.HashAlgorithm),
                        PGPHelper.SignatureTypeToString(pgpSignature.SignatureType),
                        (spv1 == null ? null : spv1.GetSignerUserId()));
        }

        /// <summary>
        /// Checks run in a fixed order. A key id mismatch comes first, then cryptographic
        /// verification, then a missing key, and anything else counts as success. Flags become true
        /// or null, never false, except on the failing branches. For example, a signed message with
        /// a found, matching key that verifies gives signed true and a null message.
        /// </summary>
        private DecryptionVerificationResult checkSignatureResult(
            PgpPublicKey pubKey,
            PgpSignature pgpSignature,
            bool isencrypted,
            bool issigned,
            Logic.PGP.SignatureInfo info,
            PgpOnePassSignature ops,
            bool resB,
            string message,
            bool integrityProtected,
            bool integrityCheck)
        {

            //Signatures ok?
            if (pubKey != null && pgpSignature != null && pgpSignature.KeyId != pubKey.KeyId)
            {
                return new DecryptionVerificationResult(
                    isencrypted == true ? (bool?)true : (bool?)null,
                    null,
                    StringResources.LocalizedText34(),
                    info,
                    true, integrityProtected, integrityCheck, false);
            }
            else if (pubKey != null && issigned == true && ops.Verify(pgpSignature) == false)
            {
                return new DecryptionVerificationResult(
                    isencrypted == true ? (bool?)true : (bool?)null,
                    false,
                    StringResources.LocalizedText57(),
                    info,
                    true, integrityProtected, integrityCheck, false);
            }
            else if (issigned == true && (pubKey == null || resB == false))
            {
                return new DecryptionVerificationResult(
                    isencrypted == true ? (bool?)true : (bool?)null,
                    false,
                    message,
                    info,
                    true, integrityProtected, integrityCheck, false);
            }
            else
            {
                // Also covers unsigned content, where signed comes back null rather than false.
                return new DecryptionVerificationResult(
                    isencrypted == true ? (bool?)true : (bool?)null,
                    issigned == true ? (bool?)true : (bool?)null,
                    null,
                    info,
                    true, integrityProtected, integrityCheck, false);
            }
        }

        /// <summary>
        /// The event is invoked without a null check, so a handler must be attached before signed
        /// data is decrypted. The result is whatever the handler stored in PublicKey, or null.
        /// </summary>
        private PgpPublicKey getSignatureVerificationKey(PgpOnePassSignature ops)
        {
            SignatureVerificationKeyRequiredEventArgs sverifyargs = new SignatureVerificationKeyRequiredEventArgs(ops.KeyId);
            OnSignatureVerificationKeyRequired.Invoke(this, sverifyargs);
            return sverifyargs.PublicKey;
        }

        /// <summary>
        /// The first KeyInfo whose secret keys include any recipient key wins, and later entries
        /// are not searched. The passphrase is requested only when missing from _passphrases. Then
        /// each recipient entry is tried with it, and the first that yields a private key is
        /// returned through pbe.
        /// </summary>
        private PgpPrivateKey FindPrivateKey(List<Logic.PGP.KeyInfo> keys, PgpEncryptedDataList enc, ref PgpPublicKeyEncryptedData pbe, ref long privKeyID)
        {
            PgpSecretKeyRing pgpSecKey = null;
            Logic.PGP.KeyInfo currFile = null;

            foreach (Logic.PGP.KeyInfo kfi in keys)
            {
                pgpSecKey = findSecretKey(enc, kfi);
                if (pgpSecKey != null)
                {
                    currFile = kfi;
                    break;
                }
            }

            if (pgpSecKey == null)
            {
                logger.Debug(ResourceStrings.dk());
                throw new ArgumentException(StringResources.LocalizedText54());
            }

            //Get the publickey ID. This can be used to ask the user what wants to decrypt this and what did want to sign this...
            PgpPublicKey pubKey = pgpSecKey.GetSecretKey().PublicKey;
            // The id comes from the ring's first secret key (the master key), so passphrases are
            // cached under that id even when a subkey does the decryption.
            privKeyID = pubKey.KeyId;

            //Private key was found
            string path = currFile.RAMStore == true ? null : currFile.FilePath;
            bool arm = true;
            if (_passphrases == null || _passphrases.ContainsKey(privKeyID) == false)
            {
                PassphraseRequiredEventArgs passphraseData = new PassphraseRequiredEventArgs();
                passphraseData.KeyIds = new long[] { privKeyID };
                passphraseData.Key = Logic.PGP.KeyInfo.FromPGPPublicKey(pubKey, path, arm);
                // Invoked without a null check, so a handler is required whenever a passphrase is
                // not yet cached.
                OnPassphraseRequired.Invoke(this, passphraseData);
                // Resume false means the handler declined, which aborts with KeyAccessException.
                if (passphraseData.Resume == false)
                {
                    throw new Support.KeyAccessException(StringResources.LocalizedText43());
                }
                // The whole dictionary is replaced, so passphrases cached earlier for other keys
                // survive only if the handler includes them again.
                _passphrases = passphraseData.Passphrases;
            }

            // A handler may resume without supplying a passphrase for this key, which is treated
            // as an access failure.
            if (!_passphrases.ContainsKey(privKeyID))
            {
                throw new Support.KeyAccessException(string.Format(ResourceStrings.dL(),
                    privKeyID));
            }

            foreach (PgpPublicKeyEncryptedData data in enc.GetEncryptedDataObjects())
            {
                // Each recipient key id is tried against the same ring with the cached passphrase.
                // A ring can hold both a master key and subkeys, and only the id actually present
                // yields a key.
                PgpPrivateKey privKey = Logic.PGP.PgpExampleUtilities.ExtractPrivateKey(pgpSecKey, data.KeyId, _passphrases[privKeyID]);
                if (privKey != null)
                {
                    pbe = data;
                    return privKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a secret key ring bundle from either the in-memory key store or the key file. It
        /// then returns the ring containing the first recipient key id found in it, or null.
        /// </summary>
        private PgpSecretKeyRing findSecretKey(PgpEncryptedDataList enc, Logic.PGP.KeyInfo currFile)
        {
            logger.DebugFormat(ResourceStrings.dl());

            PgpSecretKeyRingBundle pgpSec = null;
            PgpSecretKeyRing pgpSecKey = null;

            if (currFile.RAMStore)
            {
                // The in-memory ring is armored and decoded again so that it can be loaded as a
                // bundle like a file would be.
                PgpSecretKeyRing pgpSecKeyRAM = PgpKeyStore.GetInstance().GetSecretKeyRings()[currFile.KeyId];
                MemoryStream memStream = new MemoryStream();
                ArmoredOutputStream aos = new ArmoredOutputStream(memStream);
                pgpSecKeyRAM.Encode(aos);
                aos.Flush();
                // Closing the armored stream writes its trailer; the memory stream is then rewound
                // so the bundle reads it from the start.
                aos.Close();
                memStream.Position = 0;
                pgpSec = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(memStream));
            }
            else
            {
                // Opened read-only with read sharing, so other readers of the key file are not
                // blocked.
                using (FileStream fin = new FileStream(currFile.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    pgpSec = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(fin));
                    fin.Close();
                }
            }


            foreach (PgpPublicKeyEncryptedData pbe in enc.GetEncryptedDataObjects())
            {
                logger.DebugFormat(ResourceStrings.dM(), pbe.KeyId);
                // GetSecretKeyRing looks up a ring by any key id it contains, so a recipient
                // subkey id also matches its ring.
                pgpSecKey = pgpSec.GetSecretKeyRing(pbe.KeyId);
                logger.DebugFormat(ResourceStrings.dm(), pgpSecKey == null);
                if (pgpSecKey != null)
                {
                    return pgpSecKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the literal data to the result in chunks of up to 10024 bytes. The one-pass
        /// signature is updated only when the message is signed and a verification key was found,
        /// so unverifiable content is written but not hashed.
        /// </summary>
        private void pipeAll(
            Stream rStrm,
            bool issigned,
            bool resB,
            Stream resultStream,
            PgpOnePassSignature ops)
        {
            int ch = 0;
            byte[] buffer = new byte[10024];
            while ((ch = rStrm.Read(buffer, 0, 10024)) > 0)
            {
                if (issigned == true && resB == true)
                {
                    ops.Update(buffer, 0, ch);
                }
                resultStream.Write(buffer, 0, ch);
            }
        }

        /// <summary>
        /// Rebuilds the clear text into messageStream with each line's trailing whitespace removed
        /// and Environment.NewLine appended, reads the signature after it, and then verifies by
        /// re-reading messageStream. For example, "Hello \r\nWorld\r\n" is hashed as "Hello", CR
        /// LF, "World", with no line ending after the last line.
        /// </summary>
        internal bool VerifyClearSigned(Stream inputFileStream, MemoryStream messageStream, out Logic.PGP.SignatureInfo sigInfo, out string message)
        {
            ArmoredInputStream armoredStream = new ArmoredInputStream(inputFileStream);
            MemoryStream lineStream = new MemoryStream();
            int lookAhead = readInputLine(lineStream, armoredStream);

            // Line endings written to messageStream depend on the platform, but the hashing step
            // trims them and inserts CR LF, so the signature check is the same on every platform.
            byte[] lineSeparator = this.getLineSeparator();

            if (lookAhead != -1 && armoredStream.IsClearText())
            {
                byte[] line = lineStream.ToArray();
                messageStream.Write(line, 0, this.getLengthWithoutSeparator(line));
                messageStream.Write(lineSeparator, 0, lineSeparator.Length);

                while (lookAhead != -1 && armoredStream.IsClearText())
                {
                    lookAhead = readInputLine(lineStream, lookAhead, armoredStream);

                    line = lineStream.ToArray();
                    messageStream.Write(line, 0, this.getLengthWithoutSeparator(line));
                    messageStream.Write(lineSeparator, 0, lineSeparator.Length);
                }
            }
            else
            {
                byte[] line = lineStream.ToArray();
                messageStream.Write(line, 0, this.getLengthWithoutSeparator(line));
                messageStream.Write(lineSeparator, 0, lineSeparator.Length);
            }
            // Rewound so the hashing loop below reads the rebuilt text from its start.
            messageStream.Position = 0;

            // Now do the verification..
            PgpSignature sig = ((PgpSignatureList)new PgpObjectFactory(armoredStream).NextPgpObject())[0];

            // Extract info
            PgpSignatureSubpacketVector spv = sig.GetHashedSubPackets();
            // The signer user id is taken from the hashed subpackets of the signature.
            sigInfo = new Logic.PGP.SignatureInfo(
                        sig.CreationTime,
                        sig.KeyId.ToString(ResourceStrings.BB()),
                        PgpUtilities.GetDigestName(sig.HashAlgorithm),
                        PGPHelper.SignatureTypeToString(sig.SignatureType),
                        spv.GetSignerUserId());
            // Try to verify
            PgpPublicKey publicKey = null;
            // Unlike the decryption path, this checks for a handler, so an unattached event just
            // leads to the no-key result below.
            if (OnSignatureVerificationKeyRequired != null)
            {
                SignatureVerificationKeyRequiredEventArgs verifiyargs = new SignatureVerificationKeyRequiredEventArgs(sig.KeyId);
                OnSignatureVerificationKeyRequired.Invoke(this, verifiyargs);
                publicKey = verifiyargs.PublicKey;
            }
            // No handler, or a handler that returns no key, gives false with a message naming the
            // key id, and the signature is not checked.
            if (publicKey == null)
            {
                message = string.Format(StringResources.LocalizedText48(), sig.KeyId.ToString(ResourceStrings.BB()));
                return false;
            }

            // The hash is fed from messageStream, the rebuilt copy, and not from the armored
            // input.
            sig.InitVerify(publicKey);
            Stream input = messageStream;
            lookAhead = readInputLine(lineStream, input);

            // The first line is hashed without a leading line ending; each later line gets CR LF
            // before it.
            processLine(sig, lineStream.ToArray());

            if (lookAhead != -1)
            {
                do
                {
                    lookAhead = readInputLine(lineStream, lookAhead, input);
                    // CR LF goes between lines only, never after the last one, which matches the
                    // trimmed line layout hashed in the trace above.
                    sig.Update((byte)'\r');
                    sig.Update((byte)'\n');

                    processLine(sig, lineStream.ToArray());
                }
                while (lookAhead != -1);
            }
            // Cleared on this path even when the verification result is false; only a missing key
            // sets a message.
            message = null;
            bool verify = sig.Verify();
            // Rewound again after hashing, so the caller reads the clear text from the start.
            messageStream.Position = 0;
            return verify;
        }

        /// <summary>
        /// VerifyDetachedSignature
        /// </summary>
        /// <param name="inputFileStream">The file stream.</param>
        /// <param name="siginputStream">The signature stream.</param>
        /// <param name="sigInfo">The information about the signature.</param>
        /// <param name="message">The error message (if not verifiable).</param>
        /// <returns>True, if verifiy was successfull.</returns>
        public bool VerifyDetachedSignature(Stream inputFileStream, Stream siginputStream, out Logic.PGP.SignatureInfo sigInfo, ref string message)
        {
            // The detached signature may be armored or binary, and a compressed wrapper around it
            // is unwrapped below.
            siginputStream = PgpUtilities.GetDecoderStream(siginputStream);

            PgpObjectFactory pgpFactory = new PgpObjectFactory(siginputStream);
            PgpSignatureList signatureList = null;
            PgpObject pgpPObj = pgpFactory.NextPgpObject();

            if (pgpPObj is PgpCompressedData)
            {
                // Signature compressed?
                signatureList = (PgpSignatureList)new PgpObjectFactory(((PgpCompressedData)pgpPObj).GetDataStream()).NextPgpObject();
            }
            else
            {
                signatureList = (PgpSignatureList)pgpPObj;
            }

            // Only the first signature in the list is checked.
            PgpSignature pgpSignature = signatureList[0];

            PgpPublicKey publicKey = null;
            if (OnSignatureVerificationKeyRequired != null)
            {
                SignatureVerificationKeyRequiredEventArgs verifiyargs = new SignatureVerificationKeyRequiredEventArgs(pgpSignature.KeyId);
                OnSignatureVerificationKeyRequired.Invoke(this, verifiyargs);
                publicKey = verifiyargs.PublicKey;
            }

            Stream input = inputFileStream;
            int ch;

            if (publicKey != null)
            {
                pgpSignature.InitVerify(publicKey);
                // Hashes the signed file byte by byte exactly as stored, with no line-ending or
                // whitespace changes, unlike the clear-signed path.
                while ((ch = input.ReadByte()) >= 0)
                {
                    pgpSignature.Update((byte)ch);
                }
                // The caller's input stream is closed only when a key was found; otherwise it is
                // left open and unread.
                input.Close();
                // Extract info
                PgpSignatureSubpacketVector spv = pgpSignature.GetHashedSubPackets();
                // sigInfo is filled in both branches; message keeps its incoming value when a key
                // was found.
                sigInfo = new Logic.PGP.SignatureInfo(
                            pgpSignature.CreationTime,
                            pgpSignature.KeyId.ToString(ResourceStrings.BB()),
                            PgpUtilities.GetDigestName(pgpSignature.HashAlgorithm),
                            PGPHelper.SignatureTypeToString(pgpSignature.SignatureType),
                            spv.GetSignerUserId());

                return pgpSignature.Verify();
            }
            else
            {
                // Extract info
                PgpSignatureSubpacketVector spv = pgpSignature.GetHashedSubPackets();
                sigInfo = new Logic.PGP.SignatureInfo(
                            pgpSignature.CreationTime,
                            pgpSignature.KeyId.ToString(ResourceStrings.BB()),
                            PgpUtilities.GetDigestName(pgpSignature.HashAlgorithm),
                            PGPHelper.SignatureTypeToString(pgpSignature.SignatureType),
                            spv.GetSignerUserId());

                // No handler, or a handler without a key, gives false and the LocalizedText47
                // message.
                message = StringResources.LocalizedText47();
                return false;
            }
        }

        /// <summary>
        /// Hashes a line without its trailing spaces, tabs and line ending; a line that is empty
        /// after trimming adds nothing, although the caller still adds CR LF before it.
        /// </summary>
        private void processLine
            (
                PgpSignature pgpSignature,
                byte[] lineData
            )
        {
            int length = getLengthWithoutWhiteSpace(lineData);

            if (length > 0)
            {
                pgpSignature.Update(lineData, 0, length);
            }
        }

        /// <summary>
        /// Hashes the trimmed line but writes the full line, line ending included, to aOut.
        /// </summary>
        private void processLine
            (
                Stream aOut,
                PgpSignatureGenerator signatureGenerator,
                byte[] lineData
            )
        {
            int length = getLengthWithoutWhiteSpace(lineData);

            if (length > 0)
            {
                signatureGenerator.Update(lineData, 0, length);
            }

            // line separator
            aOut.Write(lineData, 0, lineData.Length);
        }

        /// <summary>
        /// Removes all trailing whitespace, not only the line separator. For example, "ab \t\r\n"
        /// gives 2 and an empty array gives 0.
        /// </summary>
        private int getLengthWithoutSeparator(byte[] line)
        {
            int length = line.Length - 1;

            while (length >= 0 && isWhiteSpace(line[length]))
            {
                length--;
            }
            return length + 1;
        }

        private bool isLineEnding(byte b)
        {
            return b == '\r' || b == '\n';
        }

        int getLengthWithoutWhiteSpace(byte[] line)
        {
            int end = line.Length - 1;

            while (end >= 0 && isWhiteSpace(line[end]))
            {
                end--;
            }

            return end + 1;
        }

        /// <summary>
        /// Whitespace here means only CR, LF, tab and space.
        /// </summary>
        bool isWhiteSpace(byte b)
        {
            return isLineEnding(b)
                || b == '\t'
                || b == ' ';
        }

        /// <summary>
        /// Clears bOut and copies bytes up to and including the line ending. It returns the first
        /// byte of the next line, or -1 when input ends. A last line without a line ending is left
        /// in bOut with -1 returned.
        /// </summary>
        private int readInputLine(MemoryStream bOut, Stream fIn)
        {
            bOut.SetLength(0);

            int lookAhead = -1;
            int ch;
            while ((ch = fIn.ReadByte()) >= 0)
            {
                bOut.WriteByte((byte)ch);
                if (isLineEnding((byte)ch))
                {
                    lookAhead = readPassedEOL(bOut, ch, fIn);
                    break;
                }
            }

            return lookAhead;
        }

        /// <summary>
        /// Starts from a byte already read by the previous call, so lookAhead must be a real byte
        /// and not -1. Returns -1 once input ends.
        /// </summary>
        private int readInputLine(MemoryStream bOut, int lookAhead, Stream fIn)
        {
            bOut.SetLength(0);

            int ch = lookAhead;

            do
            {
                bOut.WriteByte((byte)ch);
                if (isLineEnding((byte)ch))
                {
                    lookAhead = readPassedEOL(bOut, ch, fIn);
                    break;
                }
            }
            while ((ch = fIn.ReadByte()) >= 0);

            if (ch < 0)
            {
                lookAhead = -1;
            }

            return lookAhead;
        }

        /// <summary>
        /// Treats CR LF as one ending by also consuming the LF. A lone CR or LF ends the line by
        /// itself, so "\n\r" yields the CR as the next line's first byte, which becomes an empty
        /// line.
        /// </summary>
        private int readPassedEOL(MemoryStream bOut, int lastCh, Stream fIn)
        {
            int lookAhead = fIn.ReadByte();

            if (lastCh == '\r' && lookAhead == '\n')
            {
                bOut.WriteByte((byte)lookAhead);
                lookAhead = fIn.ReadByte();
            }

            return lookAhead;
        }

        /// <summary>
        /// Gives CR LF on Windows and LF on most other platforms, encoded as ASCII.
        /// </summary>
        private byte[] getLineSeparator()
        {
            string nl = System.Environment.NewLine;
            return Encoding.ASCII.GetBytes(nl);
        }

    }

    #region EventArguments defined

    /// <summary>
    /// The handler reads KeyId and stores the matching public key in PublicKey; leaving it null
    /// means the key is unavailable, which the verification paths report with a message naming the
    /// key id.
    /// </summary>
    public class SignatureVerificationKeyRequiredEventArgs : EventArgs
    {

        private long _keyID;
        private PgpPublicKey _pubKey;

        public long KeyId
        {
            get
            {
                return _keyID;
            }
            set
            {
                _keyID = value;
            }
        }

        public PgpPublicKey PublicKey
        {
            get
            {
                return _pubKey;
            }
            set
            {
                _pubKey = value;
            }
        }


        public SignatureVerificationKeyRequiredEventArgs(long keyId)
        {
            this.KeyId = keyId;
        }
    }

    /// <summary>
    /// FindPrivateKey fills KeyIds and Key before raising the event. The handler must set Resume,
    /// and on true also Passphrases, which FindPrivateKey then keeps as its cache.
    /// </summary>
    public class PassphraseRequiredEventArgs : EventArgs
    {
        private bool resume;
        private Dictionary<long, char[]> passphrases;
        private long[] keyIds;
        private Logic.PGP.KeyInfo key;
        private string operation;

        public bool Resume
        {
            get
            {
                return resume;
            }
            set
            {
                resume = value;
            }
        }
        /// <summary>
        /// Keyed by key id. FindPrivateKey keeps this same dictionary object as its cache, so later
        /// changes to it by the handler's owner are seen by the decryptor.
        /// </summary>
        public Dictionary<long, char[]> Passphrases
        {
            get
            {
                return passphrases;
            }
            set
            {
                passphrases = value;
            }
        }

        public long[] KeyIds
        {
            get
            {
                return keyIds;
            }
            set
            {
                keyIds = value;
            }
        }

        public Logic.PGP.KeyInfo Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// The operation currently performed (encrypting, signing or generic)
        /// </summary>
        public string Operation
        {
            get
            {
                return this.operation;
            }
            set
            {
                this.operation = value;
            }
        }


    }
    #endregion
}
