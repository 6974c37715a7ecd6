/*
 * Pairs a public key ring with its secret key ring so both can be returned together, as
 * GenerateKeyRings and AddUserIdToKey do.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace BRAVAVO.Logic.PGP
{
    public class KeyRings
    {
        public PgpPublicKeyRing PgpPublicKeyRing { get; set; }
        public PgpSecretKeyRing PgpSecretKeyRing { get; set; }

        public KeyRings(PgpPublicKeyRing pgpPublicKeyRing, PgpSecretKeyRing pgpSecretKeyRing)
        {
            this.PgpPublicKeyRing = pgpPublicKeyRing;
            this.PgpSecretKeyRing = pgpSecretKeyRing;
        }
    }
}
