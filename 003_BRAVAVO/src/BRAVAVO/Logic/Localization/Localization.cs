/*
 * Fixed English texts kept as compile-time constants, so their values are copied into every
 * assembly that reads them. A changed text shows only after those assemblies are rebuilt.
 */
namespace BRAVAVO.Logic.Localization
{
    // Texts of the desktop tray menu and clipboard form.
    public static class Localization
    {
        public const string Key9 = "Licensing...";
        public const string Key10 = "Clipboard";
        public const string Key11 = "Licence information...";
        public const string Key12 = "Sign and encrypt...";
        public const string Key13 = "Encrypt...";
        public const string Key14 = "Sign...";
        public const string Key15 = "Decrypt and verify...";
        public const string Key16 = "Decrypt...";
        public const string Key17 = "Verify signature...";
        public const string Key18 = "Key management";
        public const string Key19 = "Options...";
        public const string Key20 = "Start with Windows";
        public const string Key21 = "Exit";
        public const string Key22 = "Enter Passphrase";
        public const string Key23 = "Passphrase";
        public const string KeyMan_KeystoreFSError = "The key folder can no longer be watched; the key list may be out of date.";
        public const string ClipSec_EmptyClipboard = "The clipboard holds no text.";
        public const string ClipSec_MustSelectReceips = "Select at least one recipient.";
        public const string ClipSec_IntendedActionMustBeDet = "Choose to encrypt, to sign or both.";
        public const string ClipSec_EncAndSig = "encrypted and signed";
        public const string ClipSec_Sig = "signed";
        public const string ClipSec_Enc = "encrypted";
        /// <summary>
        /// Keep the trailing space so a word can be appended directly: with ClipSec_EncAndSig it
        /// reads "The clipboard text was encrypted and signed", with no closing period.
        /// </summary>
        public const string ClipSec_SuccessfulOperation = "The clipboard text was ";
    }
}
