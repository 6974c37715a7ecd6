using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// This computer's and user's identity for the licence library.
    /// </summary>
    internal static class EnvironmentInfo
    {
        /// <summary>
        /// Missing build and revision parts become 0, so the result always has four parts.
        /// </summary>
        internal static Version GetVersion(string value)
        {
            Version version = new Version(value);
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        internal static string GetComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Sixteen hex digits from a hash of the computer name.
        /// </summary>
        internal static string GetComputerId()
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)), 0, 8).Replace("-", string.Empty);
            }
        }

        internal static string GetComputerKey()
        {
            return LicManager.PcKey;
        }

        internal static string GetProductKey()
        {
            return LicManager.SerialKey;
        }

        internal static string GetUserEmail()
        {
            return LastActivation()?.UserEmail;
        }

        internal static string GetUserFullName()
        {
            return LastActivation()?.UserFullName ?? Environment.UserName;
        }

        internal static string GetLogFile()
        {
            return Path.ChangeExtension(LicManager.ActivationInfoFile, ".log");
        }

        /// <summary>
        /// No support address is known to the licence record.
        /// </summary>
        internal static string GetSupportEmail()
        {
            return null;
        }

        private static ActivationInfoItem LastActivation()
        {
            if (!File.Exists(LicManager.ActivationInfoFile))
            {
                return null;
            }
            return ActivationInfo.LoadFromXmlString(File.ReadAllText(LicManager.ActivationInfoFile)).Items.LastOrDefault();
        }
    }
}
