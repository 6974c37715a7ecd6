using BRAVAVO.Logic;

namespace BRAVAVO.GUI
{
    /// <summary>
    /// Operation that represents a request to refresh all OpenPGP public keys stored
    /// in the OpenPGP key server specified in <see cref="KeyServerOperation.KeyServer"/>.
    /// </summary>
    public class RefreshAllKeysOperation : KeyServerOperation
    {
        /// <summary>
        /// Null until the operation completes. It then lists the refreshed keys and the entries
        /// that could not be refreshed.
        /// </summary>
        string _report = null;

        /// <summary>
        /// After completion of the operation, the property contains a report of keys that were refreshed
        /// and entries that could not be refreshed.
        /// </summary>
        public string Report
        {
            get { return _report; }
            set { _report = value; }
        }
    }
}
