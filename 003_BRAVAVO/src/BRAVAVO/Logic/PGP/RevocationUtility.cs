/*
 * Adds OpenPGP key-revocation signatures to a key's own master public key, using BouncyCastle.
 * RevokeKey works on a secret ring and passphrase that are already loaded, then writes both rings
 * back through KeysUtility. CreateRevocationCertificate loads both rings from the entry's files.
 * It gets the passphrase from the passphraseRequired handlers when there is no add-in instance,
 * and otherwise from the add-in's prompt. It then asks RevocationCertificateOutputFilePathNeeded
 * handlers where to write the changed public ring. Both delegates are static, so handlers attached
 * anywhere apply to every call in the process.
 */
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BRAVAVO.GUI;
using System.Collections;
using System.IO;
using Localization;

namespace BRAVAVO.Logic.PGP
{
    /// <summary>
    /// Carries a RevocationCertificateOutputFilePathNeeded handler's answer back to
    /// CreateRevocationCertificate: the handler either sets Cancel or supplies OutputFilePath.
    /// </summary>
    public class RevocationCertificateOutputFilePathNeededEventArgs
    {
        bool cancel;

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }


        /// <summary>
        /// Stays null unless a handler fills it; CreateRevocationCertificate passes it unchanged to
        /// KeysUtility.SaveKeyRing when Cancel stays false.
        /// </summary>
        string outputFilePath;

        public string OutputFilePath
        {
            get { return outputFilePath; }
            set { outputFilePath = value; }
        }

        public RevocationCertificateOutputFilePathNeededEventArgs()
        {

        }
    }
    public class RevocationUtility
    {
        /// <summary>
        /// Reached only through AddPassphraseRequired and RemovePassphraseRequired.
        /// CreateRevocationCertificate invokes it only when AddinModule.CurrentInstance is null,
        /// and reads Resume and the first Passphrases value from the args after the call.
        /// </summary>
        private static EventHandler<PassphraseRequiredEventArgs> passphraseRequired;

        /// <summary>
        /// A public delegate field rather than an event, so any code can assign or invoke it. If it
        /// has no handlers, CreateRevocationCertificate builds the revocation in memory but writes
        /// nothing.
        /// </summary>
        public static EventHandler<RevocationCertificateOutputFilePathNeededEventArgs> RevocationCertificateOutputFilePathNeeded;

        internal static void AddPassphraseRequired(EventHandler<PassphraseRequiredEventArgs> handler)
        {
            passphraseRequired += handler;
        }

        internal static void RemovePassphraseRequired(EventHandler<PassphraseRequiredEventArgs> handler)
        {
            passphraseRequired -= handler;
        }

        /// <summary>
        /// Revoke a given key
        /// </summary>
        /// <param name="secretKeyRing">The secret key ring with the secret key to use to sign the public key certificates</param>
        /// <param name="passphrase">The password to use for the secret key ring</param>
        /// <param name="target">The PGP public key ring of the key to revoke</param>
        public static void RevokeKey(PgpSecretKeyRing secretKeyRing, char[] passphrase, PgpPublicKeyRing target)
        {
            //
            //Creating signer and initializing it
            //  

            PgpSecretKey signerSecretKey = secretKeyRing.GetSecretKey();
            // The signer is the ring's master key (GetSecretKey with no ID), and the signature
            // uses that key's own public-key algorithm with SHA-256.
            PgpSignatureGenerator signGen = new PgpSignatureGenerator(signerSecretKey.PublicKey.Algorithm, HashAlgorithmTag.Sha256);

            // Signature type KeyRevocation makes each later GenerateCertification call produce a
            // revocation of the given key. If the private key can't be extracted, the method stops
            // here before any ring is altered.
            signGen.InitSign(PgpSignature.KeyRevocation, signerSecretKey.ExtractPrivateKeyUtf8(passphrase));


            //
            //Changing certificates we want to revoke
            //

            foreach (PgpPublicKey actKeyPacket in target.GetPublicKeys())
            {
                // Only the key whose ID equals the signer's is revoked, so subkeys in the ring
                // keep their packets unchanged.
                if (actKeyPacket.KeyId == signerSecretKey.KeyId)
                {
                    PgpSignature pgpOurCertification = signGen.GenerateCertification(actKeyPacket);
                    PgpPublicKey changedKeyPacket = PgpPublicKey.AddCertification(actKeyPacket, pgpOurCertification);

                    // RemovePublicKey and InsertPublicKey return new ring objects, so target is
                    // reassigned to swap the old key packet for the one carrying the revocation.
                    target = PgpPublicKeyRing.RemovePublicKey(target, actKeyPacket);
                    target = PgpPublicKeyRing.InsertPublicKey(target, changedKeyPacket);
                }

            }

            //
            //Save new secret key ring and new public key ring
            //

            secretKeyRing = PgpSecretKeyRing.ReplacePublicKeys(secretKeyRing, target);

            // ReplacePublicKeys first copies the changed public keys into the secret ring, so both
            // saved rings carry the revocation. Both are saved under the signer's key ID formatted
            // with ResourceStrings.BB().
            KeysUtility.SaveKeyRing(secretKeyRing, signerSecretKey.KeyId.ToString(ResourceStrings.BB()), null);

            KeysUtility.SaveKeyRing(target, signerSecretKey.KeyId.ToString(ResourceStrings.BB()), null);

        }

        /// <summary>
        /// Creates a revocation cerrtificate for the specified key
        /// </summary>
        /// <param name="keyIn">The key to revoke</param>
        /// <param name="owner"></param>
        /// <param name="cancel"></param>
        public static void CreateRevocationCertificate(KeyManagementEntry keyIn, IWin32Window owner, ref bool cancel)
        {
            // A revocation must be signed with the private key, so entries that hold only a public
            // key are rejected before any file is opened.
            if (!keyIn.SecretKeyAvailable)
            {
                throw new ArgumentException("You need to have the secret key for the key you want to revoke.");
            }

            //
            //Loading keys
            //

            PgpSecretKeyRing secretKeyRing = null;
            using (FileStream fs = new FileStream(keyIn.SecretKeyFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {

                // GetDecoderStream accepts both ASCII-armored and binary key files.
                secretKeyRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(fs));
            }

            PgpPublicKeyRing pgpPubRing = null;
            using (FileStream fs = new FileStream(keyIn.PublicKeyFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                pgpPubRing = new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(fs));
            }

            //
            //Creating signer and initializing it
            //
            PgpSecretKey signerSecretKey = secretKeyRing.GetSecretKey();
            // Taken before the loop below, so the loop walks the keys of the ring as loaded even
            // though pgpPubRing is reassigned inside it.
            IEnumerable keysIters = pgpPubRing.GetPublicKeys();


            PgpSignatureGenerator signGen = new PgpSignatureGenerator(signerSecretKey.PublicKey.Algorithm, HashAlgorithmTag.Sha256);


            //
            //Obtain the passphrase and initialize signer
            //
            char[] passphrase = null;

            // The args request exactly one passphrase, for the entry's own secret key ID.
            PassphraseRequiredEventArgs passphraseRequiredArgs = new PassphraseRequiredEventArgs()
            {
                Key = keyIn.SecretKeyInfo,
                KeyIds = new long[] { keyIn.SecretKeyInfo.LongKeyId },
                Operation = OperationsRequireingPassphrase.CreateRevocationCert
            };

            bool resume = false;

            // No UI - rise the event and get the passphrase from there
            if (AddinModule.CurrentInstance == null)
            {
                passphraseRequired(null, passphraseRequiredArgs);

                resume = passphraseRequiredArgs.Resume;
                // Handlers must put at least one entry into Passphrases, because First() is read
                // here whatever Resume says.
                passphrase = passphraseRequiredArgs.Passphrases.First().Value;
            }
            else
            {
                string passphraseString = null;
                // Only DialogResult.OK resumes; any other result leads to cancel being set to true
                // below.
                resume = AddinModule.CurrentInstance.PromptForPassphrase(ref passphraseString, owner, keyIn.SecretKeyInfo, BRAVAVO.GUI.OperationsRequireingPassphrase.CreateRevocationCert) == DialogResult.OK;
                passphrase = passphraseString != null ? passphraseString.ToCharArray() : null;
            }


            // Revoke the key if user confirmed the passphrase
            if (resume)
            {
                signGen.InitSign(PgpSignature.KeyRevocation, signerSecretKey.ExtractPrivateKeyUtf8(passphrase));

                //
                //Changing certificates we want to revoke
                //

                foreach (PgpPublicKey actKeyPacket in keysIters)
                {
                    if (actKeyPacket.KeyId == signerSecretKey.KeyId)
                    {
                        // Because the generator was initialised with KeyRevocation, this
                        // certification is the revocation signature added to the key.
                        PgpSignature pgpRevSignature = signGen.GenerateCertification(actKeyPacket);
                        PgpPublicKey changedKeyPacket = PgpPublicKey.AddCertification(actKeyPacket, pgpRevSignature);


                        pgpPubRing = PgpPublicKeyRing.RemovePublicKey(pgpPubRing, actKeyPacket);
                        pgpPubRing = PgpPublicKeyRing.InsertPublicKey(pgpPubRing, changedKeyPacket);
                    }

                }
               

                //
                //Save the new public key ring
                //
                if (RevocationCertificateOutputFilePathNeeded != null)
                {
                    // Cancel starts false, so a handler that neither cancels nor sets a path sends
                    // a null OutputFilePath to SaveKeyRing.
                    RevocationCertificateOutputFilePathNeededEventArgs args = new RevocationCertificateOutputFilePathNeededEventArgs() { Cancel = false };
                    RevocationCertificateOutputFilePathNeeded(null, args);

                    if (args.Cancel)
                    {
                        // The key is already revoked in memory at this point; returning drops that
                        // ring without writing it anywhere.
                        cancel = true;
                        return;
                    }
                    else
                    {
                        KeysUtility.SaveKeyRing(args.OutputFilePath, pgpPubRing);
                    }
                }
            }
            else
            {
                // cancel is only ever set to true here. After a successful save it keeps whatever
                // value the caller passed in.
                cancel = true;
            }
        }

    }
}
