using System;
using System.Windows.Forms;
using BRAVAVO.Res;
using log4net;
using Support;

namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// Asks the licence server for the latest release and tells the user about it.
    /// </summary>
    public static class Updater
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Updater));

        /// <summary>
        /// While true, a failed check is only logged.
        /// </summary>
        public static bool NoErrors { get; set; }

        /// <summary>
        /// The check at start-up: tells only of a newer release.
        /// </summary>
        public static void Run()
        {
            Check(false);
        }

        /// <summary>
        /// The user's check: tells of the latest release even when it is the running one.
        /// </summary>
        public static void CheckNow()
        {
            Check(true);
        }

        /// <summary>
        /// Asks whether to check for updates at every start and saves the answer.
        /// </summary>
        public static void Configure(IWin32Window owner)
        {
            DialogResult answer = MessageBox.Show(owner, "Check for updates at every start?", LicenseConstants.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                BRAVAVO.Options.Default.CheckForUpdatesOnStart ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2);
            BRAVAVO.Options.Default.CheckForUpdatesOnStart = answer == DialogResult.Yes;
            BRAVAVO.Options.Default.Save();
        }

        private static void Check(bool always)
        {
            try
            {
                UpdateCheckResult result = LicManager.Validator.CheckForUpdates();
                if (always || result.LatestVersion > result.CurrentVersion)
                {
                    MessageBox.Show(string.Format(Messages.msg_release_current, LicenseConstants.ProductName, result.LatestVersion) + Environment.NewLine + result.DownloadUrl, LicenseConstants.ProductName);
                }
            }
            catch (LicenseException ex)
            {
                logger.Error(ex.Message, ex);
                if (!NoErrors)
                {
                    MessageBox.Show(ex.Message, Messages.msg_err_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
