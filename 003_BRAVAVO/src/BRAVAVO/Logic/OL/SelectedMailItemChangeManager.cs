/*
 * Wraps one Outlook mail item so its content can be replaced while a copy of the prior state is
 * kept. _replaceMail copies the original, moves the copy into a folder from
 * OutlookStoreHelper.GetOrCreateFolder, keeps the moved item in _backup, then overwrites the
 * original's body and adds attachments. RestoreBackup acts only when a backup exists: it marks the
 * backup with a user property, saves, discards and deletes it, then passes its store ID to
 * OutlookUtility.DelDeletedItem. Each method releases the COM objects it obtained in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Localization;
using Support;
using Exception = System.Exception;

using log4net;

namespace BRAVAVO.Logic.OL
{
    public class SelectedMailItemChangeManager
    {
        /// <summary>
        /// Null until _replaceMail runs, and null again once _doReplaceOperations deletes it, so a
        /// repeated RestoreBackup call returns at once.
        /// </summary>
        private MailItem _backup = null;
        private readonly MailItem _original;

        public SelectedMailItemChangeManager(MailItem original)
        {
            _original = original;
        }

        /// <summary>
        /// Matches by EntryID, so two separate COM wrappers for the same stored message count as
        /// the same item.
        /// </summary>
        public bool IsSameItem(MailItem item)
        {
            return _original.EntryID == item.EntryID;
        }

        public void ReplaceMailItem()
        {
            _original.Body = ResourceStrings.Om();
        }

        /// <summary>
        /// Event-handler signature that forwards the block's four values, in order, to the internal
        /// overload.
        /// </summary>
        private void _replaceMail(object sender, PgpBlock args)
        {
            _replaceMail(args.GetName(), args.GetIsVerified(), args.GetSegments(), args.GetVerification());
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(SelectedMailItemChangeManager));

        /// <summary>
        /// isPlainText selects Body or HTMLBody. A null attachments list adds nothing. For each
        /// tuple, Item1 goes to Attachments.Add, and Item3 is written as a property only when Item2
        /// is true and Item3 is non-empty.
        /// </summary>
        internal void _replaceMail(string body, bool isPlainText, List<Tuple<string, bool, string>> attachments, MailSecurityInfo mail)
        {
            Attachments pAttachments = null;
            Microsoft.Office.Interop.Outlook.Attachment pAttachment = null;
            NameSpace pNameSpace = null;
            MAPIFolder pDeletedFolder = null;

            try
            {
                pNameSpace = AddinModule.CurrentInstance.OutlookApp.Session;
                string pFolderID = OutlookStoreHelper.GetOrCreateFolder(ResourceStrings.Ns());

                pDeletedFolder = pNameSpace.GetFolderFromID(pFolderID);

                // The copy is made before the body is changed, so it keeps the earlier content.
                // Move returns the item in its new folder, so the first wrapper is released and
                // _backup is repointed to the moved one.
                _backup = _original.Copy() as MailItem;
                MailItem pMoved = _backup.Move(pDeletedFolder) as MailItem;
                Marshal.ReleaseComObject(_backup);
                _backup = null;
                _backup = pMoved as MailItem;

                // Body ve attachment lari ekle
                if (isPlainText)
                    _original.Body = body;
                else
                    _original.HTMLBody = body;

                if (attachments != null)
                {
                    pAttachments = _original.Attachments;
                    foreach (Tuple<string, bool, string> attachment in attachments)
                    {
                        pAttachment = pAttachments.Add(attachment.Item1);
                        if (attachment.Item2)
                        {
                            Log.DebugFormat(ResourceStrings.NT(), attachment.Item2, attachment.Item3);
                            if (!string.IsNullOrEmpty(attachment.Item3))
                                pAttachment.PropertyAccessor.SetProperty(ResourceStrings.Nt(), attachment.Item3);
                        }

                        // Releasing inside the loop means that an exception can leave at most the
                        // current attachment for the finally block.
                        Marshal.ReleaseComObject(pAttachment);
                        pAttachment = null;
                    }
                }
            }
            finally
            {
                // pMoved is not released here because _backup still holds it.
                if (pNameSpace != null)
                {
                    Marshal.ReleaseComObject(pNameSpace);
                    pNameSpace = null;
                }

                if (pAttachments != null)
                {
                    Marshal.ReleaseComObject(pAttachments);
                    pAttachments = null;
                }

                if (pAttachment != null)
                {
                    Marshal.ReleaseComObject(pAttachment);
                    pAttachment = null;
                }

                if (pDeletedFolder != null)
                {
                    Marshal.ReleaseComObject(pDeletedFolder);
                    pDeletedFolder = null;
                }
            }
        }

        /// <summary>
        /// Closes without saving, so any pending edits to the original are dropped.
        /// </summary>
        public void Discard()
        {
            _original.Close(OlInspectorClose.olDiscard);
        }
        
        public void RestoreBackup()
        {
            if (_backup == null) return;
            Redemption.RDOSession session = null;
            Redemption.RDOMail ogMail = null;
            Redemption.RDOMail backupMail = null;
            try
            {
                // The two RDO messages are looked up by EntryID and released in finally.
                session = AddinModule.CurrentInstance.RDOSession;
                ogMail = session.GetMessageFromID(_backup.EntryID);
                backupMail = session.GetMessageFromID(_original.EntryID);

                this._doReplaceOperations();
            }
            finally
            {
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }

                if (backupMail != null)
                {
                    Marshal.ReleaseComObject(backupMail);
                    backupMail = null;
                }

                if (ogMail != null)
                {
                    Marshal.ReleaseComObject(ogMail);
                    ogMail = null;
                }
            }
        }
        
        private void _doReplaceOperations()
        {
            Folder pDeletedItemFolder = null;
            try
            {
                // The store ID is read first because _backup is released and set to null before
                // DelDeletedItem needs it.
                pDeletedItemFolder = _backup.Parent as Folder;
                string entryId = pDeletedItemFolder.StoreID;
                // The AddinModule.TO_DELETE user property is set and saved before Close and
                // Delete, so the deleted item still carries the mark.
                OutlookUtility.SetUserProperty(_backup, AddinModule.TO_DELETE, ResourceStrings.Z());
                _backup.Save();
                _backup.Close(OlInspectorClose.olDiscard);
                _backup.Delete();

                Marshal.ReleaseComObject(_backup);
                _backup = null;
                OutlookUtility.DelDeletedItem(entryId);
            }
            finally
            {
                if (pDeletedItemFolder != null)
                {
                    // ReleaseComObject returns the remaining reference count, which is logged at
                    // debug level.
                    int releaseCode = Marshal.ReleaseComObject(pDeletedItemFolder);
                    Log.Debug(releaseCode);
                    pDeletedItemFolder = null;
                }
            }
        }
    }
}
