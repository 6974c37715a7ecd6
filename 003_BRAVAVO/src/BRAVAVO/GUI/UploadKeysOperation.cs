using BRAVAVO.Logic;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Operation that represents a request to upload a user's OpenPGP public key to the key
    /// server specified in <see cref="KeyServerOperation.KeyServer"/>.
    /// </summary>
    public class UploadKeysOperation : KeyServerOperation
    {
        /// <summary>
        /// The entry to upload to the key server.
        /// </summary>
        KeyManagementEntry _keyInfo = null;

        /// <summary>
        /// The entry to upload to the key server.
        /// </summary>
        public KeyManagementEntry KeyInfo
        {
            get { return _keyInfo; }
            set { _keyInfo = value; }
        }

        /// <summary>
        /// Stays null until the operation completes. Callers read it afterwards to show the success
        /// or error text.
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

        /// <summary>
        /// Null until a caller assigns the server that the upload of KeyInfo should target.
        /// </summary>
        string _keyServer = null;
        /// <summary>
        /// Key server where to upload the <see cref="KeyInfo"/>.
        /// </summary>
        public string KeyServer
        {
            get { return _keyServer; }
            set { _keyServer = value; }
        }
    }
}
