using System;
using log4net;
using System.Linq;
using System.Windows.Forms;
using BRAVAVO.Logic;
using Org.BouncyCastle.Bcpg.OpenPgp;
using BRAVAVO.Logic.PGP;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Base class for forms to manage OpenPGP User IDs.
    /// </summary>
    public class ManageUserIDsBaseForm : Form
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ManageUserIDsBaseForm));

        /// <summary>
        /// Once set to true it stays true; nothing in this form resets it.
        /// </summary>
        private bool _userIdsChanged;
        /// <summary>
        /// When the dialog is closed, this property returns true if the added or removed User IDs
        /// from the OpenPGP user's key. Otherwise, this property returns false.
        /// </summary>
        public bool UserIdsChanged
        {
            get { return _userIdsChanged; }
            set { _userIdsChanged = value; }
        }
        private KeyRings _keyRings;

        /// <summary>
        /// The key on which to manage User IDs.
        /// </summary>
        public KeyRings KeyRings
        {
            get { return _keyRings; }
            set { _keyRings = value; }
        }
        private KeyManagementEntry _keyInfo;
        /// <summary>
        /// The key management entry for <see cref="KeyRings"/> or null, if there is no entry in
        /// the key management field for the key.
        /// </summary>
        public KeyManagementEntry KeyManagementEntry
        {
            get { return _keyInfo; }
            set { _keyInfo = value; }
        }
        /// <summary>
        /// Used only when AddinModule.CurrentInstance is null. A handler must be attached by then,
        /// because invoking a null delegate throws.
        /// </summary>
        private EventHandler<PassphraseRequiredEventArgs> PassphraseRequired;

        /// <summary>
        /// Adds a handler that is asked for the passphrase when no add-in instance is available.
        /// </summary>
        internal void AddPassphraseRequiredHandler(EventHandler<PassphraseRequiredEventArgs> handler)
        {
            PassphraseRequired += handler;
        }

        /// <summary>
        /// Removes a handler added with <see cref="AddPassphraseRequiredHandler"/>.
        /// </summary>
        internal void RemovePassphraseRequiredHandler(EventHandler<PassphraseRequiredEventArgs> handler)
        {
            PassphraseRequired -= handler;
        }

        AddUserIDDialog _addUserIdDlg = null;
        /// <summary>
        /// Create a new ManageUserIDsBaseForm dialog.
        /// </summary>
        public ManageUserIDsBaseForm()
            : base()
        {
            // A single add dialog is reused for every add. Reset clears the previous entry before
            // each use.
            _addUserIdDlg = new AddUserIDDialog();
        }

        /// <summary>
        /// Prompts the user to add a User ID.
        /// </summary>
        /// <returns>true, if a User ID was added.</returns>
        protected bool AddUserIdToKey()
        {
            _addUserIdDlg.Reset();
            return _addUserIdDlg.ShowDialog(this) == DialogResult.OK && DoAddUserIdToKey();
        }

        /// <summary>
        /// Performs the actual operation of adding a User ID.
        /// </summary>
        /// <returns>true, if a User ID was added.</returns>
        private bool DoAddUserIdToKey()
        {
            char[] phrase = null;
            // Requires KeyManagementEntry to be set with a secret key file path. A null entry
            // throws here.
            var info = KeyInfo.FromPGPRingPath(this.KeyManagementEntry.SecretKeyFilePath);
            var eventArgs = new PassphraseRequiredEventArgs()
            {
                Key = info,
                KeyIds = new long[] { info.LongKeyId },
                Operation = OperationsRequireingPassphrase.AddUserIdToKey
            };

            bool userEnteredPassphrase = false ; 
            if (AddinModule.CurrentInstance == null)
            {
                // The handler must set Resume and fill Passphrases, and the value of the first
                // entry is used.
                PassphraseRequired.Invoke(this, eventArgs);
                userEnteredPassphrase = eventArgs.Resume;
                phrase = eventArgs.Passphrases.First().Value;
            }
            else
            {
                string pass = null;
                userEnteredPassphrase = AddinModule.CurrentInstance.PromptForPassphrase(ref pass, this, info, 
                    OperationsRequireingPassphrase.AddUserIdToKey, Resources.Strings.AddUserIDForm_Title, Resources.Strings.AddUserIDForm_Message) == DialogResult.OK;
                // If pass is null, phrase stays null.
                phrase = pass?.ToCharArray();
            }

            if (userEnteredPassphrase)
            {
                try
                {
                    // The secret ring is saved first, then the public ring, each named by its key
                    // ID in hex, and only then is KeyRings replaced. An exception before that
                    // point leaves the previous rings in place.
                    KeyRings keyRings = KeysUtility.AddUserIdToKey(_addUserIdDlg.UserID, phrase, this.KeyRings);
                    KeysUtility.SaveKeyRing(keyRings.PgpSecretKeyRing, keyRings.PgpSecretKeyRing.GetSecretKey().KeyId.ToString("X16"), null);
                    KeysUtility.SaveKeyRing(keyRings.PgpPublicKeyRing, keyRings.PgpPublicKeyRing.GetPublicKey().KeyId.ToString("X16"), null);
                    KeyRings = keyRings;
                    return true;
                }
                catch (PgpException eException)
                {
                    log.Error("Adding User ID to Key failed.", eException);
                    String msg = null;
                    // An error message starting with "checksum" is treated as a wrong passphrase.
                    if (eException.Message.ToLower().StartsWith("checksum"))
                    {
                        // A retry after a wrong passphrase asks only for the passphrase again and
                        // keeps the user ID already entered.
                        msg = Resources.Strings.AddUserIDForm_WrongPassword;
                        if (MessageBox.Show(this, msg + Resources.Strings.AddUserIDForm_TryAgain, Resources.Strings.AddUserIDForm_Title,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                        {
                            // try again
                            return DoAddUserIdToKey();
                        }
                    }
                    else
                    {
                        // Other errors restart from the user ID dialog, which is reset, so the
                        // user ID must be entered again.
                        msg = Resources.Strings.AddUserIDForm_Error + eException.Message;
                        if (MessageBox.Show(this, msg + Resources.Strings.AddUserIDForm_TryAgain, Resources.Strings.AddUserIDForm_Title,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                        {
                            // try again
                            return AddUserIdToKey();
                        }
                    }
                }
            }

            // Reached when the passphrase prompt is cancelled or the user declines to retry.
            return false;
        }
    }
}
