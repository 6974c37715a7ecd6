using System;
using System.IO;

namespace Support
{
    internal class PstAttacher
    {
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(PstAttacher));

		/// <summary>
		/// Adds the file to the current Redemption session as a store. Any error is logged and not
		/// thrown, so the caller can't tell whether it worked.
		/// </summary>
		internal void AttachPstFile(FileInfo pstFile)
		{
			try
			{
				BRAVAVO.AddinModule.CurrentInstance.RDOSession.Stores.AddPSTStore(pstFile.FullName, Redemption.rdoStoreType.olStoreDefault, Type.Missing);
			}
			catch (Exception ex)
			{
				_log.Error("AttachPstFile: the store could not be added ...", ex);
			}
		}
	}
}
