/*
 * Labels for operations that need a passphrase; PassphrasePromptDialog.Operation puts one into its
 * "to perform …" line. Only AddUserIdToKey comes from localized resources, and the fields are not
 * readonly.
 */
using Support;

namespace BRAVAVO.GUI
{
    public static class OperationsRequireingPassphrase
    {
        public static string AddUserIdToKey = StringResources.LocalizedText93();
        public static string RevokeKey = "Revoke key";
        public static string ChangeKeyExpirationDate = "Change key expiration date";
        public static string ChangePassphraseOld = "Change passphrase: Old passphrase";
        public static string ChangePassphraseNew = "Change passphrase: New passphrase";
        public static string Sign = "Sign";
        public static string Decrypt = "Decrypt";
        public static string CreateRevocationCert = "Create revocation certificate";
        public static string CrossCertify = "Cross-Certify";
    }
}
