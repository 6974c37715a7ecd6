using System.Windows.Forms;
using System.Runtime.InteropServices;
using QlmLicenseLib;

namespace Support
{
    //------------------------------------------------------------------------------------------------------------------
    [ComVisible(false)]
    internal class ActivationResult
    {
        string m_UserString;
        string m_ServerResultsXMLSring;
        string m_ErrorMessage;
        ILicenseInfo m_LicenseInfo;
        bool m_Success;

        public ActivationResult(string userString, string serverResultsXMLSring, string errorMessage, ILicenseInfo licenseInfo, bool success)
        {
            m_UserString = userString;
            m_ServerResultsXMLSring = serverResultsXMLSring;
            m_ErrorMessage = errorMessage;
            m_LicenseInfo = licenseInfo;
            m_Success = success;
        }

        /// <summary>
        /// Activate license credentials, can be Username or Activation key.
        /// </summary>
        public string ActivationKey
        {
            get { return m_UserString; }
        }
        /// <summary>
        /// Raw XML as return from the webserver.
        /// </summary>
        public string Response
        {
            get { return m_ServerResultsXMLSring; }
        }

        /// <summary>
        /// Error message if any.
        /// </summary>
        public string Message
        {
            get { return m_ErrorMessage; }
        }
        /// <summary>
        /// License information returned by the server.
        /// </summary>
        public ILicenseInfo LicenseInfo
        {
            get { return m_LicenseInfo; }
        }
        /// <summary>
        /// Set to true on successful execution.
        /// </summary>
        public bool Success
        {
            get { return m_Success; }
        }
    }
    //------------------------------------------------------------------------------------------------------------------
}
