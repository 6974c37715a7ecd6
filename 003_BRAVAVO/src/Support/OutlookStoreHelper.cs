/*
 * Keeps a temporary PST store in the Outlook profile with named folders inside it, using
 * Redemption RDO objects, and empties the aggregate folder on request. GetOrCreateFolder works out
 * the PST path and asks PstAlreadyKnowAs whether an open store already has that file path. It then
 * opens or adds the store and returns the entry ID of the root subfolder with the requested name,
 * creating the folder if it is missing. DeleteFolderItems gets the aggregate folder's ID through
 * GetOrCreateFolder and deletes every item in it. Both methods take the RDO session from
 * AddinModule.CurrentInstance and release each COM reference they took in finally blocks, so
 * GetOrCreateFolder hands back only an entry ID string.
 */
using System;
using System.Runtime.InteropServices;
using BRAVAVO;
using Localization;
using log4net;
using Redemption;

namespace Support
{
   internal class OutlookStoreHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OutlookStoreHelper));

        /// <summary>
        /// These resource strings form the default PST path: the LocalApplicationData folder, then
        /// dataSubfolder, then pstFileName, joined with no separator, so any separators must come
        /// from the resources.
        /// </summary>
        internal static string spareValue = ResourceStrings.MicrosoftOutlookPstFile();
        internal static string pstFileName = ResourceStrings.BRAVAVOTemp();
        internal static string dataSubfolder = ResourceStrings.softwareMicrosoftOffice();
        /// <summary>
        /// Create a new PST store for our uncrypted items. PS: We only create 1 time the aggregate
        /// You should consider that at the eng of the process, ALWAYS delete the content of this pst
        /// Because we need only a little "cache" to store to temporary de/encrypted item, not more because
        /// and the end will be the same as the actual client pst. BUT you never know what will there be
        /// in client pst.
        /// </summary>
        internal static string GetOrCreateFolder(string folderName)
        {
            // A non-empty registry value replaces the default path entirely; PstAlreadyKnowAs
            // builds the same path, and the two must match character for character or the store
            // lookup misses every time.
            string registryPstLocation = BRAVAVO.Logic.OL.RegistryHelper.GetRegistryPstLocation();

            // Where will be our temporary stuff
            string oPstDefaultAggregatePath = string.IsNullOrEmpty(registryPstLocation) ?
                    string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                            dataSubfolder, pstFileName) : registryPstLocation;

            Microsoft.Office.Interop.Outlook._NameSpace oNs = null;
            string toRet = null;

            RDOFolder oRootFolder = null;
            RDOFolders oRootRDOFolders = null;
            RDOFolder2 oSubFolders = null;
            RDOFolder oTargetFolder = null;
            RDOStore oBRAVAVOStore = null;
            RDOSession rdoSession = null;

            try
            {
                // These references, like every folder object below, are released in the finally
                // block.
                rdoSession = AddinModule.CurrentInstance.RDOSession;
                oNs = AddinModule.CurrentInstance.OutlookApp.Session;

                // First check if we already know that store
                // For performance sake
                string storedKnowAs = PstAlreadyKnowAs(oNs);
                // null means no open store has the PST's file path, so the file is added to the
                // profile as a store with the EPGPTEMP resource as display name; otherwise the
                // known store ID is reused.
                if (storedKnowAs == null)
                {
                    oBRAVAVOStore = (RDOStore)rdoSession.Stores.AddPSTStore(oPstDefaultAggregatePath, rdoStoreType.olStoreDefault, ResourceStrings.EPGPTEMP());
                }
                else
                {
                    oBRAVAVOStore = rdoSession.GetStoreFromID(storedKnowAs, Type.Missing);
                }

                oRootFolder = oBRAVAVOStore.IPMRootFolder;
                oRootRDOFolders = oRootFolder.Folders;

                // With no root subfolders the scan is skipped and the folder is created directly,
                // the same way as in the not-found branch.
                if (oRootRDOFolders.Count > 0)
                {
                    bool found = false;

                    // fetch sub folders
                    for (Int32 folderCount = 1; folderCount <= oRootRDOFolders.Count; folderCount++)
                    {
                        // RDO collections are 1-based, so the index runs from 1 to Count. The name
                        // test is exact and case-sensitive, and the scan does not stop at a match:
                        // if two subfolders share the name, the later one's EntryID is returned.
                        // Each subfolder is released as the scan passes it.
                        oSubFolders = (RDOFolder2)oRootRDOFolders[folderCount];

                        // Test this index to see if it the folder we want
                        if (oSubFolders.Name == folderName)
                        {
                            _logger.Debug(ResourceStrings.bravavo_existing_temporary_pst_store());
                            found = true;
                            toRet = oSubFolders.EntryID;
                        }
                        
                        Marshal.ReleaseComObject(oSubFolders);
                        oSubFolders = null;
                    }

                    if (!found)
                    {
                        _logger.Debug(ResourceStrings.bravavo_new_temporary_pst_store());
                        // The folder's default type is Inbox when folderName equals the
                        // product-name resource, and Sent Mail for any other name.
                        oTargetFolder = oRootRDOFolders.Add(folderName,
                                    folderName == ResourceStrings.ProductName() ?
                                        rdoDefaultFolders.olFolderInbox
                                       : rdoDefaultFolders.olFolderSentMail);

                        toRet = oTargetFolder.EntryID;
                    }
                }
                else
                {
                    oTargetFolder = oRootRDOFolders.Add(folderName,
                                   folderName == ResourceStrings.ProductName() ?
                                       rdoDefaultFolders.olFolderInbox
                                      : rdoDefaultFolders.olFolderSentMail);

                    toRet = oTargetFolder.EntryID;

                }

                // The return value is taken before finally runs, so the entry ID string outlives
                // the COM objects released there.
                return toRet;
            }
            catch (Exception e)
            {
                // Any failure is logged with the aggregated-folder message and rethrown after
                // finally releases what was acquired.
                _logger.Error(ResourceStrings.ErrorAggregatedFolder(), e);
                throw e;
            }
            finally
            {
                if (oNs != null)
                {
                    Marshal.ReleaseComObject(oNs);
                    oNs = null;
                }

                if (oRootFolder != null)
                {
                    Marshal.ReleaseComObject(oRootFolder);
                    oRootFolder = null;
                }

                if (oRootRDOFolders != null)
                {
                    Marshal.ReleaseComObject(oRootRDOFolders);
                    oRootRDOFolders = null;
                }

                if (oSubFolders != null)
                {
                    Marshal.ReleaseComObject(oSubFolders);
                    oSubFolders = null;
                }

                if (oTargetFolder != null)
                {
                    Marshal.ReleaseComObject(oTargetFolder);
                    oTargetFolder = null;
                }

                if (oBRAVAVOStore != null)
                {
                    Marshal.ReleaseComObject(oBRAVAVOStore);
                    oBRAVAVOStore = null;
                }

                if (rdoSession != null)
                {

                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
            }
        }

        /// <summary>
        /// Returns the StoreID of the Outlook store whose FilePath equals the computed PST path, or
        /// null if none matches; a path that differs only in case or separators counts as not
        /// found.
        /// </summary>
        private static string PstAlreadyKnowAs(Microsoft.Office.Interop.Outlook._NameSpace p_Namespace)
        {
            Microsoft.Office.Interop.Outlook.Stores storesCol = null;
            Microsoft.Office.Interop.Outlook.Store store = null;

            string toRet = null;

            string registryPstLocation = BRAVAVO.Logic.OL.RegistryHelper.GetRegistryPstLocation();

            // Where will be our temporary stuff
            string oPstDefaultAggregatePath = string.IsNullOrEmpty(registryPstLocation) ?
                                       Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                                dataSubfolder + pstFileName : registryPstLocation;

            try
            {
                storesCol = p_Namespace.Stores;
                // Outlook's Stores collection is 1-based. A COMException on one store is logged
                // and that store is skipped, and if several stores match, the last one's StoreID
                // is returned.
                for (int storesCount = 1; storesCount <= storesCol.Count; storesCount++)
                {
                    try
                    {
                        // get a Store object 
                        store = storesCol[storesCount];

                        // if this store has a FilePath value (only exists for .pst) then... 
                        // This method is far from being reliable ! (for .data dir ...) 
                        // or empty when local cache...
                        if (store.FilePath == oPstDefaultAggregatePath)
                        {
                            toRet = store.StoreID;
                        }
                    }

                    catch (COMException e)
                    {
                        _logger.Error(ResourceStrings.ErrorReadingStore(), e);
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
                return toRet;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (storesCol != null)
                {
                    Marshal.ReleaseComObject(storesCol);
                    storesCol = null;
                }
                if (store != null)
                {
                    Marshal.ReleaseComObject(store);
                    store = null;
                }
            }

        }



        /// <summary>
        /// Clean files in our AggregatePst...
        /// </summary>
        internal static void DeleteFolderItems()
        {
            RDOFolder rdoFolder = null;
            RDOItems rdoFolderItems = null;
            RDOMail rdoItem = null;
            RDOSession rdoSession = null;

            try
            {
                rdoSession = AddinModule.CurrentInstance.RDOSession;

                // Because this goes through GetOrCreateFolder, a missing store or folder is
                // created only to be emptied.
                string expgpFolderId = GetOrCreateFolder(ResourceStrings.AggregateFolderName());
                rdoFolder = rdoSession.GetFolderFromID(expgpFolderId, Type.Missing, Type.Missing);

                // Message
                rdoFolderItems = rdoFolder.Items;

                if (rdoFolderItems.Count > 0)
                {
                    // Deleting from the last index down keeps the indices still to be visited
                    // valid: with Count 3 it deletes items 3, 2, 1, whereas counting up would skip
                    // an item after each delete as the collection shrinks.
                    for (Int32 itemsCount = rdoFolderItems.Count; itemsCount >= 1; itemsCount--)
                    {
                        rdoItem = rdoFolderItems[itemsCount];
                        if (rdoItem != null)
                        {
                            rdoItem.Delete(Type.Missing);
                        }
                        Marshal.ReleaseComObject(rdoItem);
                        rdoItem = null;
                    }
                }
            }
            finally
            {
                // There is no catch here, so errors reach the caller after these releases.
                if (rdoFolderItems != null)
                {
                    Marshal.ReleaseComObject(rdoFolderItems);
                    rdoFolderItems = null;
                }
                if (rdoItem != null)
                {
                    Marshal.ReleaseComObject(rdoItem);
                    rdoItem = null;
                }
                if (rdoFolder != null)
                {
                    Marshal.ReleaseComObject(rdoFolder);
                    rdoFolder = null;
                }
                if (rdoSession != null)
                {

                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
            }
        }
    }
}
