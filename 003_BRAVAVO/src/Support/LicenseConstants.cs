/*
 * Supplies the fixed product values that the license code needs: product id 10 and version 1.0 as
 * constants, and a null blank key. The encryption key, service URL, product name, GUID,
 * persistence key and public key are read from ResourceStrings on every property access.
 */
using System.Runtime.InteropServices;
using System.Reflection;
using Localization;

namespace Support
{
    [ComVisible(false)]
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = false, ApplyToMembers = true)]
    internal static class LicenseConstants
    {
        /// <summary>
        /// Because this is null, IsBlankKey matches only null keys; an empty string is a different
        /// value.
        /// </summary>
        private const string m_NullKey = null;

        //------------------------------------------------------------------------------------------------------------
        #region Development Values
        private const int m_ProductID = 10;
        /// <summary>
        /// These give ProductVersion its major and minor numbers, whatever build and revision are
        /// parsed at run time.
        /// </summary>
        private const int m_ProductMajorVersion = 1;
        private const int m_ProductMinorVersion = 0;
        #endregion
        //------------------------------------------------------------------------------------------------------------

        public static string NullKey
        {
            get { return m_NullKey; }
        }

        public static string EncryptionKey
        {
            get { return ResourceStrings.Ea(); }
        }

        public static string WebServiceUrl
        {
            get { return ResourceStrings.EB(); }
        }

        public static int ProductId
        {
            get { return m_ProductID; }
        }

        public static string ProductName
        {
            get { return ResourceStrings.Eb(); }
        }

        public static string ProductGuid
        {
            get { return ResourceStrings.EC(); }
        }

        public static string PersistenceKey
        {
            get { return ResourceStrings.Ec(); }
        }

        public static string PublicKey
        {
            get { return ResourceStrings.ED(); }
        }

        public static int VersionMajor
        {
            get { return m_ProductMajorVersion; }
        }

        public static int VersionMinor
        {
            get { return m_ProductMinorVersion; }
        }
    }
}
