/*
 * Runs environment checks and reports the results only through the log. The first check creates,
 * appends to and deletes a text file in the store directory under local application data. The
 * other checks each add a throwaway PST store to the running Outlook session, create a folder and
 * a saved mail item in it, and remove the store again. That happens once through the Outlook
 * object model and four times through Redemption, covering inbox and sent-mail folder types with
 * and without sent fields. Each API test declares its COM references as null up front and releases
 * whichever were obtained in its finally block.
 */
using BRAVAVO.Logic.OL;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace BRAVAVO.Logic.Diagnostics 
{
	/// <summary>
	/// Provides diagnostic functions, such as testing if current outlook user has permission to write to the BRAVAVO user store folder, testing outlook App API etc.
	/// </summary>
	public class StoreDiag
	{
		static readonly ILog Log = LogManager.GetLogger(typeof(StoreDiag));

		/// <summary>
		/// Calls individual diagnostic functions.
		/// </summary>
		public void Diag()
		{
			// The directory check runs first, then the API tests, with a 1.5 second pause between
			// steps. Each test catches and logs its own exceptions, so a failing test does not
			// stop the ones after it.
			TestDirectoryWritable();
			System.Threading.Thread.Sleep(1500);
			TestOutlookAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
			System.Threading.Thread.Sleep(1500);
			// Each Redemption call puts the current ticks, the folder type and the flag into its
			// PST name, so the four calls never reuse a file name.
			TestRedemptionAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox, false);
			System.Threading.Thread.Sleep(1500);
			TestRedemptionAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail, false);
			System.Threading.Thread.Sleep(1500);
			TestRedemptionAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox, true);
			System.Threading.Thread.Sleep(1500);
			TestRedemptionAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderSentMail, true);
		}

		/// <summary>
		/// Tests OutlookAPI (plus Outlook Integration (AddIn class library) by adding a new PST file to currently logged on user's default store
		/// </summary>
		/// <param name="tempFolderType">Temporary folder type</param>
		public void TestOutlookAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders tempFolderType)
		{
			// All references start as null so the finally block can tell which COM objects were
			// actually obtained and must be released.
			Microsoft.Office.Interop.Outlook._NameSpace session = null;                 //Represents the top-level Microsoft Outlook object model
			Microsoft.Office.Interop.Outlook.Stores stores = null;
			Microsoft.Office.Interop.Outlook.Store currentStore = null;
			Microsoft.Office.Interop.Outlook.Folders stRootFolders = null;           //Collection of all the folders in one mailbox
			Microsoft.Office.Interop.Outlook.MAPIFolder storeRootFolder = null;
			Microsoft.Office.Interop.Outlook.MAPIFolder stTempFolder = null;
			Microsoft.Office.Interop.Outlook.Items folderItems = null;
			Microsoft.Office.Interop.Outlook.MailItem mailItem = null;
			try
			{
				Log.Debug("TestOutlookAPI method executing ...");
				// Gives for example "<LocalAppData><store
				// dir>DELETEME_<ticks>_olFolderInbox_OutlookAPITestStore.pst", since the enum
				// value formats as its name.
				string storePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
					BRAVAVOStoreManager.BRAVAVO_STORE_DIR + String.Format("DELETEME_{0}_{1}_OutlookAPITestStore.pst", DateTime.Now.Ticks, tempFolderType);
				Log.DebugFormat("Path for new store is {0}", storePath);

				session = AddinModule.CurrentInstance.OutlookApp.Session;
				Log.DebugFormat("NameSpace i.e. session obtained from AddIn.OutlookApp");

				Log.DebugFormat("Adding / creating store");
				// AddStoreEx creates the PST if the file is missing but returns nothing, so the
				// new store has to be found again by scanning the session's stores.
				session.AddStoreEx(storePath, Microsoft.Office.Interop.Outlook.OlStoreType.olStoreDefault);
				Log.DebugFormat("Message store created successfully. Reobtaining store by file name ...");

				//Search by store file name
				stores = session.Stores;
				Log.DebugFormat("Sores count is {0}", stores.Count);
				bool foundIt = false;
				// Outlook collections are 1-based. The match is an exact, case-sensitive
				// comparison of FilePath with the built path. If nothing matches, currentStore is
				// still null and the GetRootFolder call below throws, which the outer catch logs
				// as fatal.
				for (int i = 1; i <= stores.Count; i++)
				{
					// A store whose properties cannot be read is logged and skipped, so one broken
					// store does not end the search.
					try
					{
						Log.DebugFormat("Index {0}", i);
						currentStore = stores[i];
						Log.DebugFormat("currentStore path is {0}", currentStore.FilePath);
						if (currentStore.FilePath == storePath)
						{
							foundIt = true;
							Log.DebugFormat("Store paths matched. Setting currentStore and breaking loop.");
							break;
						}
					}
					catch (Exception ex)
					{
						Log.Error("Error opening inforamtion store.", ex);
					}
					finally 
					{
						// The finally block runs even on break. Non-matching stores are released
						// at once, and the matched one is kept for the steps below and freed in
						// the outer finally.
						if (currentStore != null && !foundIt)
						{
							Marshal.ReleaseComObject(currentStore);
							currentStore = null;
						}
					}
				}
				//Add new folder;
				Log.DebugFormat("Getting root folder.");
				storeRootFolder = currentStore.GetRootFolder();
				Log.DebugFormat("Getting root folder folders.");
				stRootFolders = storeRootFolder.Folders;
				Log.DebugFormat("Creating temp folder of type {0}", tempFolderType);
				stTempFolder = stRootFolders.Add("temp", tempFolderType);
				Log.DebugFormat("Getting folder items ...");
				folderItems = stTempFolder.Items;
				Log.DebugFormat("Adding mail item to items (creating new mail item in temp folder)");
				// Items.Add returns a generic object, so the cast to MailItem relies on olMailItem
				// producing a mail item.
				mailItem = (Microsoft.Office.Interop.Outlook.MailItem)folderItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
				Log.DebugFormat("Setting subject and body off new mail message.");
				mailItem.Subject = "Test mail item (Outlook API)";
				mailItem.Body = "Test mail item (Outlook API) body";
				Log.DebugFormat("Saving new mail message!");
				mailItem.Save();
				Log.DebugFormat("Displaying pst file diagnostics.");
				DisplayFileDiag(storePath);
				Log.DebugFormat("Removing store.");
				// RemoveStore takes the store's root folder and detaches the store from the
				// session. Nothing in this method deletes the .pst file.
				session.RemoveStore(storeRootFolder);
				Log.DebugFormat("Test TestOutlookAPI passed.");
			}
			catch (Exception ex)
			{
				Log.Fatal("Error testing Outlook API!", ex);
			}
			finally
			{
				// Releases every wrapper that was obtained, including currentStore when the search
				// matched, whether the test passed or failed.
				if (session != null)
				{
					Marshal.ReleaseComObject(session);
					session = null;
				}
				if (stores != null)
				{
					Marshal.ReleaseComObject(stores);
					stores = null;
				}
				if (currentStore != null)
				{
					Marshal.ReleaseComObject(currentStore);
					currentStore = null;
				}
				if (stRootFolders != null)
				{
					Marshal.ReleaseComObject(stRootFolders);
					stRootFolders = null;
				}
				if (storeRootFolder != null)
				{
					Marshal.ReleaseComObject(storeRootFolder);
					storeRootFolder = null;
				}
				if (stTempFolder != null)
				{
					Marshal.ReleaseComObject(stTempFolder);
					stTempFolder = null;
				}
				if (folderItems != null)
				{
					Marshal.ReleaseComObject(folderItems);
					folderItems = null;
				}
				if (mailItem != null)
				{
					Marshal.ReleaseComObject(mailItem);
					mailItem = null;
				}
			}
		}

		/// <summary>
		/// Adds new Rpst file and a new mail item, to the given folder type.
		/// </summary>
		/// <param name="tempFolderType">Temporary folder type</param>
		/// <param name="setSentFields">Whether sent fields should be null or have a value</param>
		public void TestRedemptionAPI(Microsoft.Office.Interop.Outlook.OlDefaultFolders tempFolderType, bool setSentFields)
		{
			// As in TestOutlookAPI, everything starts as null so that the finally block frees only
			// what was created.
			Microsoft.Office.Interop.Outlook.NameSpace session = null;                //Represents the top-level Microsoft Outlook object model
			Redemption.RDOSession rdoSession = null;

			Redemption.RDOFolders stRootFolders = null;        // Collection of all the folders in one mailbox
			Redemption.RDOFolder storeRootFolder = null;
			Redemption.RDOFolder stTempFolder = null;
			Redemption.RDOItems folderItems = null;
			Redemption.RDOMail mailItem = null;
			Redemption.RDOPstStore currPstStore  = null;			//On newly created store

			try
			{
				Log.Debug("TestRedemptionAPI method executing ...");
				string storePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + BRAVAVOStoreManager.BRAVAVO_STORE_DIR + 
					String.Format("DELETEME_{0}_{1}_{2}_RedemptionAPITestStore.pst", DateTime.Now.Ticks, tempFolderType, setSentFields);
				Log.DebugFormat("Path for new store is {0}", storePath);

				session = AddinModule.CurrentInstance.OutlookApp.Session;
				// The new RDOSession takes Outlook's MAPI session through MAPIOBJECT, so it works
				// on the already logged-on profile without a separate logon.
				rdoSession = Redemption.RedemptionLoader.new_RDOSession();
				rdoSession.MAPIOBJECT = session.MAPIOBJECT;

				Log.DebugFormat("NameSpace i.e. session obtained from AddIn.OutlookApp");

				Log.DebugFormat("Adding / creating store");
				// AddPSTStore returns the new store directly, so no search over the stores is
				// needed. The third argument is the store's display name.
				currPstStore = (Redemption.RDOPstStore)rdoSession.Stores.AddPSTStore(storePath, Redemption.rdoStoreType.olStoreDefault, "RedemptionAPITestBRAVAVO");
				Log.DebugFormat("Message store created successfully.");

				Log.DebugFormat("Getting root folder.");
				// IPMRootFolder is the top of the visible folder tree, so "temp" is created where
				// the user would see it.
				storeRootFolder = currPstStore.IPMRootFolder;
				Log.DebugFormat("Getting root folder folders.");
				stRootFolders = storeRootFolder.Folders;
				Log.DebugFormat("Creating temp folder of type {0}", tempFolderType);
				stTempFolder = stRootFolders.Add("temp", tempFolderType);
				Log.DebugFormat("Getting folder items ...");
				folderItems = stTempFolder.Items;
				Log.DebugFormat("Adding mail item to items (creating new mail item in temp folder)");
				mailItem = (Redemption.RDOMail)folderItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
				Log.DebugFormat("Setting subject and body off new mail message.");
				mailItem.Subject = "Test mail item (Redemption API)";
				mailItem.Body = "Test mail item (Redemption API) body";

				Log.DebugFormat("Setting sent fields: {0}", setSentFields);

				// When the flag is true, the item is marked as sent, stamped with the current
				// time, and given the session's current user as both sender and sent-on-behalf-of.
				// When it is false, the item is saved without these fields.
				if (setSentFields)
				{
					Log.DebugFormat("Setting sent fields.");
					mailItem.Sent = true;
					mailItem.SentOn = DateTime.Now;
					mailItem.Sender = rdoSession.CurrentUser;
					mailItem.SentOnBehalfOf = rdoSession.CurrentUser;
					Log.DebugFormat("Sent fields set.");
				}

				Log.DebugFormat("Saving new mail message!");
				mailItem.Save();
				Log.DebugFormat("Displaying pst file diagnostics.");
				DisplayFileDiag(storePath);
				Log.DebugFormat("Removing store.");
				// Remove detaches the store from the profile. The file stays on disk.
				currPstStore.Remove();
				Log.DebugFormat("Test TestRedemptionAPI passed.");
			}
			catch (Exception ex)
			{
				Log.Fatal("Error testing redemption API!", ex);
			}
			finally
			{
				if (session != null)
				{
					Marshal.ReleaseComObject(session);
					session = null;
				}
				if (rdoSession != null)
				{
					Marshal.ReleaseComObject(rdoSession);
					rdoSession = null;
				}
				if (stRootFolders != null)
				{
					Marshal.ReleaseComObject(stRootFolders);
					stRootFolders = null;
				}
				if (storeRootFolder != null)
				{
					Marshal.ReleaseComObject(storeRootFolder);
					storeRootFolder = null;
				}
				if (stTempFolder != null)
				{
					Marshal.ReleaseComObject(stTempFolder);
					stTempFolder = null;
				}
				if (folderItems != null)
				{
					Marshal.ReleaseComObject(folderItems);
					folderItems = null;
				}
				if (mailItem != null)
				{
					Marshal.ReleaseComObject(mailItem);
					mailItem = null;
				}
				if (currPstStore != null)
				{
					Marshal.ReleaseComObject(currPstStore);
					currPstStore = null;
				}
			}
		}

		/// <summary>
		/// Tests if BRAVAVO user store directory is writables, by writing, modifying and deleting a txt file in the given directory.
		/// </summary>
		public void TestDirectoryWritable()
		{
			Log.Debug("TestDirectoryWritable method executing ...");
			// BRAVAVO_STORE_DIR is appended directly after the application data folder, so it must
			// start and end with a path separator.
			string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + BRAVAVOStoreManager.BRAVAVO_STORE_DIR + "dummy.txt";
			// Any failure to create, append or delete the file lands in the catch, which logs it
			// and looks up the directory's access rule for the current account.
			try
			{
				Log.DebugFormat("Testing if directory {0} is writable by writing file {1} ", Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
				// FileMode.Create truncates a leftover dummy.txt. FileShare.None makes the open
				// fail if another handle has the file.
				using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					// The sentence is 44 ASCII bytes, so the file holds 44 bytes after this block.
					byte[] info = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog.");
					fs.Write(info, 0, info.Count());
					fs.Flush();
					fs.Close();
				}
				Log.DebugFormat("File {0} created and modified successfully.", Path.GetFileName(filePath));
				Log.DebugFormat("Displaying file diagnostics.");
				DisplayFileDiag(filePath);

				// Five reopen-and-append cycles, for i from 0 to 4. Each adds "...dog i." of 46
				// bytes, so the file reaches 44 + 5 × 46 = 274 bytes before it is deleted.
				for (int i = 0; i < 5; i++)
				{
					Log.DebugFormat("Opening same file to append data {0}.", i);
					using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None))
					{
						byte[] info = Encoding.ASCII.GetBytes(string.Format("The quick brown fox jumps over the lazy dog {0}.", i));
						fs.Write(info, 0, info.Count());
						fs.Flush();
						fs.Close();
					}
					Log.DebugFormat("Data append success!");
				}
				Log.DebugFormat("Deleting txt.");
				File.Delete(filePath);
			}
			catch (Exception ex)
			{
				Log.Fatal("Error!!! Checking directory permissions ...", ex);
				// GetDirectoryPermissions returns the first access rule naming the current Windows
				// account, or null if there is none.
				FileSystemAccessRule rule = GetDirectoryPermissions(WindowsIdentity.GetCurrent().Name, Path.GetDirectoryName(filePath));
			}
			finally
			{
				try
				{
					// Cleanup of a leftover file swallows its own errors, so a failure here cannot
					// replace the exception already logged.
					if (File.Exists(filePath))
						File.Delete(filePath);
				}
				catch { }
			}
		}

		/// <summary>
		/// Displays file diagnostics, such as existence and size
		/// </summary>
		/// <param name="filePath">Path to file to obtain diagnostics for</param>
		private void DisplayFileDiag(string filePath)
		{
			// FileInfo.Length throws for a missing file, so the size is read only after Exists is
			// checked.
			FileInfo finf = new FileInfo(filePath);
			string userName = WindowsIdentity.GetCurrent().Name;
			if (finf.Exists)
			{
				Log.DebugFormat("File exists. File name is {0}; size is {1} bytes. Trying to get file permissions.", finf.Name, finf.Length);
			}
			else
			{
				Log.DebugFormat("File {0} does not exist.", filePath);
			}
		}

		/// <summary>
		/// Query for current user rights and deny/allow for given directory.
		/// </summary>
		/// <param name="user">user name</param>
		/// <param name="folderPath">directory</param>
		/// <returns></returns>
		public FileSystemAccessRule GetDirectoryPermissions(string user, string folderPath)
		{
			// Returns null both for a missing directory and when no rule matches.
			if (!Directory.Exists(folderPath))
				return null;

			string userName = user;
			DirectoryInfo dInfo = new DirectoryInfo(folderPath);
			DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.Access);
			// GetAccessRules includes explicit and inherited rules and translates identities to
			// account names. The comparison ignores case, and the first match in enumeration order
			// is returned, whether it allows or denies.
			foreach (FileSystemAccessRule rule in dSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
			{
				if (string.Equals(rule.IdentityReference.Value, userName, StringComparison.OrdinalIgnoreCase))
				{
					return rule;
				}
			}
			return null;
		}
		/// <summary>
		/// Works like GetDirectoryPermissions but on a single file's access rules. It returns null
		/// for a missing file or when no rule names the user.
		/// </summary>
		public FileSystemAccessRule GetFilePermissions(string user, string domainName, string filePath)
		{
			if (!File.Exists(filePath))
				return null;

			string userName = user;
			FileInfo fInfo = new FileInfo(filePath);
			FileSecurity fSecurity = fInfo.GetAccessControl(AccessControlSections.Access);
			foreach (FileSystemAccessRule rule in fSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
			{
				if (string.Equals(rule.IdentityReference.Value, userName, StringComparison.OrdinalIgnoreCase))
				{
					return rule;
				}
			}
			return null;
		}

		/// <summary>
		/// Test helper. Goes through the object and its public properties and reports their values.
		/// </summary>
		/// <param name="o">Object to dump</param>
		/// <returns>A string dump of the object</returns>
		public static string DumpObjectSafe(Object o)
		{
			// A null argument is logged and its message returned as the dump text, instead of
			// throwing.
			if (o == null)
			{
				string msg = "Object passed is null.";
				Log.Fatal(msg);
				return msg;
			}

			StringBuilder sb = new StringBuilder();
			try
			{
				Type type = o.GetType();
				// No separator follows "Type", so the output starts as "TypeSystem.String; " and
				// then "Name: value; " pairs, in the order reflection returns them.
				sb.Append("Type" + type.FullName);
				sb.Append("; ");
				foreach (PropertyInfo info in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
				{
					// Getting an indexed property with null index arguments throws, as does any
					// failing getter. The catch then stops the loop, and the text gathered so far
					// is still returned.
					Object value = info.GetValue(o, null);
					sb.Append(info.Name);
					sb.Append(": ");
					sb.Append(value);
					sb.Append("; ");
				}
			}
			catch (Exception ex)
			{
				Log.Error("Error while dumping object", ex);
			}
			return sb.ToString();
		}
	}
}
