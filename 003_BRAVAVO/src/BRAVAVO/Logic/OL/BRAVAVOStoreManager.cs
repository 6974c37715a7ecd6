/*
 * Finds or creates a named top-level folder inside a dedicated PST store in the Outlook profile
 * and returns its entry ID, and deletes the items in the store's "temp" folder. The PST path comes
 * from the registry when set, otherwise from the public static fields. GetBRAVAVOStoreFolder asks
 * getBRAVAVOPstStoreId, through the Outlook object model, whether a store with that exact file
 * path is already loaded. If none is, it adds the PST through the Redemption session, then scans
 * or extends the IPM root's subfolders. EmptyBravavoFolder reuses that lookup to open the folder,
 * and each method releases the COM wrappers it holds in finally blocks.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System;
using log4net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace BRAVAVO.Logic.OL
{
    public class BRAVAVOStoreManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BRAVAVOStoreManager));

        /// <summary>
        /// The fields are public and writable, so changing them moves the store. The default path
        /// is &lt;LocalApplicationData&gt;\Microsoft\Outlook\bravavoStore.pst.
        /// </summary>
        public static string BRAVAVO_FOLDER_NAME = "bravavo";
        public static string BRAVAVO_STORE_FILE_NAME = "bravavoStore.pst";
        public static string BRAVAVO_STORE_DIR = "\\Microsoft\\Outlook\\";

        /// <summary>
        /// Returns the EntryID of the IPM-root subfolder whose Name equals folderName exactly, and
        /// creates that subfolder when it is absent; EmptyBravavoFolder passes this ID to
        /// RDOSession.GetFolderFromID.
        /// </summary>
        public static string GetBRAVAVOStoreFolder(string folderName)
        {
            string customLocation = RegistryHelper.GetRegistryPstLocation();
            // getBRAVAVOPstStoreId builds the same path, and the two must match; otherwise the
            // lookup never finds the loaded store and AddPSTStore runs on every call.
            string location = string.IsNullOrEmpty(customLocation)
                ? (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + BRAVAVO_STORE_DIR + BRAVAVO_STORE_FILE_NAME)
                : customLocation;


            Microsoft.Office.Interop.Outlook._NameSpace session = null;
            string folderId = null;

            Redemption.RDOFolder rootFolder = null;
            Redemption.RDOFolders rootFolders = null;
            Redemption.RDOFolder2 rdoFolder2 = null;
            Redemption.RDOFolder createdFolder = null;

            Redemption.RDOStore rdoStore = null;
            Redemption.RDOSession rdoSession = null;
            try
            {
                rdoSession = AddinModule.CurrentInstance.RDOSession;
                session = AddinModule.CurrentInstance.OutlookApp.Session;

                // A null ID means no loaded store has this file path, so the PST is added to the
                // profile; otherwise the loaded store is reopened by its ID rather than added a
                // second time.
                string storeId = getBRAVAVOPstStoreId(session);
                
                if (storeId == null)
                {
                    rdoStore = (Redemption.RDOStore)rdoSession.Stores.AddPSTStore(location);
                }
                else
                {
                    rdoStore = rdoSession.GetStoreFromID(storeId);
                }

                rootFolder = rdoStore.IPMRootFolder;
                rootFolders = rootFolder.Folders;
               
                // With no subfolders the search is skipped and the folder is created directly in
                // the else branch.
                if (rootFolders.Count > 0)
                {
                    bool folderFound = false;

                    // Redemption collections are 1-based. The loop does not stop at a match, so if
                    // several folders share the name, the last one's EntryID is kept; each wrapper
                    // is released at once so only one is held at a time.
                    for (int i = 1; i <= rootFolders.Count; i++)
                    {
                        rdoFolder2 = (Redemption.RDOFolder2)rootFolders[i];
                        if (rdoFolder2.Name == folderName)
                        {
                            Log.Debug("Folder found");
                            folderFound = true;
                            folderId = rdoFolder2.EntryID;
                        }

                        Marshal.ReleaseComObject(rdoFolder2);
                        rdoFolder2 = null;
                    }

                    if (!folderFound)
                    {
                        Log.Debug("Folder not found creating folder");

                        // The default-folder type is olFolderInbox only when folderName is exactly
                        // "Inbox"; any other name, "temp" included, is created as
                        // olFolderSentMail.
                        createdFolder = rootFolders.Add(folderName, (Redemption.rdoDefaultFolders)(folderName == "Inbox" ? Redemption.rdoDefaultFolders.olFolderInbox : Redemption.rdoDefaultFolders.olFolderSentMail));
                        folderId = createdFolder.EntryID;
                    }
                }
                else
                {
                    createdFolder = rootFolders.Add(folderName, (Redemption.rdoDefaultFolders)(folderName == "Inbox" ? Redemption.rdoDefaultFolders.olFolderInbox : Redemption.rdoDefaultFolders.olFolderSentMail));
                    folderId = createdFolder.EntryID;
                }

                return folderId;
            }
            catch (System.Exception ex)
            {
                Log.Error("Error while getting BRAVAVO store folder.", ex);
                throw ex;
            }
            finally
            {
                // This block runs on both the return path and the throw path. rdoFolder2 is
                // normally already null here, because the loop releases it; it is still set only
                // when an exception interrupts the loop.
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }

                if (rootFolder != null)
                {
                    Marshal.ReleaseComObject(rootFolder);
                    rootFolder = null;
                }

                if (rootFolders != null)
                {
                    Marshal.ReleaseComObject(rootFolders);
                    rootFolders = null;
                }

                if (rdoFolder2 != null)
                {
                    Marshal.ReleaseComObject(rdoFolder2);
                    rdoFolder2 = null;
                }

                if (createdFolder != null)
                {
                    Marshal.ReleaseComObject(createdFolder);
                    createdFolder = null;
                }

                if (rdoStore != null)
                {
                    Marshal.ReleaseComObject(rdoStore);
                    rdoStore = null;
                }

                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
            }
        }

        /// <summary>
        /// Returns the StoreID of a profile store whose FilePath equals the computed PST location,
        /// or null if none does. The comparison is ordinal and case-sensitive, so a path differing
        /// only in letter case counts as not loaded.
        /// </summary>
        static string getBRAVAVOPstStoreId(Microsoft.Office.Interop.Outlook._NameSpace session)
        {
            Stores stores = null;
            Store store = null;
            string result = null;
            string customLocation = RegistryHelper.GetRegistryPstLocation();
            string location = string.IsNullOrEmpty(customLocation)
                ? (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + BRAVAVO_STORE_DIR + BRAVAVO_STORE_FILE_NAME)
                : customLocation;

            try
            {
                stores = session.Stores;
                for (int i = 1; i <= stores.Count; i++)
                {
                    // A store that throws a COMException while being read is logged and skipped,
                    // so one unavailable store does not end the search.
                    try
                    {
                        store = stores[i];

                        if (store.FilePath == location)
                        {
                            result = store.StoreID;
                        }
                    }
                    catch (COMException comEx)
                    {
                        Log.Error("Error opening inforamtion store.", comEx);
                    }
                    finally
                    {
                        if (store != null)
                        {
                            Marshal.ReleaseComObject(store);
                            store = null;
                        }
                    }
                }

                return result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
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
            }
        }

        /// <summary>
        /// Deletes the items of the store's "temp" folder; going through GetBRAVAVOStoreFolder
        /// creates that folder first if it is missing.
        /// </summary>
        public static void EmptyBravavoFolder()
        {
            Redemption.RDOFolder rdoFolder = null;
            Redemption.RDOItems items = null;
            Redemption.RDOMail message = null;

            Redemption.RDOSession session = null;

            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                string folderId = GetBRAVAVOStoreFolder("temp");
                rdoFolder = session.GetFolderFromID(folderId);
                items = rdoFolder.Items;

                if (items.Count > 0)
                {
                    // Counts down because deleting an item shifts the later ones down. Example:
                    // with 3 items and counting up, deleting index 1 moves item 2 to index 1, so
                    // index 2 then holds the old item 3 and item 2 is never deleted.
                    for (int i = items.Count; i >= 1; i--)
                    {
                        message = items[i];
                        if (message != null)
                        {
                            message.Delete();
                        }

                        Marshal.ReleaseComObject(message);
                        message = null;
                    }
                }
            }
            finally
            {
                if (items != null)
                {
                    Marshal.ReleaseComObject(items);
                    items = null;
                }

                if (message != null)
                {
                    Marshal.ReleaseComObject(message);
                    message = null;
                }

                if (rdoFolder != null)
                {
                    Marshal.ReleaseComObject(rdoFolder);
                    rdoFolder = null;
                }

                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
            }
        }
    }
}
