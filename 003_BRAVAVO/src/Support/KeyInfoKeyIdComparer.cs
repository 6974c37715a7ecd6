/*
 * Lets sets and Distinct treat KeyInfo objects with the same KeyId string as one key, using a
 * case-sensitive ordinal match.
 */
using System.Collections.Generic;
using BRAVAVO.Logic.PGP;

namespace Support
{
    /// <summary>
    /// Compares KeyInfo objects by KeyId
    /// </summary>
    internal class KeyInfoKeyIdComparer : IEqualityComparer<KeyInfo>
    {
        public bool Equals(KeyInfo x, KeyInfo y)
        {
            return x.KeyId == y.KeyId;
        }

        public int GetHashCode(KeyInfo obj)
        {
            return obj.KeyId.GetHashCode();
        }
    }
}
