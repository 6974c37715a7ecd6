using System.Resources;
using System.Runtime.CompilerServices;

namespace EOPGPWin.Properties
{
    internal static class Resources
    {
        static readonly ResourceManager _rm = new ResourceManager("EOPGPWin.Properties.Resources", typeof(Resources).Assembly);

        static string S([CallerMemberName] string name = null) { return _rm.GetString(name); }

        internal static string No_authorized_key_selected_warning_ => S();
        internal static string Warning_message => S();
        internal static string You_must_select_encryption_or_singing_warning_ => S();
        internal static string File_signature_INVALID_ => S();
        internal static string File_signature_VALID_ => S();
        internal static string TXT_INVALID_FILE_SIGNATURE_HEADER_ => S();
        internal static string TXT_VALID_FILE_SIGNATURE_HEADER_ => S();
        internal static string TXT_SUCCESSFULLY_DECRYPTED_BEGIN_ => S();
        internal static string TXT_SUCCESSFULLY_DECRYPTED_END_ => S();
        internal static string TXT_ERROR_END_ => S();
        internal static string TXT_________________________________________________ => S();
        internal static string TXT_REPORT_TITLE_DECRYPT_VERIFY => S();
        internal static string TXT_ENCRYPTED_AND_SINGED_ => S();
        internal static string TXT_SINGED_ => S();
        internal static string TXT_ENCRYPTED_ => S();
        internal static string TXT__FILE_IN_ => S();
        internal static string TXT__FILES_IN_ => S();
        internal static string TXT__LOCATION_ => S();
        internal static string ERROR_MESSAGE => S();
        internal static string TXT_REPORT_TITLE_ENCRYPT_SING => S();
    }
}
