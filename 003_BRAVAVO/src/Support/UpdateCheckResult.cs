/*
 * Immutable result of an update check that holds the running version, the latest published
 * version, a download URL and release notes. The fields are set only by the constructors.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using QlmLicenseLib;

namespace Support
{
    #region Classes
    //------------------------------------------------------------------------------------------------------------------
    [ComVisible(false)]
    internal class UpdateCheckResult
    {
        Version m_ExecutingVersion;
        Version m_LatestVersion;
        string m_URL;
        string m_ReleaseNotes;
        /// <summary>
        /// The one-argument form reports the running version as the latest, with an empty URL and
        /// notes, so CurrentVersion and LatestVersion compare equal.
        /// </summary>
        public UpdateCheckResult(Version execVer)
        {
            m_ExecutingVersion = execVer;
            m_LatestVersion = execVer;
            m_URL = string.Empty;
            m_ReleaseNotes = string.Empty;
        }
        /// <summary>
        /// Values are stored as given, without checks. CheckForUpdatesCore passes the current
        /// version as latestVer when the service returns an empty string, and the URL and notes may
        /// be empty.
        /// </summary>
        public UpdateCheckResult(Version execVer, Version latestVer, string url, string notes)
        {
            m_ExecutingVersion = execVer;
            m_LatestVersion = latestVer;
            m_URL = url;
            m_ReleaseNotes = notes;
        }
        /// <summary>
        /// The currently executing application version.
        /// </summary>
        public Version CurrentVersion
        {
            get { return m_ExecutingVersion; }
        }
        /// <summary>
        /// The latest published version of the application
        /// </summary>
        public Version LatestVersion
        {
            get { return m_LatestVersion; }
        }
        /// <summary>
        /// URL of where the update can be retrieved.
        /// </summary>
        public string DownloadUrl
        {
            get { return m_URL; }
        }
        /// <summary>
        /// Notes for the new release.
        /// </summary>
        public string ReleaseNotes
        {
            get { return m_ReleaseNotes; }
        }
    }
    //------------------------------------------------------------------------------------------------------------------
    #endregion

}
