/*
 * Attaches an existing PST file to the add-in's shared Redemption session as a default-type store;
 * any exception from the attach is discarded.
 */
using BRAVAVO.Logic.PGP;
using log4net;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System;
using System.IO;
using System.Windows.Forms;

namespace BRAVAVO.Logic.Export 
{
	public class MessageStoreDecryptor
	{
		public void AttachStore(FileInfo finfSore)
		{
			try
			{
				AddinModule.CurrentInstance.RDOSession.Stores.AddPSTStore(finfSore.FullName, Redemption.rdoStoreType.olStoreDefault, Type.Missing);
			}
			catch (Exception)
			{
			}
		}
	}
}
