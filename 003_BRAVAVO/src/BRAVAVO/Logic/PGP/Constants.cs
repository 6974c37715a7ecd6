/*
 * Shared strings for the PGP code: key-ID formatting, armor lines, attachment file names and
 * regular expressions for MIME headers. The const values are copied into each use site at compile
 * time. The static readonly ones are read from ResourceStrings when the class is first
 * initialized. If one of those reads throws, the first use of any such member fails with a
 * TypeInitializationException.
 */
using Localization;

namespace BRAVAVO.Logic.PGP
{
    internal static class Constants
    {
        // Key store
        internal const string KeyIdNumberFormat = "X16";
        /// <summary>
        /// Joins a user ID to a key ID printed with KeyIdNumberFormat, which pads it to sixteen
        /// upper-case hex digits: key ID 0x1A2B gives " - 0000000000001A2B".
        /// </summary>
        internal const string UserId_KeyIdSeparator = " - ";
        internal const string MultipleUidSeparator = ", ";
        internal static readonly string SecKeyRingExtension = ResourceStrings.TxSECRET_KEYRING_FILE_EXT();
        internal static readonly string PubKeyRingExtension = ResourceStrings.TxPUB_KEYRING_FILE_EXT();

        // Armor lines and the line breaks a mail body may carry around them
        internal const string PGP_MESSAGE = "-----BEGIN PGP MESSAGE-----";
        internal const string PGP_MESSAGE_END = "-----END PGP MESSAGE-----";
        internal const string PGP_SIGNED_MESSAGE = "-----BEGIN PGP SIGNED MESSAGE-----";
        internal const string PGP_SIGNATURE_END = "-----END PGP SIGNATURE-----";
        internal const string PGP_HeaderEnd = "\n";
        internal const string PGP_LINEEND = "\r\n \r\n";
        /// <summary>
        /// Two CR LF pairs make the empty line that ends a MIME header block.
        /// </summary>
        internal const string HTTP_SOFTLINEFEED = "\r\n\r\n";
        internal const string C_WSPACE = "\r\n";

        // Attachment names of PGP/MIME and of encrypted or signed attachments
        internal const string C_FILE_EXT_SMIME = ".eml.pgp";
        internal const string C_SMIME_S = "encrypted.asc";
        internal const string C_SMIME_SMIME = "message.pgp";
        internal const string C_FILE_EXT_P7M = ".pgp";
        internal const string C_FILE_EXT_P7 = ".asc";
        internal const string C_FILE_EXT_ASC = ".asc";
        internal const string C_FILE_EXT_SIG = ".sig";
        internal const string C_FILE_EXT_DECRYPTED = ".dec";

        // MIME parsing
        internal const string C_COLON = ":";
        internal const string C_2DASHES = "--";
        internal const string RE_CONTENT = @"=\?(?<charset>[^?]*)\?(?<encoding>[^?]*)\?(?<content>[^?]*)\?=";
        /// <summary>
        /// Matches only a quoted value: boundary="b1" captures b1, while an unquoted boundary=b1
        /// does not match.
        /// </summary>
        internal const string RE_ANY_MESSAGE = @"boundary=""(?<boundary>[^""]*)""";
        /// <summary>
        /// Requires the parameters in exactly this order, each after a semicolon and one whitespace
        /// character, all quoted. A header whose charset is missing or whose parameters come in
        /// another order does not match.
        /// </summary>
        internal const string RE_CONTENT_TYPE = @"(?<name>[^;]*);\sprotocol=""(?<protocol>[^""]*)"";\sboundary=""(?<boundary>[^""]*)"";\scharset=""(?<charset>[^""]*)""";
        internal const string C_NAME = "name";
        internal const string C_BOUNDARY = "boundary";
        internal const string C_CHARSET = "charset";
        internal const string C_PROTOCOL = "protocol";
        internal const string RESOURCEPATH_DECRYPT_DLL = "decrypt.txt";

        // Decrypted copies go to the temporary store folder that is emptied on quit.
        internal static readonly string FOLDER_DRAFT = ResourceStrings.AggregateFolderName();
        internal static readonly string C_BOOLEAN_TRUE = ResourceStrings.Z();
        internal static readonly string C_BOOLEAN_FALSE = ResourceStrings.y();
    }
}
