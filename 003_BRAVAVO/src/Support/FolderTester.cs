/*
 * Diagnoses whether the add-in can write files and attach, fill and detach temporary PST stores
 * under the local application-data folder, logging each step through log4net. RunAllChecks runs a
 * file-write test, one store check through the Outlook object model and four through Redemption,
 * pausing between them. Each store check builds a uniquely named PST path, attaches it to the
 * running Outlook session, adds a folder holding one saved mail item, logs the file size and
 * detaches the store, releasing its COM references in a finally block. The remaining helpers look
 * up a user's access rule on a directory or file, or render an object's public properties as text.
 */
using OlDefaultFolders = Microsoft.Office.Interop.Outlook.OlDefaultFolders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.Security.AccessControl;
using System.Reflection;

namespace Support
{
    internal class FolderTester
    {
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FolderTester));

		/// <summary>
		/// Runs the file-write test first, then the Outlook object model store check, then the
		/// Redemption ones. Each check catches and logs its own exceptions, so one failing check
		/// normally leaves the later ones to run.
		/// </summary>
		internal void RunAllChecks()
		{
			this.TestTempFileWrite();
			// (int)(1.5 * 1000) is a 1500 ms pause that blocks the calling thread between checks.
			System.Threading.Thread.Sleep((int)(1.5 * 1000));

			this.CreatePstFolderWithMail(OlDefaultFolders.olFolderInbox);
			System.Threading.Thread.Sleep((int)(1.5 * 1000));

			this.CreateRedemptionMail(OlDefaultFolders.olFolderInbox, false);
			System.Threading.Thread.Sleep((int)(1.5 * 1000));

			this.CreateRedemptionMail(OlDefaultFolders.olFolderSentMail, false);
			System.Threading.Thread.Sleep((int)(1.5 * 1000));

			this.CreateRedemptionMail(OlDefaultFolders.olFolderInbox, true);
			System.Threading.Thread.Sleep((int)(1.5 * 1000));

			this.CreateRedemptionMail(OlDefaultFolders.olFolderSentMail, true);
		}

		/// <summary>
		/// Creates a temporary PST, attaches it with AddStoreEx, finds the new store again by its
		/// file path, adds a folder of the given default-folder type holding one saved mail item,
		/// logs the file's size and detaches the store. Failures are logged, not rethrown.
		/// </summary>
		internal void CreatePstFolderWithMail(OlDefaultFolders folderToAdd)
		{
			_log.Debug("CreateOutlookMailSentMail: called");

			Microsoft.Office.Interop.Outlook._NameSpace session = null;
			Microsoft.Office.Interop.Outlook.Stores stores = null;
			Microsoft.Office.Interop.Outlook.Store store = null;
			Microsoft.Office.Interop.Outlook.Folders storeRootFolders = null;
			Microsoft.Office.Interop.Outlook.MAPIFolder storeRootFolder = null;
			Microsoft.Office.Interop.Outlook.MAPIFolder storeNewArtificialFolder = null;
			Microsoft.Office.Interop.Outlook.Items storeArtificalFolderItems = null;
			Microsoft.Office.Interop.Outlook.MailItem storeArtificalFolderItem = null;
			// Set once the store is attached and cleared just before removal, so the catch only
			// detaches a store that is still attached.
			bool storeAdded = false;
			try
			{
				// No separator is inserted between the parts, so dataSubfolder has to supply them.
				// Ticks and the enum name make the file unique per call, e.g.
				// Diagnostics-Temp-{ticks}-olFolderInbox.pst.
				string addMSGPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + OutlookStoreHelper.dataSubfolder + string.Format("Diagnostics-Temp-{0}-{1}.pst", System.DateTime.Now.Ticks, folderToAdd);
				_log.DebugFormat("CreateTempMail: PST path {0} ...", addMSGPath);
				
				// Note that PST path must not be identical to the current user data, or else testing will fail!

				session = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.Session;
				_log.DebugFormat("CreateOutlookMailMoney: Outlook Session retrieved ...");

				_log.DebugFormat("AddingOutlookStore: called ...");
				session.AddStoreEx(addMSGPath, Microsoft.Office.Interop.Outlook.OlStoreType.olStoreDefault);
				storeAdded = true;
				_log.DebugFormat("AddingOutlookStores: store added ...");

				stores = session.Stores;
				_log.DebugFormat("openArtificialStoreGetCount: Stores count: {0}", stores.Count);

				bool found = false;
				// Outlook collections are indexed from 1, so the loop runs 1..Count; the new store
				// is matched by an exact, case-sensitive comparison of its FilePath with the path
				// passed to AddStoreEx.
				for (int iStore = 1; iStore <= stores.Count; iStore++)
				{
					try
					{
						_log.DebugFormat("openArtificialStoreGetStore: store: {0} ...", iStore);
						store = stores[iStore];
						_log.DebugFormat("openArtificialStoreGetStore: store file path: {0} ...", store.FilePath);
						if (store.FilePath == addMSGPath)
						{
							found = true;
							_log.DebugFormat("openArtificialStoreGetStore: store found ...");
							break;
						}
					}
					catch (Exception ex)
					{
						_log.Error("AddStore: exception occured ...", ex);
					}
					finally
					{
						// Each non-matching store is released at once; the matching one stays in
						// store for the root-folder call below and is released in the outer
						// finally.
						if ((store != null) && (found == false))
						{
							Marshal.ReleaseComObject(store);
							store = null;
						}
					}
				}

				_log.DebugFormat("openArtificialStore: GetRootFolder: called ...");
				// When no path matched, store is null here, the call throws and control goes to
				// the catch.
				storeRootFolder = store.GetRootFolder();
				_log.DebugFormat("openArtificialStore: storeRootFolder: got ...");
				storeRootFolders = storeRootFolder.Folders;
				_log.DebugFormat("openArtificialStore: storeRootFolders: got for folder {0} ...", folderToAdd);
				// The second argument gives the new folder the item type of that default folder;
				// both Inbox and Sent Mail yield a mail folder.
				storeNewArtificialFolder = storeRootFolders.Add("BRAVAVO-ArtificialMailFolder", folderToAdd);
				_log.DebugFormat("openArtificialStore: storeNewArtificialFolder: added ...");
				storeArtificalFolderItems = storeNewArtificialFolder.Items;
				_log.DebugFormat("openArtificialStore: storeArtificalFolderItems: got ...");
				storeArtificalFolderItem = (Microsoft.Office.Interop.Outlook.MailItem)storeArtificalFolderItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
				_log.DebugFormat("openArtificialFolder: storeArtificalFolderItem created ...");
                storeArtificalFolderItem.Subject = "An O365 Test Subject";
                storeArtificalFolderItem.Body = @"Another test body with the word <money>.";
				_log.DebugFormat("openArtificialStoreMailItem: body and subject added ...");
				storeArtificalFolderItem.Save();
				_log.DebugFormat("openArtificialStoreMailItem: saved ...");

				DebugPrintAccessForStorePST(addMSGPath);
				_log.DebugFormat("CreateTempMail: removing store ...");
				// Cleared before RemoveStore, so a throw from RemoveStore is not followed by a
				// second removal in the catch.
				storeAdded = false;
				// RemoveStore identifies the store by its root folder, which is why that folder is
				// kept until now.
				session.RemoveStore(storeRootFolder);
				_log.DebugFormat("CreateTempMail: removed ...");
			}
			catch (Exception ex)
			{
				// The exception is logged as Fatal and not rethrown, so RunAllChecks goes on with
				// the next check.
				_log.Fatal("CreateOutlookMailSentMail: Error creating Outlook items ...", ex);
				// A store added before the failure is removed too, so it does not stay in the profile.
				if (storeAdded && storeRootFolder != null)
				{
					session.RemoveStore(storeRootFolder);
				}
			}
			finally
			{
				// Releases every COM reference still held; a reference is null if the try failed
				// before obtaining it, and is then skipped.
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

				if (store != null)
				{
					Marshal.ReleaseComObject(store);
					store = null;
				}

				if (storeRootFolders != null)
				{
					Marshal.ReleaseComObject(storeRootFolders);
					storeRootFolders = null;
				}

				if (storeRootFolder != null)
				{
					Marshal.ReleaseComObject(storeRootFolder);
					storeRootFolder = null;
				}

				if (storeNewArtificialFolder != null)
				{
					Marshal.ReleaseComObject(storeNewArtificialFolder);
					storeNewArtificialFolder = null;
				}

				if (storeArtificalFolderItems != null)
				{
					Marshal.ReleaseComObject(storeArtificalFolderItems);
					storeArtificalFolderItems = null;
				}

				if (storeArtificalFolderItem != null)
				{
					Marshal.ReleaseComObject(storeArtificalFolderItem);
					storeArtificalFolderItem = null;
				}
			}
		}

		/// <summary>
		/// Does the same as CreatePstFolderWithMail through Redemption: AddPSTStore returns the new
		/// store directly, so no search is needed, and when sentOnBehalfOf is true the item is
		/// marked as already sent before saving.
		/// </summary>
		internal void CreateRedemptionMail(OlDefaultFolders folderToAdd, bool sentOnBehalfOf)
		{
			_log.Debug("CreateOutlookMailMoney: called");

			Microsoft.Office.Interop.Outlook._NameSpace session1 = null;
			Redemption.RDOSession session2 = null;
			Redemption.RDOFolders storeRootFolders = null;
			Redemption.RDOFolder storeRootFolder = null;
			Redemption.RDOFolder storeNewArtificialFolder = null;
			Redemption.RDOItems storeArtificalFolderItems = null;
			Redemption.RDOMail storeArtificalFolderItem = null;
			Redemption.RDOPstStore rdoPSTStore = null;
			bool storeAdded = false;
			
			try
			{
				// The bool is formatted as True or False, e.g.
				// Diagnostics-Temp-{ticks}-olFolderSentMail-True.pst, so the four calls in
				// RunAllChecks get distinct names.
				string addMSGPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + OutlookStoreHelper.dataSubfolder + string.Format("Diagnostics-Temp-{0}-{1}-{2}.pst", System.DateTime.Now.Ticks, folderToAdd, sentOnBehalfOf);
				_log.DebugFormat("CreateTempMail: PST path {0} ...", addMSGPath);
				// Note that PST path must not be identical to the current user data, or else testing will fail!

				session1 = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.Session;

				session2 = Redemption.RedemptionLoader.new_RDOSession();
				// Handing Outlook's MAPI session to the new RDOSession makes Redemption work in
				// the same logged-on profile, so the store it adds is part of that profile.
				session2.MAPIOBJECT = session1.MAPIOBJECT;
				_log.DebugFormat("CreateOutlookMailMoney: Outlook Session retrieved ...");

				_log.DebugFormat("AddingOutlookStore: called ...");
				rdoPSTStore = session2.Stores.AddPSTStore(addMSGPath, Redemption.rdoStoreType.olStoreDefault, "Diagnostics Store");
				storeAdded = true;
				_log.DebugFormat("AddingOutlookStores: store added ...");

				_log.DebugFormat("openArtificialStore: GetRootFolder: called ...");
				storeRootFolder = rdoPSTStore.IPMRootFolder;
				_log.DebugFormat("openArtificialStore: storeRootFolder: got ...");
				storeRootFolders = storeRootFolder.Folders;
				_log.DebugFormat("openArtificialStore: storeRootFolders: got for folder {0} ...", folderToAdd);
				storeNewArtificialFolder = storeRootFolders.Add("BRAVAVO-ArtificialMailFolder", folderToAdd);
				_log.DebugFormat("openArtificialStore: storeNewArtificialFolder: added ...");
				storeArtificalFolderItems = storeNewArtificialFolder.Items;
				_log.DebugFormat("openArtificialStore: storeArtificalFolderItems: got ...");
				storeArtificalFolderItem = storeArtificalFolderItems.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
				_log.DebugFormat("openArtificialFolder: storeArtificalFolderItem created ...");
                storeArtificalFolderItem.Subject = "An O365 Test Subject";
                storeArtificalFolderItem.Body = @"Another test body with the word <money>.";
				_log.DebugFormat("openArtificialStoreMailItem: body and subject added, sentOnBehalfOf {0} ...", sentOnBehalfOf);

				// Marks the item as sent at the current time, with the current user as both sender
				// and sent-on-behalf-of, so it is saved as a sent message rather than a draft.
				if (sentOnBehalfOf == true)
				{
					_log.DebugFormat("openArtificialStoreMailItem: setting item to be sent ...");
					storeArtificalFolderItem.Sent = true;
					storeArtificalFolderItem.SentOn = System.DateTime.Now;
					storeArtificalFolderItem.Sender = session2.CurrentUser;
					storeArtificalFolderItem.SentOnBehalfOf = session2.CurrentUser;
					_log.DebugFormat("openArtificialStoreMailItem: ... item set to be sent");
				}

				_log.DebugFormat("openArtificialStoreMailItem: body and subject added ...");
				storeArtificalFolderItem.Save();
				_log.DebugFormat("openArtificialStoreMailItem: saved ...");

				DebugPrintAccessForStorePST(addMSGPath);

				_log.DebugFormat("CreateTempMail: removing store ...");
				// Cleared before Remove for the same reason as in CreatePstFolderWithMail: a
				// failing Remove is not repeated in the catch.
				storeAdded = false;
				rdoPSTStore.Remove();
				_log.DebugFormat("CreateTempMail: removed ...");
			}
			catch (Exception ex)
			{
				_log.Fatal("CreateOutlookMailMoney: Error creating Outlook items ...", ex);
				// A store added before the failure is removed too, so it does not stay in the profile.
				if (storeAdded)
				{
					rdoPSTStore.Remove();
				}
			}
			finally
			{
				if (session1 != null)
				{
					Marshal.ReleaseComObject(session1);
					session1 = null;
				}

				if (session2 != null)
				{
					Marshal.ReleaseComObject(session2);
					session2 = null;
				}

				if (storeRootFolders != null)
				{
					Marshal.ReleaseComObject(storeRootFolders);
					storeRootFolders = null;
				}

				if (storeRootFolder != null)
				{
					Marshal.ReleaseComObject(storeRootFolder);
					storeRootFolder = null;
				}

				if (storeNewArtificialFolder != null)
				{
					Marshal.ReleaseComObject(storeNewArtificialFolder);
					storeNewArtificialFolder = null;
				}

				if (storeArtificalFolderItems != null)
				{
					Marshal.ReleaseComObject(storeArtificalFolderItems);
					storeArtificalFolderItems = null;
				}

				if (storeArtificalFolderItem != null)
				{
					Marshal.ReleaseComObject(storeArtificalFolderItem);
					storeArtificalFolderItem = null;
				}

				if (rdoPSTStore != null)
				{
					Marshal.ReleaseComObject(rdoPSTStore);
					rdoPSTStore = null;
				}
			}
		}

		/// <summary>
		/// Checks that files can be created, appended to and deleted in the PST data folder,
		/// logging each step; on failure it looks up the current user's access rule on that
		/// directory.
		/// </summary>
		internal void TestTempFileWrite()
		{
			_log.Debug("DebugOutlookAccessSpecialFolder: called");
			// Unlike the store checks this name is fixed, so FileMode.Create truncates a file left
			// from an earlier run.
			string addMSGPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + OutlookStoreHelper.dataSubfolder + "Diagnostics.pst";
			try
			{
				_log.DebugFormat("DebugOutlookAccessSpecialFolder: creating file in directory {0} with name {1} ...", Path.GetDirectoryName(addMSGPath), Path.GetFileName(addMSGPath));
				using (FileStream stream = new FileStream(addMSGPath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					byte[] info = System.Text.Encoding.ASCII.GetBytes(@"Zeichenette");
					stream.Write(info, 0, info.Count());
					stream.Flush();
					stream.Close();
				}

				_log.DebugFormat("DebugOutlookAccessSpecialFolderAccessRights: write mail item from mail item using file name {0} ...", Path.GetFileName(addMSGPath));
				_log.DebugFormat("DebugOutlookAccessSpecialFolderAccessRights: called ...");
				this.DebugPrintAccessForStorePST(addMSGPath);


				// Reopens the file five times (i = 0..4) in append mode, each write adding the
				// text with its index.
				for (int i = 0; i < 5; i++)
				{
					_log.DebugFormat("DebugOutlookAccessSpecialFolder: Writing file for the ... {0} th time ...", i);
					using (FileStream stream = new FileStream(addMSGPath, FileMode.Append, FileAccess.Write, FileShare.None))
					{
						byte[] info = System.Text.Encoding.ASCII.GetBytes(String.Format(@"Zeichenette-{0}", i));
						stream.Write(info, 0, info.Count());
						stream.Flush();
						stream.Close();
					}
					_log.DebugFormat("DebugOutlookAccessSpecialFolder: ... file for the time written ...");
				}

				_log.DebugFormat("DebugOutlookAccessSpecialFolder: deleting file ...");
				File.Delete(addMSGPath);
			}
			catch (Exception ex)
			{
				_log.Fatal("DebugOutlookAccessSpecialFolder: Exception occured while trying to create file with memory stream ...", ex);
				this.GetDirectoryAccessRule(WindowsIdentity.GetCurrent().Name, Path.GetDirectoryName(addMSGPath));
			}
			finally
			{
				// Removes the file if a step after its creation failed; after the delete in the
				// try it no longer exists and nothing happens.
				if (File.Exists(addMSGPath))
				{
					File.Delete(addMSGPath);
				}
			}
		}

		/// <summary>
		/// Returns the first access rule on the directory whose account name matches debugUserName,
		/// or null when the directory is missing or nothing matches.
		/// </summary>
		internal FileSystemAccessRule GetDirectoryAccessRule(string debugUserName, string debugAcctDir)
		{
			if (!Directory.Exists(debugAcctDir))
			{
				return null;
			}
			string userName = debugUserName;
			foreach (FileSystemAccessRule rule in Directory.GetAccessControl(debugAcctDir, AccessControlSections.Access).GetAccessRules(true, true, typeof(NTAccount)))
			{
				if (string.Equals(rule.IdentityReference.Value, userName, StringComparison.OrdinalIgnoreCase))
				{
					return rule;
				}
			}

			return null;
		}

		/// <summary>
		/// Same lookup as GetDirectoryAccessRule, applied to the file's rules; null when the file
		/// is missing or no rule names the user.
		/// </summary>
		internal FileSystemAccessRule GetFileAccessRule(string debugUserName, string debugAcctDir, string debugAcctFile)
		{
			if (!File.Exists(debugAcctFile))
			{
				return null;
			}
			string userName = debugUserName;
			foreach (FileSystemAccessRule rule in File.GetAccessControl(debugAcctFile, AccessControlSections.Access).GetAccessRules(true, true, typeof(NTAccount)))
			{
				if (string.Equals(rule.IdentityReference.Value, userName, StringComparison.OrdinalIgnoreCase))
				{
					return rule;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the type name and each public instance property as name:value lines; for null it
		/// logs and returns a fixed message instead of throwing.
		/// </summary>
		internal static String DescribeObject(object myObject)
		{
			if (myObject == null)
			{
				string data = @"myObject null";
				_log.Fatal(data);
				return data;
			}

			StringBuilder message = new StringBuilder();
			try
			{
				System.Type typ = myObject.GetType();
				message.Append(@"Object Name: " + typ.FullName);
				message.Append(@"\r\n");
				foreach (PropertyInfo prop in typ.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
				{
					// A getter that throws, or an indexed property, raises here; the catch ends
					// the loop and the text gathered so far is returned.
					object propValue = prop.GetValue(myObject);
					message.Append(prop.Name);
					message.Append(@":");
					message.Append(propValue);
					message.Append(@"\r\n");
				}
			}
			catch (Exception ex)
			{
				_log.Error("DebugFullPropertiesOfObject: error getting obj ...", ex);
			}
			return message.ToString();
		}


		/// <summary>
		/// Only logs whether the file exists and, if so, its name and length in bytes.
		/// </summary>
		private void DebugPrintAccessForStorePST(string debugAcctFile)
		{
			string userName = WindowsIdentity.GetCurrent().Name;

			FileInfo info = new FileInfo(debugAcctFile);
			if (info.Exists == true)
			{
				_log.DebugFormat("DebugPrintAccessForStorePST: PST file {0} exists, file size {1} ...", info.Name, info.Length);
			}
			else
			{
				_log.DebugFormat("DebugPrintAccessForStorePST: PST file {0} does not exist ...", debugAcctFile);
				return;
			}
		}

	}
}
