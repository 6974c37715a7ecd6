using BRAVAVO.Logic;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Operation that represents a request to refresh a user's OpenPGP public key stored
    /// in the OpenPGP key server specified in <see cref="KeyServerOperation.KeyServer"/>.
    /// </summary>
    public class RefreshKeysOperation : KeyServerOperation
    {
        /// <summary>
        /// The entry to refresh from the key server.
        /// </summary>
        KeyManagementEntry _keyInfo = null;

        /// <summary>
        /// The entry to refresh from the key server.
        /// </summary>
        public KeyManagementEntry KeyInfo
        {
            // Null until a caller assigns it. The operation has no entry to refresh before then.
            get { return _keyInfo; }
            set { _keyInfo = value; }
        }

        /// <summary>
        /// Stays null until the operation finishes and stores its success or error text.
        /// </summary>
        string _message = null;

        /// <summary>
        /// Message returned after the operation is completed, indicating successful completion
        /// or an error message.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
