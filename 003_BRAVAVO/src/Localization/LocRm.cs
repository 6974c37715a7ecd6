/*
 * Maps a text name to its English text, some with placeholders for string.Format.
 */
namespace Localization
{
    // Texts of the key details dialog, by name.
    internal static class LocRm
    {
        /// <summary>
        /// An unlisted name gives null. HexBytes puts {1} first, so formatting it with "A" and "B"
        /// gives "B (A)".
        /// </summary>
        internal static string GetString(string key) => key switch
        {
            "HexBytes" => "{1} ({0})",
            "DateRange" => "{0} - {1}",
            "KeyUsageSignature" => "Signature",
            "KeyUsageEncryption" => "Encryption",
            "KeyUsageCertification" => "Certification",
            "KeyUsageKeySeperator" => ", ",
            "DoYouWantToRemoveTheFollowingUserIDFromTheKeyPair" => "Do you want to remove the following user ID from the key pair?\r\n{0}",
            "Confirmation" => "Confirmation",
            _ => null
        };
    }
}
