/*
 * Creates a new OpenPGP key: a signing master key and an encryption subkey, generated in parallel
 * on two threads and then wrapped into matching public and secret rings. GenerateKeyRings checks
 * the requested expiry and uses MasterKeyType to choose DSA with ElGamal or RSA for both keys. It
 * joins both threads before building, certifies the first user ID into the rings and adds any
 * further user IDs through KeysUtility.AddUserIdToKey. The private generator methods each turn a
 * strength in bits and the shared SecureRandom into one raw key pair, and log their elapsed time
 * at debug level.
 */
using log4net;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System;
using System.Diagnostics;
using BRAVAVO.GUI;
using System.Threading;
using BRAVAVO.Logic.PGP;

namespace Support
{
    internal class KeyRingBuilder
    {
        /// <summary>
        /// Static timers shared across calls; each is restarted at the start of its method and read
        /// after stopping.
        /// </summary>
        private static Stopwatch elGamalStopwatch = new Stopwatch();
        private static Stopwatch keyStopwatch = new Stopwatch();
        private static Stopwatch totalStopwatch = new Stopwatch();
        private static readonly ILog log = LogManager.GetLogger(typeof(KeyRingBuilder));

        /// <summary>
        /// Generates master key and subkey and builds public and secret key rings
        /// </summary>
        internal static KeyRings GenerateKeyRings(KeyGenerationParams settings)
        {
            // Rejects an expiry less than twenty minutes from now; e.g. a date fifteen minutes
            // ahead throws before any key is generated.
            if (settings.ExpirationDateTime.HasValue && settings.ExpirationDateTime.Value < DateTime.Now.AddMinutes(20d))
            {
                throw new ArgumentException(Localization.ResourceStrings.na());
            }
            totalStopwatch.Restart();
            char[] passphrase = settings.Passphrase.ToCharArray();
            // One auto-seeded generator is shared by both key threads.
            SecureRandom random = SecureRandom.GetInstance(Localization.ResourceStrings.nB(), true);
            PgpKeyPair masterKey;
            PgpKeyPair subKey;
            if (settings.MasterKeyType == Localization.ResourceStrings.BA())
            {
                AsymmetricCipherKeyPair masterKeyPair = null;
                AsymmetricCipherKeyPair subKeyPair = null;
                // The master key and subkey are generated at the same time on separate threads;
                // both Join calls must return before the captured pairs are read.
                Thread masterThread = new Thread(() => masterKeyPair = GenerateDsaKeyPair(settings.MasterKeyStrength, random));
                Thread subThread = new Thread(() => subKeyPair = GenerateElGamalKeyPair(settings.SubKeyStrength, random));
                masterThread.Start();
                subThread.Start();
                masterThread.Join();
                subThread.Join();
                // Each pair takes its own UtcNow creation time, so the two can differ by a few
                // milliseconds.
                masterKey = new PgpKeyPair(PublicKeyAlgorithmTag.Dsa, masterKeyPair, DateTime.UtcNow);
                subKey = new PgpKeyPair(PublicKeyAlgorithmTag.ElGamalEncrypt, subKeyPair, DateTime.UtcNow);
            }
            else
            {
                AsymmetricCipherKeyPair masterKeyPair = null;
                AsymmetricCipherKeyPair subKeyPair = null;
                Thread masterThread = new Thread(() => masterKeyPair = GenerateRsaKeyPair(settings.MasterKeyStrength, random));
                Thread subThread = new Thread(() => subKeyPair = GenerateRsaKeyPair(settings.SubKeyStrength, random));
                masterThread.Start();
                subThread.Start();
                masterThread.Join();
                subThread.Join();
                // This branch is taken for any MasterKeyType other than the one compared above,
                // and both keys are tagged RsaGeneral.
                masterKey = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, masterKeyPair, DateTime.UtcNow);
                subKey = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, subKeyPair, DateTime.UtcNow);
            }

            PgpSignatureSubpacketGenerator masterSubpackets = new PgpSignatureSubpacketGenerator();
            if (settings.ExpirationDateTime.HasValue)
            {
                // Counted from now, after generation has finished, so it roughly matches the keys'
                // creation time; e.g. an expiry 90 minutes away gives 5400 seconds, rounded up to
                // the whole second.
                int expirationSeconds = (int)Math.Ceiling((settings.ExpirationDateTime.Value - DateTime.Now).TotalSeconds);
                masterSubpackets.SetKeyExpirationTime(false, expirationSeconds);
            }
            // Marks the first user ID as primary, with the subpacket flagged critical.
            masterSubpackets.SetPrimaryUserId(true, true);
            // The master key only certifies and signs; encryption is left to the subkey.
            masterSubpackets.SetKeyFlags(false, PgpKeyFlags.CanCertify | PgpKeyFlags.CanSign);
            PgpSignatureSubpacketVector masterHashedPackets = masterSubpackets.Generate();

            // The first user ID becomes the certified identity, so UserIds must hold at least one
            // entry; secret keys are protected with AES-256 under the passphrase, and
            // self-signatures use SHA-512.
            PgpKeyRingGenerator keyRingGenerator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, masterKey, settings.UserIds[0], SymmetricKeyAlgorithmTag.Aes256, HashAlgorithmTag.Sha512, true, passphrase, true, masterHashedPackets, null, new SecureRandom());

            PgpSignatureSubpacketGenerator subKeySubpackets = new PgpSignatureSubpacketGenerator();
            subKeySubpackets.SetKeyFlags(false, PgpKeyFlags.CanEncryptCommunications | PgpKeyFlags.CanEncryptStorage);
            PgpSignatureSubpacketVector subKeyHashedPackets = subKeySubpackets.Generate();
            // Binds the subkey to the master key with a SHA-512 signature; its flags allow
            // encrypting both communications and storage.
            keyRingGenerator.AddSubKey(subKey, subKeyHashedPackets, null, HashAlgorithmTag.Sha512);

            PgpSecretKeyRing secretKeyRing = keyRingGenerator.GenerateSecretKeyRing();
            // The public ring comes from the same generator, so it matches the secret ring.
            KeyRings keyRings = new KeyRings(keyRingGenerator.GeneratePublicKeyRing(), secretKeyRing);
            // Further user IDs are added one at a time from index 1; each call returns new rings
            // that replace keyRings, and the passphrase is converted again for every call.
            for (int i = 1; i < settings.UserIds.Length; i++)
            {
                keyRings = KeysUtility.AddUserIdToKey(settings.UserIds[i], settings.Passphrase.ToCharArray(), keyRings);
            }
            totalStopwatch.Stop();
            log.DebugFormat(Localization.ResourceStrings.nb(), totalStopwatch.ElapsedMilliseconds);
            return keyRings;
        }

        private static AsymmetricCipherKeyPair GenerateElGamalKeyPair(int strength, SecureRandom random)
        {
            elGamalStopwatch.Restart();
            IAsymmetricCipherKeyPairGenerator generator = GeneratorUtilities.GetKeyPairGenerator(Localization.ResourceStrings.nC());
            // p and g come from the standard safe-prime MODP group (RFC 2409 for 1024 bits, RFC 3526
            // above) of the smallest size not below strength, with generator 2.
            DHParameters group = strength <= 1024 ? DHStandardGroups.rfc2409_1024 : strength <= 1536 ? DHStandardGroups.rfc3526_1536
                : strength <= 2048 ? DHStandardGroups.rfc3526_2048 : strength <= 3072 ? DHStandardGroups.rfc3526_3072
                : strength <= 4096 ? DHStandardGroups.rfc3526_4096 : strength <= 6144 ? DHStandardGroups.rfc3526_6144 : DHStandardGroups.rfc3526_8192;
            // Only p and g are taken from the group; e.g. strength 2000 gets the 2048-bit group,
            // 5000 the 6144-bit one, and anything above 6144 the 8192-bit one.
            ElGamalParameters elGamalParameters = new ElGamalParameters(group.P, group.G);
            ElGamalKeyGenerationParameters keyGenerationParameters = new ElGamalKeyGenerationParameters(random, elGamalParameters);
            generator.Init(keyGenerationParameters);
            AsymmetricCipherKeyPair keyPair = generator.GenerateKeyPair();
            elGamalStopwatch.Stop();
            log.DebugFormat(Localization.ResourceStrings.nE(), elGamalStopwatch.ElapsedMilliseconds);
            return keyPair;
        }

        private static AsymmetricCipherKeyPair GenerateDsaKeyPair(int strength, SecureRandom random)
        {
            keyStopwatch.Restart();
            // Fresh DSA domain parameters are generated for every key, with SHA-256 as the digest.
            DsaParametersGenerator parametersGenerator = new DsaParametersGenerator(new Sha256Digest());
            DsaParameterGenerationParameters generationParameters = null;
            // The strength sets L, N and the prime certainty: 1024 gives 1024/160/40, 2048 gives
            // 2048/256/56 and 3072 gives 3072/256/64.
            if (strength == 1024)
            {
                generationParameters = new DsaParameterGenerationParameters(1024, 160, 40, random);
            }
            else if (strength == 2048)
            {
                generationParameters = new DsaParameterGenerationParameters(2048, 256, 56, random);
            }
            else if (strength == 3072)
            {
                generationParameters = new DsaParameterGenerationParameters(3072, 256, 64, random);
            }
            parametersGenerator.Init(generationParameters);
            DsaParameters dsaParameters = parametersGenerator.GenerateParameters();
            DsaKeyGenerationParameters keyGenerationParameters = new DsaKeyGenerationParameters(random, dsaParameters);
            // Uses the same resource string that GenerateKeyRings compares MasterKeyType against.
            IAsymmetricCipherKeyPairGenerator generator = GeneratorUtilities.GetKeyPairGenerator(Localization.ResourceStrings.BA());
            generator.Init(keyGenerationParameters);
            AsymmetricCipherKeyPair keyPair = generator.GenerateKeyPair();
            keyStopwatch.Stop();
            log.DebugFormat(Localization.ResourceStrings.ne(), keyStopwatch.ElapsedMilliseconds);
            return keyPair;
        }

        private static AsymmetricCipherKeyPair GenerateRsaKeyPair(int strength, SecureRandom random)
        {
            // A stopwatch of its own, because the master key and subkey threads run this method at
            // the same time.
            Stopwatch keyStopwatch = Stopwatch.StartNew();
            // strength is the RSA modulus size in bits.
            KeyGenerationParameters keyGenerationParameters = new KeyGenerationParameters(random, strength);
            IAsymmetricCipherKeyPairGenerator generator = GeneratorUtilities.GetKeyPairGenerator(Localization.ResourceStrings.nF());
            generator.Init(keyGenerationParameters);
            AsymmetricCipherKeyPair keyPair = generator.GenerateKeyPair();
            keyStopwatch.Stop();
            log.DebugFormat(Localization.ResourceStrings.nf(), keyStopwatch.ElapsedMilliseconds);
            return keyPair;
        }
    }
}
