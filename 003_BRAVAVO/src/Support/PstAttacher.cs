using System;
using System.IO;

namespace Support
{
    internal class PstAttacher
    {
		/// <summary>
		/// Adds the file to the current Redemption session as a store. Any error is swallowed, so
		/// the caller can't tell whether it worked.
		/// </summary>
		internal void AttachPstFile(FileInfo pstFile)
		{
			try
			{
				BRAVAVO.AddinModule.CurrentInstance.RDOSession.Stores.AddPSTStore(pstFile.FullName, Redemption.rdoStoreType.olStoreDefault, Type.Missing);
			}
			catch (Exception)
			{
			}
		}
	}
}
