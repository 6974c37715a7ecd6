/*
 * Keeps the GUI's fixed English texts as constants, with those of the user-ID dialogs nested in
 * Strings.
 */
namespace BRAVAVO
{
    // Texts of the GUI screens.
    internal static class Resources
    {
        internal const string UnableToReadRuleSettingsFromRegistry = "Unable to read the rule settings";
        // Name and DataPropertyName of the recipient column: the RuleSettings property it binds to.
        internal const string Email = "DomainOrEmailAddress";
        /// <summary>
        /// These three end in a colon and a space, so an error text appended to them reads "Failed
        /// verifying the licence: " followed by that text.
        /// </summary>
        internal const string FailedRemovingTheLicense = "Failed removing the licence: ";
        internal const string FailedDeactivatingTheLicense = "Failed deactivating the licence: ";
        internal const string FailedVerifyingTheLicense = "Failed verifying the licence: ";
        /// <summary>
        /// Holds the same text as License.
        /// </summary>
        internal const string QlmLicenseLib = "Licence";
        internal const string License = "Licence";
        internal const string PleaseEnterLicenseKey = "Please enter your licence key.";
        internal const string SKeyVerifiedOfflineActivation = "Key verified (offline activation)";
        internal const string PleaseUpdateLicense = "Your licence has expired. Please renew it.";
        /// <summary>
        /// Ends with a space and Day_s_ starts with one, so a count of 5 placed between them reads
        /// "This version will expire in 5 day(s)."
        /// </summary>
        internal const string VersionWillExpireInDays = "This version will expire in ";
        internal const string Day_s_ = " day(s).";
        internal const string add_rule = "Add rule";
        /// <summary>
        /// Each of these six takes one argument as {0} when passed to string.Format.
        /// </summary>
        internal const string outlooksession__0_ = "Outlook session is null: {0}";
        internal const string contactsfolder__0_ = "Contacts folder is null: {0}";
        internal const string subfolders__0_ = "Subfolders are null: {0}";
        internal const string unknown__0_ = "Contacts are null: {0}";
        internal const string contnentsitems__0_ = "Contents items are null: {0}";
        internal const string contactitem__0_ = "Contact item is null: {0}";

        internal static class Strings
        {
            internal const string UIDsForm_DeleteMessage = "Do you want to remove the user ID {0} from the key?";
            internal const string UIDsForm_DeleteTitle = "Remove user ID";
            internal const string AddUserIDForm_Title = "Add user ID";
            internal const string AddUserIDForm_Message = "Enter the passphrase of the key";
            internal const string AddUserIDForm_WrongPassword = "The passphrase is wrong.";
            /// <summary>
            /// Starts with a space, so placed after AddUserIDForm_WrongPassword it reads "The
            /// passphrase is wrong. Try again?"
            /// </summary>
            internal const string AddUserIDForm_TryAgain = " Try again?";
            internal const string AddUserIDForm_Error = "Adding the user ID failed: ";
        }
    }
}
