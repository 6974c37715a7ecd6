// Texts the logic shows, by number.
namespace Support
{
    /// <summary>
    /// Members declared with () are methods and the others are read-only properties, so
    /// LocalizedText01() is called while LocalizedText03 is read; both kinds give the same fixed
    /// text on every use.
    /// </summary>
    internal static class StringResources
    {
        /// <summary>
        /// Same text as the assembly's product name.
        /// </summary>
        internal static string LocalizedText01() => "BRAVAVO";
        /// <summary>
        /// Same text as LocalizedText39.
        /// </summary>
        internal static string LocalizedText02() => "Decryption failed: ";
        /// <summary>
        /// Formatted with "x" this gives "Failed to activate license key, because x";
        /// LocalizedText14 follows the same pattern.
        /// </summary>
        internal static string LocalizedText03 => "Failed to activate license key, because {0}";
        internal static string LocalizedText04 => "Activation cache is not specified.";
        internal static string LocalizedText05 => "Failed to find the activation cache {0}.";
        internal static string LocalizedText06 => "The activation key is empty.";
        internal static string LocalizedText07 => "The activation key is blank.";
        internal static string LocalizedText08 => "Failed to check for updates: {0}";
        internal static string LocalizedText09 => "Failed: {0}";
        internal static string LocalizedText10 => "Failed to release license.";
        /// <summary>
        /// Takes two arguments, while LocalizedText12 and LocalizedText15 take only {0}.
        /// </summary>
        internal static string LocalizedText11 => "Failed to release license for key {0}: {1}";
        internal static string LocalizedText12 => "Failed to release license for key {0}.";
        internal static string LocalizedText13 => "License key is empty.";
        internal static string LocalizedText14 => "Failed to validate license, because {0}";
        internal static string LocalizedText15 => "Release license for key {0}.";
        internal static string LocalizedText16 => "Removed activation info for key {0}.";
        /// <summary>
        /// Starts with a line break, so appended to other text it begins a new line; formatted with
        /// "a.txt" and True it gives "Decrypted file: a.txt, verified: True" on that line.
        /// </summary>
        internal static string LocalizedText17() => "\r\nDecrypted file: {0}, verified: {1}";
        internal static string LocalizedText18() => "The keys were imported.";
        internal static string LocalizedText19() => "The message was sent {0}.";
        internal static string LocalizedText20() => "Signature verified: ";
        /// <summary>
        /// These four number their placeholders 1 to 4, so joined in order they form one format
        /// text that string.Format fills from five arguments, with argument 0 unused: ("", "A",
        /// "C", "I", "B") gives "Activation key: A, computer key: C, computer ID: I, blank key: B".
        /// Formatting any one of them with fewer arguments than its index plus one throws
        /// FormatException.
        /// </summary>
        internal static string LocalizedText21 => "Activation key: {1}";
        internal static string LocalizedText22 => ", computer key: {2}";
        internal static string LocalizedText23 => ", computer ID: {3}";
        internal static string LocalizedText24 => ", blank key: {4}";
        internal static string LocalizedText25() => "Importing the keys failed.";
        internal static string LocalizedText26() => "The data holds no key.";
        internal static string LocalizedText27() => "The message could not be encrypted or signed.";
        internal static string LocalizedText31() => "The keys could not be imported.";
        internal static string LocalizedText32() => "The data holds something that is not a key.";
        internal static string LocalizedText34() => "The signature was made with another key than the sender's.";
        /// <summary>
        /// With "A", "B" and "C" this gives "A (B): import failed: C"; LocalizedText36 and
        /// LocalizedText89 share the same "{0} ({1})" start.
        /// </summary>
        internal static string LocalizedText35() => "{0} ({1}): import failed: {2}";
        internal static string LocalizedText36() => "{0} ({1}): download failed: {2}";
        internal static string LocalizedText38() => "Missing keys";
        internal static string LocalizedText39() => "Decryption failed: ";
        internal static string LocalizedText40() => "The decrypted data holds no content.";
        internal static string LocalizedText41() => "No secret key was found for the sender {0}.";
        internal static string LocalizedText42() => "No public key was found for the recipients.";
        internal static string LocalizedText43() => "No passphrase was given.";
        internal static string LocalizedText45() => "No key was found to decrypt the data.";
        internal static string LocalizedText47() => "The public key for the signature was not found.";
        internal static string LocalizedText48() => "The public key {0} that made the signature was not found.";
        internal static string LocalizedText49() => "No public key was found for: {0}";
        internal static string LocalizedText50() => "Do you want to search the key servers for the missing keys?";
        internal static string LocalizedText51() => "Missing recipient keys";
        internal static string LocalizedText54() => "No secret key was found to decrypt the message.";
        internal static string LocalizedText57() => "The signature is not valid.";
        internal static string LocalizedText58() => "All the sender's keys are revoked or expired.";
        internal static string LocalizedText59() => "Error";
        internal static string LocalizedText61() => "Unknown parameter: ";
        internal static string LocalizedText62() => "The message could not be sent.";
        internal static string LocalizedText63() => "The key already has this user ID.";
        /// <summary>
        /// LocalizedText67 gives the same count, then, after a line break, the text passed as {1}.
        /// </summary>
        internal static string LocalizedText66() => "{0} key(s) imported.";
        internal static string LocalizedText67() => "{0} key(s) imported. These could not be imported:\r\n{1}";
        internal static string LocalizedText68() => "The mail from {0} carries keys. Do you want to import them?";
        /// <summary>
        /// This and the other labels ending in a colon and a space, up to LocalizedText83, read as
        /// "Computer ID: " followed by whatever value is appended to them.
        /// </summary>
        internal static string LocalizedText70 => "Activation Key: ";
        internal static string LocalizedText71 => "Computer ID: ";
        internal static string LocalizedText72 => "Computer Key: ";
        internal static string LocalizedText73 => "Computer Name: ";
        /// <summary>
        /// These three lowercase words fit the {0} of LocalizedText19, as in "The message was sent
        /// encrypted and signed."
        /// </summary>
        internal static string LocalizedText74() => "encrypted";
        internal static string LocalizedText75() => "encrypted and signed";
        internal static string LocalizedText79() => "signed";
        internal static string LocalizedText81 => "User Email: ";
        internal static string LocalizedText83 => "User Name: ";
        internal static string LocalizedText87() => "Signed on {0}, key ID {1}, hash {2}, type {3}";
        /// <summary>
        /// Same as LocalizedText87 with a fifth argument, {4}, after "by".
        /// </summary>
        internal static string LocalizedText88() => "Signed on {0}, key ID {1}, hash {2}, type {3}, by {4}";
        internal static string LocalizedText89() => "{0} ({1}): refreshed";
        internal static string LocalizedText92() => "Import keys";
        internal static string LocalizedText93() => "Add user ID to the key";
        internal static string LocalizedText94() => "The message is not signed: its sender cannot be confirmed.";
    }
}
