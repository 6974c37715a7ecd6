/*
 * Classes that carry the inputs and results of key server operations, either a search or a key
 * download. GetResult picks the subclass from an integer operation type and the untyped parameter.
 * The base class holds the outcome (Success, Exception) and the Host, which every operation
 * shares. Search operations add the query text and an index, and download operations add the
 * selected keys and a report.
 */
using System;
using System.Collections.Generic;
using EHKP;

namespace BRAVAVO.GUI
{
    public class KeyServerOperation
    {
        /// <summary>
        /// GetResult tests only the two download values, so OPERATION_SEARCH and any other integer
        /// both yield a search operation.
        /// </summary>
        public const int OPERATION_SEARCH = 0;
        public const int OPERATION_DWL = 1;
        public const int OPERATION_DWL_ALL = 2;

        /// <summary>
        /// Exception and Success are independent setters, and neither property checks or updates
        /// the other.
        /// </summary>
        private Exception exception;
        private bool success;
        private string host;

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Builds a DownloadKeysOperation for the download types and a SearchKeyServerOperation
        /// otherwise. param is cast with "as", so a null param or one of another type leaves
        /// KeyInfos or Ski null instead of throwing.
        /// </summary>
        public static KeyServerOperation GetResult(int opetaionType, object param)
        {
            if (opetaionType == OPERATION_DWL || opetaionType == OPERATION_DWL_ALL)
                return new DownloadKeysOperation() { KeyInfos = param as IList<SelectableServerKeyInfo> };
            return new SearchKeyServerOperation(param as ServerKeyIndex);
        }

        /// <summary>
        /// GetResult takes no host, so callers must set Host after the operation is created.
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; }   
        }
    }

    public class SearchKeyServerOperation : KeyServerOperation
    {
        private string search;
        private string[] searchTerms;
        private ServerKeyIndex ski;

        /// <summary>
        /// ski can be null when the operation comes from GetResult with a parameter that is not a
        /// ServerKeyIndex.
        /// </summary>
        public SearchKeyServerOperation(ServerKeyIndex ski)
        {
            Ski = ski;
        }

        public string Search
        {
            get { return search; }
            set { search = value; }
        }
        public string[] SearchTerms
        {
            get { return searchTerms; }
            set { searchTerms = value; }
        }

        public ServerKeyIndex Ski
        {
            get { return ski; }
            set { ski = value; }
        }
    }

    public class DownloadKeysOperation : KeyServerOperation
    {
        private IList<SelectableServerKeyInfo> keyInfos;
        /// <summary>
        /// Report stays null until someone assigns it, because the constructor leaves it unset.
        /// </summary>
        private string report;

        public DownloadKeysOperation() { }

        public IList<SelectableServerKeyInfo> KeyInfos
        {
            get { return keyInfos; }
            set { keyInfos = value; }
        }

        public string Report
        {
            get { return report; }
            set { report = value; }
        }
    }
}
