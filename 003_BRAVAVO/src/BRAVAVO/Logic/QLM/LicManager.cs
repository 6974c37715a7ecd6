using System;
using System.IO;
using BRAVAVO.Res;
using Support;

namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// The licence state that the add-in and the desktop app read, worked out by LicenseValidator
    /// from the stored keys, and the licence page's actions.
    /// </summary>
    public static class LicManager
    {
        internal static readonly string ActivationInfoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRAVAVO.activations.xml");
        private static LicenseValidator m_Validator;

        internal static LicenseValidator Validator
        {
            get
            {
                if (m_Validator == null)
                {
                    try
                    {
                        m_Validator = new LicenseValidator(ActivationInfoFile, EnvironmentInfo.GetLogFile());
                    }
                    catch (Exception ex)
                    {
                        throw new EnvironmentException(ex);
                    }
                }
                return m_Validator;
            }
        }

        /// <summary>
        /// Validates the stored keys on every read; without keys, or with keys that do not
        /// validate, the licence is Missing.
        /// </summary>
        public static LicType License
        {
            get
            {
                bool expired = false;
                if (Validator.TryValidate(SerialKey, PcKey, ref expired))
                {
                    return Validator.IsInGracePeriod ? LicType.Subscription : LicType.NoLicense;
                }
                return expired || Validator.IsInGracePeriod ? LicType.Expired : LicType.Missing;
            }
        }

        public static int DaysLeft
        {
            get { return License == LicType.Subscription ? Validator.DaysLeft : 0; }
        }

        /// <summary>
        /// True while a valid licence is in force.
        /// </summary>
        public static bool VaultEnabled
        {
            get
            {
                LicType license = License;
                return license == LicType.NoLicense || license == LicType.Subscription;
            }
        }

        public static bool ManualLicenseActivation { get; set; }

        public static string PcId
        {
            get { return LicenseValidator.GetComputerId(); }
        }

        public static string SerialKey
        {
            get { return ReadKey(false); }
        }

        public static string PcKey
        {
            get { return ReadKey(true); }
        }

        private static string ReadKey(bool computerKey)
        {
            string activationKey = null;
            string pcKey = null;
            Validator.ReadKeys2(ref activationKey, ref pcKey);
            return computerKey ? pcKey : activationKey;
        }

        /// <summary>
        /// Online activation: the server's refusal is thrown with its message; an accepted key is
        /// then validated with the computer key the server returned, which stores both.
        /// </summary>
        public static bool Activate(string key)
        {
            ActivationResult result = Validator.ActivateLicense2(key);
            if (!result.Success)
            {
                throw new ActivateLicenseException(string.Format(Messages.LV_Err_ActivateLicenseFailedBecauseFormat, result.Message));
            }
            return Activate(key, result.LicenseInfo.ComputerKey);
        }

        /// <summary>
        /// Manual activation: validates the key with the computer key typed in, and stores both if
        /// they validate.
        /// </summary>
        public static bool Activate(string key, string pcKey)
        {
            bool expired = false;
            return Validator.TryValidate(key, pcKey, ref expired);
        }

        /// <summary>
        /// Releases the recorded activations, if any, and deletes the stored keys.
        /// </summary>
        public static bool Remove(out string message)
        {
            message = string.Empty;
            if (File.Exists(ActivationInfoFile))
            {
                Validator.ReleaseLicenses(out message);
            }
            return Validator.ClearKeys();
        }

        /// <summary>
        /// Releases the stored key's activation on this computer; on success the blank key is stored.
        /// </summary>
        public static bool Deactivate(out string message)
        {
            return Validator.DeactivateComputer(LicenseValidator.NormalizeKey(SerialKey), out message);
        }

        public static void Cleanup()
        {
            m_Validator = null;
        }
    }
}
