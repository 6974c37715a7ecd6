/*
 * Wraps a QlmLicense, created on first use, to validate, store, activate and release this
 * product's license and to check for updates. When an activation-info path is given, it also keeps
 * a per-computer activation list through ActivationInfoManager. The private constructor defines
 * the product and sets the public key, stored-key options and web service URL before any other
 * call. Public methods forward to private Core or helper methods that do the work. Validation
 * reads status bits from the license and records grace-period state, days left and licensed state
 * in fields exposed as properties. Library failures are rethrown wrapped in this module's
 * exception types.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using QlmLicenseLib;
using System.Text.RegularExpressions;
using System.IO;
using log4net;
using Localization;
using Support;

namespace BRAVAVO.Logic.QLM
{
    #region LicenseValidator
    [ComVisible(false)]
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
    class LicenseValidator
    {
        #region Private Members
        private static readonly ILog logger = LogManager.GetLogger(typeof(LicenseValidator));

        /// <summary>
        /// Created on the first access to the License property and then reused for every library
        /// call made by this instance.
        /// </summary>
        private QlmLicense m_License;
        private bool m_InGracePeriod;
        private int m_Flags;
        private Version m_CachedExecutingVersion;
        /// <summary>
        /// Starts true, and the only assignment in this class, in ValidateKeys, also sets it to
        /// true.
        /// </summary>
        private bool m_IsLicensed = true;
        /// <summary>
        /// Stays -1 until a successful grace-period validation copies the library's DaysLeft into
        /// it.
        /// </summary>
        private int m_DaysLeft = -1;
        private string m_Remarks = string.Empty;
        /// <summary>
        /// Passed together with ComputerName to the library's ActivateLicense call. Callers can
        /// replace it through the ComputerKey property before activating.
        /// </summary>
        private string m_ComputerKey = ResourceStrings.Ed();
        private string m_ComputerName = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless and one-argument constructors pass an empty activation-info path,
        /// which turns off the activation list. Activation then records nothing, deactivation skips
        /// the list, and ReleaseLicenses throws.
        /// </summary>
        public LicenseValidator() : this(String.Empty, String.Empty)
        {
        }


        public LicenseValidator(string persistenceKey) : this(String.Empty, persistenceKey)
        {
        }

        /// <summary>
        /// Call within your License Manager to verify and retrieve license information.
        /// </summary>
        /// <param name="persistenceKey">An unique string that identifies your application.</param>
        public LicenseValidator(string activationInfoPersistenceKey, string persistenceKey) : this(activationInfoPersistenceKey, persistenceKey, EStoreKeysOptions.useHardwareId | EStoreKeysOptions.autoUpdateHardwareId)
        {
        }

        /// <summary>
        /// Sets m_LogFile before the first access to License, so the getter already applies the log
        /// file when it creates the license. The persistenceKey argument is used as that log file
        /// path. The activation-info path is only stored here and is read later by activation,
        /// release and deactivation.
        /// </summary>
        private LicenseValidator(string activationInfoPersistenceKey, string persistenceKey, EStoreKeysOptions options)
        {
            m_ActivationInfoPersistenceKey = activationInfoPersistenceKey;
            m_LogFile = persistenceKey;

            logger.Debug("Defining QLM Product.");
            // The major and minor numbers come from ProductVersion, which LicenseConstants fixes
            // at 1 and 0.
            License.DefineProduct(LicenseConstants.ProductId
                                , LicenseConstants.ProductName
                                , ProductVersion.Major
                                , ProductVersion.Minor
                                , LicenseConstants.ProductGuid
                                , LicenseConstants.PersistenceKey);

            logger.Debug("Defined QLM Product.  Setting Public Key.");
            License.PublicKey = LicenseConstants.PublicKey;
            // The public three-argument constructor supplies useHardwareId combined with
            // autoUpdateHardwareId here.
            License.StoreKeysOptions = options;
            License.DefaultWebServiceUrl = LicenseConstants.WebServiceUrl;
        }
        #endregion

        #region Properties

        private string m_ActivationInfoPersistenceKey;

        public string ComputerKey
        {
            get { return m_ComputerKey; }
            set { m_ComputerKey = value; }
        }

        public string ComputerName
        {
            get { return m_ComputerName; }
            set { m_ComputerName = value; }
        }

        public string LogFile
        {
            get { return m_LogFile; }
            // If the license already exists, the new path is pushed to it at once; otherwise the
            // License getter applies the path when it creates the license.
            set
            {
                m_LogFile = value;
                if(m_License != null) {
                    m_License.LogFile = m_LogFile;
                }
            }
        }
        private string m_LogFile;

        #endregion

        #region Public Methods

        /// <summary>
        /// Upper-cases the key with the invariant culture and strips every character outside A-Z
        /// and 0-9, so "ab-12 cd" becomes "AB12CD". Null or empty input gives an empty string.
        /// Input made only of separators also ends up empty, which activation and validation treat
        /// as an error.
        /// </summary>
        public static string NormalizeKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }
            key = key.ToUpperInvariant();
            key = Regex.Replace(key, "[^A-Z0-9]", string.Empty);
            return key;
        }

        public static string GetBlankKey()
        {
            return LicenseConstants.NullKey;
        }

        /// <summary>
        /// Compares with == against LicenseConstants.NullKey, a null constant, so only a null key
        /// counts as blank and an empty string does not.
        /// </summary>
        public static bool IsBlankKey(string key)
        {
            return key == GetBlankKey();
        }

        public void SetProxy(string domain, string userName, string password)
        {
            if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(userName))
            {
                License.ProxyDomain = domain;
                License.ProxyUser = userName;
                License.ProxyPassword = password;
                License.UseProxyServer = true;
            }
        }

        /// <summary>
        /// Validates the logged in user, against stored activation key (as provided by CallActivateLicense method).
        /// </summary>
        /// <param name="expired">Set to true if the license is an activation-type license.</param>
        /// <returns>True on successful validation.</returns>
        public bool TryValidate(ref bool expired, string userName, string password)
        {
            return ValidateStoredKeys(ref expired, userName, password);
        }

        /// <summary>
        /// Validates the logged in user, against stored activation key (as provided by CallActivateLicense method).
        /// </summary>
        /// <param name="expired">Set to true if the license is an activation-type license.</param>
        /// <returns>True on successful validation.</returns>
        private bool ValidateStoredKeys(ref bool expired, string userName, string password)
        {
            // expired is reset first, so a failed or throwing call never leaves a stale true from
            // an earlier call.
            expired = false;

            bool flag = false;
            string text = null;
            string text2 = null;
            string text3 = null;
            try
            {
                // The computer id is read inside the try block, so a failure there is also wrapped
                // in ValidateLicenseException.
                text = GetComputerId();
                if (!string.IsNullOrEmpty(userName))
                {
                    text2 = userName;
                }
                if (!string.IsNullOrEmpty(password))
                {
                    text3 = password;
                }
                bool flag2 = string.IsNullOrEmpty(text2);
                bool flag3 = string.IsNullOrEmpty(text3);
                // For the password only a placeholder is logged, never the value; a missing user
                // name is logged as (null).
                logger.Info(string.Format("Username: {0}.", flag2 ? "(null)" : text2));
                logger.Info(string.Format("Password: {0}.", flag3 ? "(null)" : "********"));
                // With neither a user name nor a password, validation falls back to the blank key
                // and an empty computer id. ValidateKeys turns that into a false result without
                // calling the library.
                if (flag2 && flag3)
                {
                    text = string.Empty;
                    text2 = GetBlankKey();
                }
                // Calls the four-argument public overload, which goes straight to ValidateKeys.
                flag = TryValidate(text2, text3, text, ref expired);
            }
            catch (Exception ex)
            {
                flag = false;
                // Any failure is wrapped again here, including a ValidateLicenseException that
                // ValidateKeys throws for a key that normalizes to empty. The format arguments are
                // the exception message, user, password, computer id and blank key, in that order.
                throw new ValidateLicenseException(string.Format(StringResources.LocalizedText14 + ResourceStrings.Eh() + StringResources.LocalizedText21 + StringResources.LocalizedText22 + StringResources.LocalizedText23 + StringResources.LocalizedText24, new object[]
                {
                    ex.Message,
                    text2,
                    text3,
                    text,
                    GetBlankKey()
                }), ex);
            }
            return flag;
        }

        /// <summary>
        /// Validates activation key against this computer and stores the keys on success.
        /// </summary>
        /// <param name="userName">Username</param>
        /// <param name="password">Password</param>
        /// <param name="expired">Out value, set to true for an activation-type license.</param>
        /// <returns>True on successful validation, otherwise False.</returns>
        public bool TryValidate(string userName, string password, ref bool expired)
        {
            // Uses the id of the running machine; the overload below lets a caller validate for
            // another id.
            return TryValidate(userName, password, GetComputerId(), ref expired);
        }

        public bool TryValidate(string userName, string password, string computerId, ref bool expired)
        {
            return ValidateKeys(userName, password, computerId, ref expired);
        }

        /// <summary>
        /// Chooses the key to validate: the password when it is non-empty, otherwise the station
        /// user. A blank station user also discards the password. For example, user "pc1" with
        /// password "ab-12" validates "AB12", and user "ab-12" with no password also validates
        /// "AB12". Returns false without contacting the library when both are empty.
        /// </summary>
        private bool ValidateKeys(string stationUser, string password, string computerId, ref bool expired)
        {
            bool flag = false;
            expired = false;
            if (IsBlankKey(stationUser))
            {
                password = null;
            }
            string text = null;
            text = password;
            if (string.IsNullOrEmpty(text))
            {
                text = stationUser;
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }
            }
            text = NormalizeKey(text);
            if (string.IsNullOrEmpty(text))
            {
                throw new ValidateLicenseException(StringResources.LocalizedText13);
            }
            // ValidateLicenseEx updates the library's status, and GetStatus reads it back as an
            // int of bit flags that the checks below test.
            License.ValidateLicenseEx(text, computerId);
            int status = (int)License.GetStatus();
            // The order matters. Any of bits 8, 16, 32, 128 or 256 fails the check before bits 4
            // and 2 are looked at, so a status of 2|8 fails even though bit 2 is set. A status
            // with none of the tested bits, such as 1, also leaves the result false.
            if (HasFeatureFlags(status))
            {
                flag = false;
            }
            else if (HasFlag4(status))
            {
                // Bit 4 marks the grace period. With bit 64 also set, validation fails; otherwise
                // it succeeds and DaysLeft is captured from the library.
                m_InGracePeriod = true;
                if (HasFlag64(status))
                {
                    flag = false;
                    m_IsLicensed = true;
                }
                else
                {
                    flag = true;
                    m_DaysLeft = License.DaysLeft;
                }
            }
            else if (HasFlag2(status))
            {
                // Bit 2 without bit 4 or any failing bit succeeds and clears the grace-period
                // state.
                m_InGracePeriod = false;
                flag = true;
            }
            if (flag)
            {
                // A license of type Activation is reported through expired and fails. Keys are
                // therefore stored only for successful validations of any other license type.
                if (IsEvaluation(License))
                {
                    expired = true;
                    flag = false;
                }
                else
                {
                    // Stores the original, not normalized, station user and password through the
                    // library's StoreKeys.
                    this.StoreKeys2(stationUser, password);
                }
            }
            return flag;
        }

        /// <summary>
        /// Activates product license.
        /// </summary>
        /// <param name="activationKey">Activation key.</param>
        /// <returns>Activate license result.</returns>
        public ActivationResult ActivateLicense2(string activationKey)
        {
            return ActivateLicense3(GetComputerId(), GetComputerName(), activationKey);
        }

        public ActivationResult ActivateLicense3(string computerId, string computerName, string activationKey)
        {
            return ActivateLicenseCore(computerId, computerName, activationKey);
        }

        private ActivationResult ActivateLicenseCore(string computerId, string computerName, string activationKey)
        {
            // Normalization and the empty-key check happen before the try block, so this
            // ValidateLicenseException reaches the caller unwrapped, while every later failure
            // becomes ActivateLicenseException.
            activationKey = NormalizeKey(activationKey);
            if (string.IsNullOrEmpty(activationKey))
            {
                throw new ValidateLicenseException(StringResources.LocalizedText13);
            }
            ActivationResult activateLicenseResult = null;
            try
            {
                string xmlResults = string.Empty;
                // Sends the activation to the web service URL from LicenseConstants, passing the
                // target computer's id and name along with this validator's ComputerKey and
                // ComputerName properties. The server reply comes back as XML in xmlResults.
                License.ActivateLicense(LicenseConstants.WebServiceUrl, activationKey, computerId, computerName, this.ComputerKey, this.ComputerName, ref xmlResults);
                ILicenseInfo licenseInfo = new LicenseInfo();
                string empty = string.Empty;
                // ParseResults fills licenseInfo and an error message from that XML and returns
                // success. The result object keeps the raw XML too, and its first argument is the
                // computer id, which ActivationResult exposes as ActivationKey.
                bool success = License.ParseResults(xmlResults, ref licenseInfo, ref empty);
                activateLicenseResult = new ActivationResult(computerId, xmlResults, empty, licenseInfo, success);
                // The activation is recorded only on success and only when an activation-info path
                // was given. The record holds the normalized key, the server date as the
                // activation date, and the server's email and full name.
                if (activateLicenseResult.Success && !string.IsNullOrEmpty(m_ActivationInfoPersistenceKey))
                {
                    using (ActivationInfoManager activationInfoManager = new ActivationInfoManager(m_ActivationInfoPersistenceKey))
                    {
                        ActivationInfoItem item = new ActivationInfoItem(computerName, computerId, activationKey, activateLicenseResult.LicenseInfo.ComputerKey, this.ProductVersion.Major, this.ProductVersion.Minor, licenseInfo.ServerDate, licenseInfo.Email, licenseInfo.FullName, License.ProductID, LicenseConstants.PersistenceKey);
                        activationInfoManager.Info.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ActivateLicenseException(string.Format(StringResources.LocalizedText03, ex.Message), ex);
            }
            return activateLicenseResult;
        }

        /// <summary>
        /// Erases activation information, user must re-activate on the next run of the application.
        /// </summary>
        /// <returns>True on completion.</returns>
        public bool ClearKeys()
        {
            return DeleteStoredKeys();
        }

        /// <summary>
        /// Returns true whenever DeleteKeys returns; any exception from DeleteKeys propagates to
        /// the caller.
        /// </summary>
        private bool DeleteStoredKeys()
        {
            License.DeleteKeys();
            return true;
        }

        /// <summary>
        /// Release all activated licenses for the current user and computer.
        /// </summary>
        /// <returns>True on completion.</returns>
        public bool ReleaseLicenses()
        {
            string text = string.Empty;
            return ReleaseLicenses(out text);
        }

        public bool ReleaseLicenses(out string result)
        {
            return ReleaseLicensesCore(out result);
        }

        private bool ReleaseLicensesCore(out string result)
        {
            result = string.Empty;
            StringBuilder stringBuilder = new StringBuilder();
            // Each recorded activation is released in turn. One failure is written into the report
            // and does not stop the rest.
            if (!string.IsNullOrEmpty(m_ActivationInfoPersistenceKey) && File.Exists(m_ActivationInfoPersistenceKey))
            {
                using (ActivationInfoManager activationInfoManager = new ActivationInfoManager(m_ActivationInfoPersistenceKey))
                {
                    // Released items are collected here and removed only after the loop, because
                    // removing from Items while enumerating it would throw
                    // InvalidOperationException.
                    List<ActivationInfoItem> list = new List<ActivationInfoItem>();
                    foreach (ActivationInfoItem current in activationInfoManager.Info.Items)
                    {
                        stringBuilder.AppendLine(string.Format(StringResources.LocalizedText15, current.ComputerID));
                        string text = string.Empty;
                        try
                        {
                            this.ReleaseActivation(current, out text);
                            stringBuilder.AppendLine(text);
                            list.Add(current);
                        }
                        catch (Exception ex)
                        {
                            stringBuilder.AppendLine(string.Format(StringResources.LocalizedText09, ex.Message));
                            stringBuilder.AppendLine(ex.ToString());
                            stringBuilder.AppendLine(text);
                        }
                        // Each item's block in the report ends with the same separator line.
                        stringBuilder.AppendLine(ResourceStrings.EI());
                    }
                    foreach (ActivationInfoItem current2 in list)
                    {
                        stringBuilder.AppendLine(string.Format(StringResources.LocalizedText16, current2.ComputerID));
                        activationInfoManager.Info.Items.Remove(current2);
                    }
                    result = stringBuilder.ToString();
                }
            }
            // These checks run after the release work, so with a non-empty, existing path they
            // pass. An empty path or a missing file throws ReleaseLicenseException, with result
            // set to the same message.
            if (string.IsNullOrEmpty(m_ActivationInfoPersistenceKey))
            {
                result = StringResources.LocalizedText04;
                throw new ReleaseLicenseException(result);
            }
            if (!File.Exists(m_ActivationInfoPersistenceKey))
            {
                result = string.Format(StringResources.LocalizedText05, m_ActivationInfoPersistenceKey);
                throw new ReleaseLicenseException(result);
            }
            // True is returned even when some releases failed; the report in result shows which
            // ones failed.
            return true;
        }

        public bool DeactivateComputer(string stationUser, out string result)
        {
            return DeactivateComputerCore(stationUser, out result);
        }

        private bool DeactivateComputerCore(string stationUser, out string result)
        {
            // Works in two steps. It first releases a matching record in the activation list.
            // Unless that record had this computer's id, it then releases directly with the
            // current id and name. Success of either step clears the stored keys.
            string key = GetComputerId();
            result = string.Empty;
            bool flag = false;
            bool flag2 = false;
            string text = string.Empty;
            string text2 = string.Empty;
            bool flag3 = false;
            if (!string.IsNullOrEmpty(m_ActivationInfoPersistenceKey))
            {
                using (ActivationInfoManager activationInfoManager = new ActivationInfoManager(m_ActivationInfoPersistenceKey))
                {
                    foreach (ActivationInfoItem current in activationInfoManager.Info.Items)
                    {
                        // A record matches on exact activation key and computer name, and only the
                        // first match is handled. It is removed only if its release succeeded, and
                        // the break right after Remove ends the enumeration before the change
                        // could be detected.
                        if (current.ActivationKey == stationUser && current.ComputerName == GetComputerName())
                        {
                            try
                            {
                                // Set before the release runs, so a matching record with this
                                // computer's id skips the direct release below even when its own
                                // release fails.
                                flag3 = string.Equals(current.ComputerID, key, StringComparison.Ordinal);
                                flag2 = this.ReleaseActivation(current, out text2);
                            }
                            catch (Exception ex)
                            {
                                // The exception type and message are appended to whatever
                                // ReleaseActivation had already written into text2.
                                string text3 = ex.GetType().ToString() + " - " + ex.Message;
                                if (string.IsNullOrEmpty(text2))
                                {
                                    text2 = text3;
                                }
                                else
                                {
                                    text2 = text2 + Environment.NewLine + text3;
                                }
                                flag2 = false;
                            }
                            if (!flag2)
                            {
                                break;
                            }
                            activationInfoManager.Info.Items.Remove(current);
                            break;
                        }
                    }
                }
            }
            if (!flag3)
            {
                try
                {
                    // The four-argument constructor takes key, computer key, id and name. This
                    // item therefore has the station user as its key, an empty computer key, and
                    // the current id and name.
                    ActivationInfoItem item = new ActivationInfoItem(stationUser, string.Empty, key, GetComputerName());
                    flag = this.ReleaseActivation(item, out text);
                }
                catch (Exception ex2)
                {
                    string text4 = ex2.GetType().ToString() + " - " + ex2.Message;
                    if (string.IsNullOrEmpty(text))
                    {
                        text = text4;
                    }
                    else
                    {
                        text = text + Environment.NewLine + text4;
                    }
                    flag = false;
                }
            }
            // result joins the list-release text first and the direct-release text second, with a
            // newline between them when both exist.
            bool flag4 = flag || flag2;
            if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(text2))
            {
                if (!string.IsNullOrEmpty(text2))
                {
                    result = text2;
                }
                if (!string.IsNullOrEmpty(text))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += Environment.NewLine;
                    }
                    result += text;
                }
            }
            if (flag4)
            {
                // Replaces the stored keys with the blank key and a null second value.
                this.StoreKeys2(GetBlankKey(), null);
            }
            return flag4;
        }

        private bool ReleaseActivation(ActivationInfoItem ai, out string result)
        {
            result = string.Empty;
            ILicenseInfo licenseInfo = null;
            string activationKey = ai.ActivationKey;
            string computerID = ai.ComputerID;
            // Empty or blank keys return false with an explanatory result instead of throwing, so
            // DeactivateComputerCore simply counts this step as failed.
            if (string.IsNullOrEmpty(activationKey))
            {
                result = StringResources.LocalizedText06;
                return false;
            }
            if (IsBlankKey(activationKey))
            {
                result = StringResources.LocalizedText07;
                return false;
            }
            // The report lists key, computer key, name, id, email and full name, and the server's
            // message is appended after the call.
            result = StringResources.LocalizedText70 + activationKey + Environment.NewLine;
            result = result + StringResources.LocalizedText72 + ai.ComputerKey + Environment.NewLine;
            result = result + StringResources.LocalizedText73 + ai.ComputerName + Environment.NewLine;
            result = result + StringResources.LocalizedText71 + computerID + Environment.NewLine;
            result = result + StringResources.LocalizedText81 + ai.UserEmail + Environment.NewLine;
            result = result + StringResources.LocalizedText83 + ai.UserFullName + Environment.NewLine;
            string text = string.Empty;
            try
            {
                string xmlResults = string.Empty;
                // Uses License.DefaultWebServiceUrl, which both the constructor and the License
                // getter set to the URL that activation uses.
                License.ReleaseLicense(License.DefaultWebServiceUrl, activationKey, computerID, ref xmlResults);
                licenseInfo = new LicenseInfo();
                License.ParseResults(xmlResults, ref licenseInfo, ref text);
                result += text;
            }
            catch (Exception ex)
            {
                throw new ReleaseLicenseException(string.Format(StringResources.LocalizedText11, computerID, ex.Message), ex);
            }
            // ParseResults takes licenseInfo by ref, so the object is checked again after the
            // call.
            if (licenseInfo == null)
            {
                throw new ReleaseLicenseException(string.Format(StringResources.LocalizedText12, computerID));
            }
            // Only ReturnStatus.success returns true. Any other status throws, carrying the
            // server's message when there is one.
            if (licenseInfo.Status != ReturnStatus.success)
            {
                if (string.IsNullOrEmpty(text))
                {
                    throw new ReleaseLicenseException(StringResources.LocalizedText10);
                }
                throw new ReleaseLicenseException(text);
            }
            return true;
        }

        public UpdateCheckResult CheckForUpdates()
        {
            return CheckForUpdatesCore();
        }

        private UpdateCheckResult CheckForUpdatesCore()
        {
            UpdateCheckResult updatesInfo = null;
            try
            {
                string empty = string.Empty;
                string empty2 = string.Empty;
                string empty3 = string.Empty;
                // Queries the web service with the product id and the running major and minor
                // numbers; the first two ref strings receive the download URL and release notes.
                string latestVersion = License.GetLatestVersion(License.DefaultWebServiceUrl, LicenseConstants.ProductId, ProductVersion.Major, ProductVersion.Minor, ref empty, ref empty2, ref empty3);
                System.Version version = this.ProductVersion;
                System.Version latestVersion2 = null;
                // An empty reply is treated as no newer version, so the latest version equals the
                // current one. A non-empty reply must parse as a System.Version; otherwise the
                // constructor throws and the failure is wrapped in UpdatesCheckException.
                if (latestVersion.Length > 0)
                {
                    latestVersion2 = new System.Version(latestVersion);
                }
                else
                {
                    latestVersion2 = version;
                }
                updatesInfo = new UpdateCheckResult(version, latestVersion2, empty, empty2);
            }
            catch (Exception ex)
            {
                throw new UpdatesCheckException(string.Format(StringResources.LocalizedText08, ex.Message), ex);
            }
            return updatesInfo;
        }

        public Version ProductVersion
        {
            get
            {
                if (m_CachedExecutingVersion == null)
                {
                    Version productVersion = ParseVersion(ResourceStrings.Ei());
                    m_CachedExecutingVersion = new Version(LicenseConstants.VersionMajor, LicenseConstants.VersionMinor, productVersion.Build, productVersion.Revision);
                }
                return m_CachedExecutingVersion;
            }
        }


        /// <summary>
        /// Pass-through for license.StoreKeys
        /// </summary>
        internal void StoreKeys2(string stationUser, string domain)
        {
            License.StoreKeys(stationUser, domain);
        }

        /// <summary>
        /// Pass-through for license.ReadKeys
        /// </summary>
        internal void ReadKeys2(ref string activationKey, ref string computerKey)
        {
            License.ReadKeys(ref activationKey, ref computerKey);
        }

        #endregion

        #region Public Static Methods
        /// <summary>
        /// True if any one of bits 8, 16, 32, 128 or 256 passes HasFlag; ValidateKeys treats that
        /// as a failed validation.
        /// </summary>
        public static bool HasFeatureFlags(int flags)
        {
            return HasFlag(flags, 8) || HasFlag(flags, 16) || HasFlag(flags, 32) || HasFlag(flags, 256) || HasFlag(flags, 128);
        }

        public static bool HasFlag4(int flags)
        {
            return HasFlag(flags, 4);
        }

        public static bool HasFlag32(int flags)
        {
            return HasFlag(flags, 32);
        }

        public static bool HasFlag256(int flags)
        {
            return HasFlag(flags, 256);
        }

        public static bool HasFlag64(int flags)
        {
            return HasFlag(flags, 64);
        }

        public static bool HasFlag2(int flags)
        {
            return HasFlag(flags, 2);
        }

        public static bool HasFlag512(int flags)
		{
            return HasFlag(flags, 512);
        }

        /// <summary>
        /// True exactly when the license type is ELicenseType.Activation; ValidateKeys then sets
        /// expired and fails.
        /// </summary>
        public static bool IsEvaluation(QlmLicense qlmLicense)
        {
            return qlmLicense.LicenseType == ELicenseType.Activation;
        }

        public static bool HasFlag(int flags, int flag)
        {
            return HasFlagCore(flags, flag);
        }

        public static string FormatLicenseInfo(string name, string id, int flags, string details)
        {
            return FormatLicenseInfoCore(name, id, flags, details);
        }

        #endregion

        #region Public Properties
        public bool IsInGracePeriod
        {
            get { return m_InGracePeriod; }
        }

        public bool IsLicensed
        {
            get { return m_IsLicensed; }
        }

        public int DaysLeft
        {
            get { return m_DaysLeft; }
        }

        public string Remarks
        {
            get { return m_Remarks; }
        }

        public int Flags
        {
            get { return m_Flags; }
        }

        internal QlmLicense License
        {
            get
            {
                // Created on first access with the current log file, the communication key and web
                // service URL from LicenseConstants, and keys stored in the registry. Later
                // accesses return the same object.
                if(m_License == null) {
                    m_License = new QlmLicense();
                    if(!string.IsNullOrEmpty(this.LogFile)) {
                        m_License.LogFile = this.LogFile;
                    }
                    m_License.CommunicationEncryptionKey = LicenseConstants.EncryptionKey;
                    m_License.DefaultWebServiceUrl = LicenseConstants.WebServiceUrl;
                    m_License.StoreKeysLocation = EStoreKeysTo.ERegistry;
                }
                return m_License;
            }
        }
        #endregion

        #region Static Private Methods

        private static bool HasFlagCore(int flags, int flag)
        {
            // True when the bitwise AND equals either the tested flag or the whole flags value.
            // For flags 6 and flag 4, 6 & 4 is 4, which equals the flag, so the result is true.
            // For flags 6 and flag 8 the AND is 0, which matches neither, so the result is false.
            if ((flags & flag) == flags || (flags & flag) == flag)
            {
                return true;
            }
            return false;
        }

        private static string FormatLicenseInfoCore(string name, string id, int flags, string details)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(name);
            stringBuilder.Append(ResourceStrings.EI());
            stringBuilder.Append(id);
            stringBuilder.Append(ResourceStrings.EJ());
            KeyValuePair<int, string>[] flagNames = new KeyValuePair<int, string>[]
            {
                new KeyValuePair<int, string>(2, ResourceStrings.EK()),
                new KeyValuePair<int, string>(4, ResourceStrings.Ek()),
                new KeyValuePair<int, string>(8, ResourceStrings.EL()),
                new KeyValuePair<int, string>(16, ResourceStrings.El()),
                new KeyValuePair<int, string>(32, ResourceStrings.EM()),
                new KeyValuePair<int, string>(64, ResourceStrings.Em()),
                new KeyValuePair<int, string>(128, ResourceStrings.EN()),
                new KeyValuePair<int, string>(256, ResourceStrings.En()),
                new KeyValuePair<int, string>(512, ResourceStrings.EO()),
                new KeyValuePair<int, string>(1024, ResourceStrings.Eo())
            };
            // Flag names are appended in ascending bit order for every bit that HasFlag accepts,
            // with a separator between neighbours but not before the first. For flags 6, the names
            // for 2 and 4 are written, joined by one separator.
            bool separatorNeeded = false;
            foreach (KeyValuePair<int, string> flagName in flagNames)
            {
                if (!HasFlag(flags, flagName.Key))
                {
                    continue;
                }
                if (separatorNeeded)
                {
                    stringBuilder.Append(ResourceStrings.Ej());
                }
                stringBuilder.Append(flagName.Value);
                separatorNeeded = true;
            }
            // A closing string follows the list, and then details is written on its own line,
            // ending with a newline.
            stringBuilder.Append(ResourceStrings.Bf());
            stringBuilder.AppendLine(details);
            return stringBuilder.ToString();
        }
        #endregion

        #region Internal Helpers
        /// <summary>
        /// Each helper below forwards unchanged to StringResolver or EnvironmentInfo. GetComputerId
        /// and GetComputerName supply the default machine for validation, activation and
        /// deactivation.
        /// </summary>
        internal static string ResolveString(string value)
        {
            return StringResolver.Resolve(value);
        }

        internal static Version ParseVersion(string value)
        {
            return EnvironmentInfo.GetVersion(value);
        }

        internal static string GetComputerName()
        {
            return EnvironmentInfo.GetComputerName();
        }

        internal static string GetComputerId()
        {
            return EnvironmentInfo.GetComputerId();
        }

        internal static string GetComputerKey()
        {
            return EnvironmentInfo.GetComputerKey();
        }

        internal static string GetProductKey()
        {
            return EnvironmentInfo.GetProductKey();
        }

        internal static string GetUserEmail()
        {
            return EnvironmentInfo.GetUserEmail();
        }

        internal static string GetUserFullName()
        {
            return EnvironmentInfo.GetUserFullName();
        }

        internal static string GetLogFile()
        {
            return EnvironmentInfo.GetLogFile();
        }

        internal static string GetSupportEmail()
        {
            return EnvironmentInfo.GetSupportEmail();
        }
        #endregion
    }
    #endregion
    #region LicenseException
    /// <summary>
    /// Derives from InvalidOperationException, so handlers for that type also catch it.
    /// </summary>
    [ComVisible(false)]
    public class LicenseException : InvalidOperationException
    {
        public LicenseException(string message) : base(message)
        {
            
        }
        public LicenseException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
    #endregion
}
