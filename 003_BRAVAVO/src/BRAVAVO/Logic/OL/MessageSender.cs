/*
 * Intercepts an outgoing Outlook mail item and, when the item's properties or the rules ask for
 * it, sends a PGP-signed and/or encrypted copy in place of the original. ProcessAndSend drives the
 * flow. GetEOPGPOperations picks sign and encrypt, createCopy makes a copy in the add-in store's
 * temp folder, GetSigningKey and GetEncryptionKeys choose keys and may cancel through the event
 * args, and MessageEncryptor rewrites the copy before it is sent. The native send is cancelled,
 * and ScheduleDestruction starts a Forms timer whose tick clears an inline selection, hard-deletes
 * the original and removes the temporary .msg file. The fields _isInline, _tempFilePath and
 * _itemToDestroyID are written during a send and read by the later tick, so one instance carries
 * state from a send to its cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

using Microsoft.Office.Interop.Outlook;

using log4net;

using AddinExpress.MSO;

using Redemption;

using EShared;

using BRAVAVO.GUI;

using BRAVAVO.Logic.PGP;

namespace BRAVAVO.Logic.OL
{
    /// <summary>
    /// Holds state for one send at a time: a second send before the tick fires overwrites
    /// _tempFilePath and _itemToDestroyID, and only the latest values are cleaned up.
    /// </summary>
    public class MessageSender
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MessageSender));

        /// <summary>
        /// A Windows Forms timer raises Tick from the UI message loop, so cleanup runs on the UI
        /// thread only after the send event handler has returned.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Set to true by createCopy when the item being sent is the explorer's active inline
        /// response; the tick then clears the explorer selection before deleting the item.
        /// </summary>
        bool _isInline;
        /// <summary>
        /// Path of the temporary .msg file written by createCopy; the tick deletes it if it still
        /// exists.
        /// </summary>
        string _tempFilePath;
        /// <summary>
        /// Entry ID of the original, unencrypted item that the tick deletes for good.
        /// </summary>
        string _itemToDestroyID;

        Inspector _inspector;

        /// <summary>
        /// Counts COM failures in the tick: the first three restart the timer, and the fourth
        /// (count already 3) rethrows; it is never reset, so the limit holds over the life of the
        /// instance.
        /// </summary>
        int retriesCount;

        public MessageSender()
        {
            // Passing the add-in's container adds the timer to it, so the timer is disposed along
            // with that container.
            _timer = new System.Windows.Forms.Timer(AddinModule.CurrentInstance.GetContainer());
            // Ticks fire about 200 ms after Start; the timer stays disabled until
            // ScheduleDestruction starts it.
            _timer.Interval = 200;
            _timer.Enabled = false;
            _timer.Tick += new EventHandler(_timer_Tick);
        }

        #region timer

        void _timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each Start give exactly one tick; the COM retry path starts the
            // timer again explicitly.
            _timer.Stop();

            Explorer explorer = null;
            try
            {
                if (_isInline)
                {
                    // For an inline response the original is shown in the explorer's reading pane,
                    // so the selection is cleared late-bound through reflection, followed by a 200
                    // ms pause that blocks the UI thread, before the item is deleted.
                    explorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
                    explorer.GetType().InvokeMember("ClearSelection", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, explorer, null);
                    Thread.Sleep(200);
                }

                // Soft-deletes and then hard-deletes the original by its stored entry ID; a COM
                // failure here leads to a retry of the whole tick, including the selection
                // clearing.
                CompletelyDeleteMailItem(_itemToDestroyID);

                // The temp file is removed only when a path was recorded and the file is still
                // there, so a retry after the file is gone does not fail on it.
                if (!string.IsNullOrWhiteSpace(_tempFilePath))
                {
                    FileInfo fivi = new FileInfo(_tempFilePath);
                    if (fivi.Exists)
                        fivi.Delete();
                }
            }
            catch (COMException cex)
            {
                // Example: failures on ticks 1, 2 and 3 raise retriesCount to 1, 2 and 3 and
                // restart the timer; a fourth failure finds 3, which is not below 3, and rethrows.
                Log.Error("Error cleaning up resources after send.", cex);
                if (retriesCount < 3)
                {
                    retriesCount++;
                    _timer.Start();
                }
                else
                {
                    // After the retries run out, the exception leaves the Tick handler on the UI
                    // thread.
                    throw cex;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error cleaning up resources after send.", ex);
                // Non-COM errors get no retry; they are logged and propagated at once.
                throw ex;
            }
            finally
            {
                // The explorer is released on every path, including retries, because a fresh one
                // is fetched on each tick.
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
            }
        }       

        /// <summary>
        /// Resolves the entry ID to a MailItem, marks it with the TO_DELETE user property, saves
        /// it, deletes it, and then asks OutlookUtility.DelDeletedItem to purge deleted items in
        /// that item's store. Used both for the original (from the tick) and for the protected copy
        /// (from ProcessAndSend's finally). If the ID does not resolve to a MailItem, the cast
        /// yields null and the Parent access throws.
        /// </summary>
        private void CompletelyDeleteMailItem(string mailId)
        {
            Folder folder = null;
            NameSpace session = null;
            MailItem item = null;
            string storeId = null;
            
            try
            {
                session = AddinModule.CurrentInstance.OutlookApp.Session;
                item = session.GetItemFromID(mailId) as MailItem;
                // The store ID is read before deletion because the item object is released
                // straight after Delete, and the purge needs to know which store to search.
                folder = item.Parent as Folder;
                storeId = folder.StoreID;

                // The mark is saved before Delete, so the deleted copy still carries it when it
                // lands among the deleted items.
                OutlookUtility.SetUserProperty(item, AddinModule.TO_DELETE, "Yes");
                item.Save();
                item.Delete();
                // Released and nulled at once so the finally block does not release it a second
                // time.
                Marshal.ReleaseComObject(item);
                item = null;

                //Hard delete item which we have just deleted
                OutlookUtility.DelDeletedItem(storeId);                
            }
            finally
            {
                // Releases whatever COM objects were obtained, on success or on failure.
                if (folder != null)
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }

                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }

                if (item != null)
                {
                    Marshal.ReleaseComObject(item);
                    item = null;
                }
            }            
        }

        /// <summary>
        /// Only one pending ID is held; a second call before the tick replaces the first ID, and
        /// the tick then deletes only the newer one.
        /// </summary>
        public void ScheduleDestruction(string itemID)
        {
            _itemToDestroyID = itemID;
            _timer.Start();
        }

        #endregion

        /// <summary>
        /// Makes the copy that will be encrypted and sent. It first notes whether the item is the
        /// inline response, then saves the item as a Unicode .msg file, opens that file as an RDO
        /// message, moves it into the add-in store's "temp" folder, saves it and returns the moved
        /// message's entry ID. The original item is not changed, apart from being written out to
        /// the file.
        /// </summary>
        private string createCopy(MailItem item)
        {
            RDOMail rMail = null, rMailProtectedMove = null;
            MailItem mailCopy = null;
            Explorer explorer = null;
            RDOFolder f = null;
            RDOSession session = null;
            string tempMsgFile = null;

            try
            {
                explorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
                // ActiveInlineResponse is read only from Outlook 2013 on; on older versions
                // _isInline is reset to false.
                if (AddinModule.CurrentInstance.OutlookVersion >= OLVersions.OL2013)
                {
                    // Read late-bound by name through reflection; null means no inline response,
                    // and then _isInline keeps its current value.
                    mailCopy = explorer.GetType().InvokeMember("ActiveInlineResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                    // Entry IDs decide whether the inline response is the same item as the one
                    // being sent.
                    if (mailCopy != null && mailCopy.EntryID == item.EntryID)
                    {
                        _isInline = true;
                    }
                }
                else
                {
                    _isInline = false;
                }              

                tempMsgFile = FileSystemUtility.GetTempFileName(".msg");
                // Writes the full item, in Unicode MSG format, to a fresh temp path, which becomes
                // the source of the copy.
                item.SaveAs(tempMsgFile, OlSaveAsType.olMSGUnicode);
                session = AddinModule.CurrentInstance.RDOSession;
                // The false argument opens the existing .msg file rather than creating a new
                // message.
                rMail = session.GetMessageFromMsgFile(tempMsgFile, false);
                // The path is recorded only after the file opened, so the tick deletes it later;
                // if SaveAs or the open throws, the file is not recorded.
                _tempFilePath = tempMsgFile;
                f = session.GetFolderFromID(BRAVAVOStoreManager.GetBRAVAVOStoreFolder("temp"));
                // Move returns the message in its new folder; that object, not rMail, is saved and
                // supplies the returned entry ID.
                rMailProtectedMove = rMail.Move(f);
                rMailProtectedMove.Save();                
                return rMailProtectedMove.EntryID;

            }
            finally
            {
                // All RDO and Outlook objects are released on exit, whether the copy succeeded or
                // threw.
                if (rMail != null)
                {
                    Marshal.ReleaseComObject(rMail);
                    rMail = null;
                }
                if (rMailProtectedMove != null)
                {
                    Marshal.ReleaseComObject(rMailProtectedMove);
                    rMailProtectedMove = null;
                }
                if (mailCopy != null)
                {
                    Marshal.ReleaseComObject(mailCopy);
                    mailCopy = null;
                }
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (f != null)
                {
                    Marshal.ReleaseComObject(f);
                    f = null;
                }
            }
            
        }



        /// <summary>
        /// Does the same job as createCopy with the Outlook object model alone: SaveAs in the
        /// default format, OpenSharedItem on the file, then Move into the store's temp folder and
        /// Save to get the entry ID. It sets _isInline and _tempFilePath in the same way.
        /// </summary>
        private string createCopy0(MailItem item)
        {
            MailItem mailCopy = null;
            MailItem mailProtectedMove = null;
            MailItem inlineResponse = null;
            NameSpace session = null;
            Explorer explorer = null;
            Folder tempFolder = null;
            MAPIFolder folder = null;
            try
            {
                session = AddinModule.CurrentInstance.OutlookApp.Session;

                explorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
                
                if (AddinModule.CurrentInstance.OutlookVersion >= OLVersions.OL2013)
                {
                    inlineResponse = explorer.GetType().InvokeMember("ActiveInlineResponse", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, explorer, null) as MailItem;
                    if (inlineResponse != null && inlineResponse.EntryID == item.EntryID)
                    {
                        _isInline = true;
                    }
                }
                else
                {
                    _isInline = false;
                }

                string tempMsgFile = FileSystemUtility.GetTempFileName(".msg");
                item.SaveAs(tempMsgFile);
                mailCopy = session.OpenSharedItem(tempMsgFile) as MailItem;
                _tempFilePath = tempMsgFile;

                folder = session.GetFolderFromID(BRAVAVOStoreManager.GetBRAVAVOStoreFolder("temp"));

                // The shared item's parent is fetched only so that it can be released in the
                // finally block.
                tempFolder = mailCopy.Parent as Folder;

                mailProtectedMove = mailCopy.Move(folder) as MailItem;

                //This call to Save() is "necessary" in order 
                //  to have correct UID for mailProtectedMove
                mailProtectedMove.Save();

                return mailProtectedMove.EntryID;
            }
            finally
            {
                if (tempFolder != null)
                {
                    Marshal.ReleaseComObject(tempFolder);
                    tempFolder = null;
                }

                if (mailCopy != null)
                {
                    Marshal.ReleaseComObject(mailCopy);
                    mailCopy = null;
                }
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (mailProtectedMove != null)
                {
                    Marshal.ReleaseComObject(mailProtectedMove);
                    mailProtectedMove = null;
                }
                if (folder != null)
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }

                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }

                if (inlineResponse != null)
                {
                    Marshal.ReleaseComObject(inlineResponse);
                    inlineResponse = null;
                }
            }

        }


        /// <summary>
        /// Proccesses the outgoing message if needed and then encrypts(and signs if we are provided with 
        /// keyInfo of the sender's privte keys)
        /// </summary>
        /// <param name="sendingItem">This instance of MailItem can be modifyed by this method.</param>
        /// <param name="e"></param>
        /// <returns>Returns true if mail item was sent by this method and cancelation of sending on the outside (native) is required, and exited with success.
        /// Returns false if sending was canceled by user, or no sending should be performed by this method (eg not chosen for PGP processing). 
        /// If this method has raised an exception false can also be returned, in this case no cancelation on the outside is required (as the canceling happens at end only if send succeded with OK)
        /// </returns>
        public bool ProcessAndSend(MailItem sendingItem, ADXCancelEventArgs e)
        {
            // Runs on the send event: it decides sign and encrypt, works only on a copy of
            // sendingItem, and sets e.Cancel to stop the native send whenever it sends the copy
            // itself or the user cancels.
            NameSpace session = null;

            Dictionary<long,char[]> keysAndPasswords = null;
            
            MailItem itemProtectedMove = null;
            KeyInfo signingKey = null;
            string tempFolderName = null; // freed in finally block
            // Stays true until the copy has been sent; while true, the finally block deletes the
            // protected copy for good, so an early return or an exception leaves no copy behind in
            // the temp folder.
            bool freeMailBeforeLeaving = true;

            try
            {
                session = AddinModule.CurrentInstance.OutlookApp.Session;

                #region Check for rules

                // A cancel here comes from the rule dialog (Cancel or closed), and it stops the
                // send outright.
                EOPGPOperationsSelectionResult result = GetEOPGPOperations(sendingItem);
                if (result.CancelSending)
                {
                    e.Cancel = true;
                    return false;
                }
                bool Encrypt = result.EopgpOperations.Encrypt;
                bool Sign = result.EopgpOperations.Sign;

                Log.DebugFormat("Selected pgp options are: Encrypt -> {0}, Sign -> {1}",Encrypt,Sign);

                // With neither operation no copy is made, and returning false with e.Cancel
                // untouched lets Outlook send the original as is.
                if (!Encrypt && !Sign)
                {
                    return false;
                }
                #endregion

                // From here on every change goes to the copy; createCopy also records the temp
                // file and sets the inline flag for the later cleanup.
                string itemID = createCopy(sendingItem);
                itemProtectedMove = session.GetItemFromID(itemID) as MailItem;

                // Carries the sending account chosen on the original over to the copy, when one is
                // set.
                if (sendingItem.SendUsingAccount != null)
                {
                    itemProtectedMove.SendUsingAccount = sendingItem.SendUsingAccount;
                }

                #region signing

                //User wants to sign this message but there are no keys installed, this should not ever happen
                //just a sefety check
                if (Sign)
                {
                    // GetSigningKey shows its own error and sets e.Cancel when no usable key
                    // exists; the null check makes sure the send stops either way.
                    GetSigningKey(out signingKey, itemProtectedMove.EntryID, e);
                    if (signingKey == null)
                    {
                        e.Cancel = true;
                        return false;
                    }
                }

                bool allPasswordsObtained = true;

                bool cancelPassProvidingDialog = false;
                char[] passwd = null;

                if (Sign)
                {                    
                    // Asks for the passphrase of the single signing key; cancelling the dialog
                    // sets cancelPassProvidingDialog, which ends the send below.
                    keysAndPasswords = PassphraseManager.Instance.ObtainPassphrases(
                        signingKey, new long[] { signingKey.LongKeyId }, ref cancelPassProvidingDialog, OperationsRequireingPassphrase.Sign);

                    allPasswordsObtained = !cancelPassProvidingDialog;

                    // The passphrase is looked up by the key's long ID in the returned dictionary,
                    // and it may be null for a key without a passphrase.
                    if (allPasswordsObtained)//passwd can be null if a key with no passwd is selected
                        passwd = keysAndPasswords[signingKey.LongKeyId];               
                }

                #endregion

                Log.DebugFormat("After prompt for passphrase");

                // False only when the passphrase dialog was cancelled with Sign on; the else
                // branch then cancels the send.
                if (allPasswordsObtained)
                {

                    bool CancelEncryption = false;
                    //encryption
                    List<Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey> encryptionKeys = null;
                    if (Encrypt)
                    {
                        // Three outcomes: keys are returned; the user chooses No, so
                        // CancelEncryption turns Encrypt off and sending continues; or e.Cancel is
                        // set and the method returns false. Example: Encrypt on, Sign off and No
                        // chosen gives a copy processed and sent with both flags false.
                        GetEncryptionKeys(out encryptionKeys, itemProtectedMove, e, sendingItem, ref CancelEncryption);
                        Encrypt = !CancelEncryption;                        
                        if (e.Cancel)
                        {
                            return false;
                        }
                       
                    }

                    // A unique temp path for the multipart branch's working files; the finally
                    // block removes it recursively if it exists.
                    tempFolderName = FileSystemUtility.GetTempFileName(null);                                        

                    // The option chooses between one multipart MIME message and an in-place
                    // rewrite of the body and of each attachment.
                    if (Options.Default.SendMultipartMessageAsAttachment)
                    {
                        Log.DebugFormat("Sending as multipart");

                        MessageEncryptor.EncryptMessageMultipartMime(itemProtectedMove, Sign, Encrypt, encryptionKeys, signingKey, passwd, tempFolderName);
                        
                    }
                    else
                    {
                        MessageEncryptor.EncryptReplaceBody(itemProtectedMove, Sign, Encrypt, encryptionKeys, signingKey, passwd);
                        // The attachment step returns its working directory, which is deleted here
                        // once it is no longer needed.
                        DirectoryInfo folder = MessageEncryptor.EncryptReplaceAttachments(itemProtectedMove.EntryID, Sign, Encrypt, encryptionKeys, signingKey, passwd);
                        if (folder != null && folder.Exists)
                            folder.Delete(recursive: true);
                    }

                    #region delete item property to know where they are on the server

                    OutlookUtility.PurgeProps(itemProtectedMove);

                    #endregion

                    #region intercept clear signed VCard

                    OutlookUtility.FixTNEF(itemProtectedMove);

                    #endregion

                    // The copy is sent in place of the original, and cancelling the event stops
                    // Outlook from sending the original.
                    itemProtectedMove.Send();

                    e.Cancel = true;

                    // Once sent, the copy must not be purged by the finally block; it is still
                    // released there.
                    freeMailBeforeLeaving = false;                    

                    // Picks the confirmation text: encrypt and sign gives encrypted_and_signed,
                    // encrypt alone gives encrypted, sign alone gives signed, and neither gives an
                    // empty part.
                    AddinModule.CurrentInstance.DisplayConfirmation(string.Format(Res.Messages.msg_confirm_sent, (Encrypt ?
                                                                                    (
                                                                                        (Sign) ?
                                                                                        Res.Messages.msg_part_encrypted_and_signed :
                                                                                        Res.Messages.msg_part_encrypted
                                                                                    )
                                                                                    :
                                                                                    (
                                                                                        (Sign) ? Res.Messages.msg_part_signed : ""
                                                                                    )
                                                                                                                                       ))

                                                                                                                              );
                    // The original's inspector is handed to the add-in, which closes it in
                    // response to the window message sent next.
                    AddinModule.CurrentInstance.olInspectorToClose = sendingItem.GetInspector;

                    //close orginal nonencrypted and unsigned message
                    AddinModule.CurrentInstance.SendMessage(2124, IntPtr.Zero, IntPtr.Zero);                    

                    //re-save emesage to server so we can be sure that it is anyway intercepted for deletion
                    if (string.IsNullOrEmpty(sendingItem.EntryID))
                        sendingItem.Save();
                    // An original that was never saved has no entry ID, so it is saved first;
                    // destruction works only by entry ID and runs on the timer after this handler
                    // returns.
                    ScheduleDestruction(sendingItem.EntryID);

                    return true;

                }
                else
                {
                    e.Cancel = true;
                    return false;
                }
            }
            catch (Org.BouncyCastle.Bcpg.OpenPgp.PgpException pgpex)
            {
                // A message starting with "checksum mismatch", in any case, while a signing key is
                // known clears that key's cached passphrase, so the next send asks for it again;
                // the exception is rethrown in every case.
                if (pgpex.Message.ToLower().StartsWith("Checksum mismatch".ToLower()) && signingKey != null)
                {
                    //password is bad so remove it so the user will be asked again for a password
                    PassphraseManager.Instance.RemovePassphrases(new long[] { signingKey.LongKeyId });
                }
                throw pgpex;
            }
            finally
            {                
                // Cleanup order: the copy is purged unless it was sent, then the temp folder is
                // removed, and then the COM objects are released.
                if (freeMailBeforeLeaving && itemProtectedMove != null)
                {
                    CompletelyDeleteMailItem(itemProtectedMove.EntryID);
                }                

                if (!string.IsNullOrWhiteSpace(tempFolderName))
                {
                    DirectoryInfo di = new DirectoryInfo(tempFolderName);
                    if (di.Exists)
                        di.Delete(recursive: true);
                }                         

                if (itemProtectedMove != null)
                {
                    Marshal.ReleaseComObject(itemProtectedMove);
                    itemProtectedMove = null;
                }
               
                // The Outlook session fetched at the start is released on every path.
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
            }
        }


        /// <summary>
        /// This should be called by main thread
        /// </summary>
        /// <param name="item"></param>
        public EOPGPOperationsSelectionResult GetEOPGPOperations(MailItem item)
        {
            // Starts from the item's own sign and encrypt user properties, lets the rules and
            // possibly a dialog adjust them, and returns the choice together with a cancel flag.
            bool Encrypt = false;
            bool Sign = false;
            //orginial settingsed
            bool GlobalSign = false;
            bool GlobalEncrypt = false;
            // Only the exact string "Yes" turns a flag on; a missing property or any other value
            // counts as off.
            Sign = "Yes" == OutlookUtility.GetUserProperty(item, AddinModule.PGP_SIGN_PROPERTY_NAME);
            Encrypt = "Yes" == OutlookUtility.GetUserProperty(item, AddinModule.PGP_ENCRYPT_PROPERTY_NAME);
            // The "Global" copies keep the item's own values, because Sign and Encrypt may be
            // overwritten by the dialog below.
            GlobalSign = Sign;
            GlobalEncrypt = Encrypt;
            // With both already on, nothing can be added, so the rules are skipped.
            if (Encrypt & Sign)
            {
                return new EOPGPOperationsSelectionResult(new EOPGPOperations(sign: true, encrypt: true), false);
            }

            // The rules get the item's current flags, in the order encrypt then sign, and report
            // whether any rule matched and whether the user must decide.
            RuleResult rr = Rules.ProcessRules(item, Encrypt, Sign);

            // Rules apply silently only when at least one matched, no user choice is needed and
            // they agree with the item's flags.
            if (rr.Any && !rr.UserActionRequired && rr.GlobalSettingsMatchRules)
            {
                return new EOPGPOperationsSelectionResult(new EOPGPOperations(sign: rr.Sign, encrypt: rr.Encrypt), false);
            }

            // Any other matching case shows the conflict dialog, which is given the rule result
            // and says whether it disagrees with the item's settings.
            if (rr.Any)
            {
                RuleConflictDialog rcd = new RuleConflictDialog();
                rcd.AlwaysSign = rr.AlwaysSign;
                rcd.AlwaysEncrypt = rr.AlwaysEncrypt;
                rcd.ConflictWithGlobalSettings = !rr.GlobalSettingsMatchRules;
                rcd.RuleResult = rr;
                // Closing the dialog without OK cancels the send, the same as choosing Cancel
                // inside it.
                if (rcd.ShowDialog() == DialogResult.OK)
                {
                    if (rcd.RuleConflictDialogResult == RuleConflictDialogResult.Cancel)
                    {
                        return new EOPGPOperationsSelectionResult(new EOPGPOperations(sign: false, encrypt: false), true);
                    }
                    else if (rcd.RuleConflictDialogResult == RuleConflictDialogResult.Sign)
                    {
                        Sign = true;
                        Encrypt = false;
                    }
                    else if (rcd.RuleConflictDialogResult == RuleConflictDialogResult.Encrypt)
                    {
                        Sign = false;
                        Encrypt = true;
                    }
                    else if (rcd.RuleConflictDialogResult == RuleConflictDialogResult.SignAndEncrypt)
                    {
                        Sign = true;
                        Encrypt = true;
                    }
                    else if (rcd.RuleConflictDialogResult == RuleConflictDialogResult.SendUnsecured)
                    {
                        Sign = false;
                        Encrypt = false;
                    }
                    // A dialog result outside the listed choices leaves Sign and Encrypt at the
                    // item's own values.
                    return new EOPGPOperationsSelectionResult(new EOPGPOperations(Sign, Encrypt), false);

                }
                else
                {
                    return new EOPGPOperationsSelectionResult(new EOPGPOperations(sign: false, encrypt: false), true);
                }
            }

            // No rule matched, so the item's own property values decide. Example: Sign "Yes" and
            // Encrypt unset gives sign only.
            return new EOPGPOperationsSelectionResult(new EOPGPOperations(sign: GlobalSign, encrypt: GlobalEncrypt), false);
        }

        /// <summary>
        /// This shoud be called by main thread
        /// </summary>
        /// <param name="pOutEncryptionKeys"></param>
        /// <param name="item"></param>
        /// <param name="e"></param>
        /// <param name="sendingItem"></param>
        /// <param name="CancelEncryption"></param>
        private void GetEncryptionKeys(out List<Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey> pOutEncryptionKeys, MailItem item, ADXCancelEventArgs e, MailItem sendingItem, ref bool CancelEncryption)
        {
            // Reset first so that every return path leaves a defined value; only the No answer
            // sets it to true.
            CancelEncryption = false;
            Log.DebugFormat("GetEncryptionKeys enter");
            RDOMail itemRDO = null;
            List<Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey> ret = null;
            try
            {
                itemRDO = AddinModule.CurrentInstance.RDOSession.GetMessageFromID(item.EntryID);
                List<string> missingAEmails;
                // Collects public keys for the recipients, and the addresses without a key come
                // back in missingAEmails.
                ret = Utility.GetRecipientPublicKeys(item, out missingAEmails, false);
                Log.DebugFormat("After GetRecipientKeys");

                // With this option on, the sender's own key is added so that the sent copy stays
                // readable to the sender; a missing sender key is reported as a missing address.
                if (Options.Default.EncryptSentWithSendersKey)
                {
                    string missingAEmailsFromSender = null;
                    var pubKeyOfSender = Utility.GetSendersPublicKey(sendingItem, out missingAEmailsFromSender);
                    if (pubKeyOfSender != null)
                    {
                        ret.Add(pubKeyOfSender);
                    }
                    else
                    {
                        missingAEmails.Add(missingAEmailsFromSender);
                    }
                }

                // The prompt appears when no key was found or when any address lacks one. Example:
                // two recipients with one key give ret.Count 1 and one missing address, so the
                // user is asked.
                if (ret == null || ret.Count <= 0 || (missingAEmails != null && missingAEmails.Count> 0))
                {
                    Log.DebugFormat("No key recpts exist.");
                    DialogResult answerFetch = MessageBox.Show((IWin32Window)WindowWrapper.GetOutlookMainWindowHandle(),
                                                                string.Format(Res.Messages.msg_err_recpt_keys_not_found_p1 + "\r\n",
                                 EShared.FormatUtility.StringListToCsv(missingAEmails)) + "\r\n" +
                                                        Res.Messages.msg_err_recpt_keys_not_found_p2
                                                        ,
                                                        Res.Messages.msg_err_recpt_keys_not_found_title,
                                                        MessageBoxButtons.YesNoCancel);

                    // Yes starts a server search for the missing keys but still falls through to
                    // cancel this send.
                    if (answerFetch == DialogResult.Yes)
                    {
                        AddinModule.CurrentInstance.SearchSevrerForMissingRecipientKeys(missingAEmails);
                    }
                    else if (answerFetch == DialogResult.No)
                    {
                        // No keeps the send going and signals through CancelEncryption that the
                        // copy goes out unencrypted.
                        e.Cancel = false;
                        //it is ok to proceed with just sending, 
                        //continue sending without encryption
                        CancelEncryption = true;
                        pOutEncryptionKeys = null;
                        return;
                    }
                    // Reached by Yes and by Cancel: the send stops and no keys are returned.
                    e.Cancel = true;
                    pOutEncryptionKeys = null;
                    return;
                }
                // Only a complete key list, with no missing addresses, reaches this point.
                pOutEncryptionKeys = ret;
                Log.DebugFormat("Exit from GetEncryptionKeys");
            }
            finally
            {
                if (itemRDO != null)
                {
                    Marshal.ReleaseComObject(itemRDO);
                    itemRDO = null;
                }
            }
        }

        /// <summary>
        /// This should be called by main thread.
        /// </summary>
        /// <param name="signingKey"></param>
        /// <param name="ItemId"></param>
        /// <param name="e"></param>
        private void GetSigningKey(out KeyInfo signingKey, string ItemId, ADXCancelEventArgs e)
        {
            Microsoft.Office.Interop.Outlook.Account act = null;
            NameSpace session = null;
            MailItem item = null;
            RDOSession rdoSession = null;
            RDOAccounts rAccounts = null;
            RDOAccount rAccount = null;
            RDOAddressEntry rAddressEntry = null;

            try
            {
                session = AddinModule.CurrentInstance.OutlookApp.Session;

                item = session.GetItemFromID(ItemId) as MailItem;

                // Starts null so that every early return reports "no key" to the caller.
                signingKey = null;

                act = item.SendUsingAccount;

                // The key list is read before the sender address is known and is filtered by
                // address below.
                List<KeyInfo> keyInfos = Utility.GetExistingKeyrings(filterSecretKeys: false,filterPublicKeys: true);
                string keyEmailAdr = null;
                Log.DebugFormat("act is null ? {0}", act == null);
                // The address comes from the sending account's SMTP address, then from the sender
                // address unless its type is "EX", and otherwise from the RDO account whose
                // current user matches the sender address.
                if (act != null && act.SmtpAddress != null)
                {
                    Log.DebugFormat("act.SmtpAddress is null ? {0}", act.SmtpAddress == null);
                    Log.DebugFormat("act.SmtpAddress is {0}", act.SmtpAddress);
                    keyEmailAdr = act.SmtpAddress;
                }
                else if (item.SenderEmailAddress != null && item.SenderEmailType.ToUpper() != "EX")
                {
                    keyEmailAdr = item.SenderEmailAddress;
                }
                else
                {
                    Log.DebugFormat("Everything is null assuming default acct");
                    rdoSession = AddinModule.CurrentInstance.RDOSession;
                    rAccounts = rdoSession.Accounts;
                    // The RDO accounts collection is indexed from 1 to Count; each non-matching
                    // account and its address entry are released before the next one is read.
                    for (int i = 1; i <= rAccounts.Count; i++)
                    {
                        rAccount = rAccounts[i];
                        rAddressEntry = rAccount.CurrentUser;
                        // On a match the loop breaks with rAccount and rAddressEntry still held;
                        // the finally block releases them.
                        if (rAddressEntry != null && rAddressEntry.Address == item.SenderEmailAddress)
                        {
                            keyEmailAdr = rAddressEntry.SMTPAddress;
                            break;
                        }
                        if (rAddressEntry != null)
                        {
                            Marshal.ReleaseComObject(rAddressEntry);
                            rAddressEntry = null;
                        }
                        Marshal.ReleaseComObject(rAccount);
                        rAccount = null;
                    }
                }

                Log.DebugFormat("item.SenderEmailAddress is null ? {0}", item.SenderEmailAddress == null);
                Log.DebugFormat("item.SenderEmailAddress is  ? {0}", item.SenderEmailAddress);

                // With no sender address found, no key matches and the missing key is reported.
                List<KeyInfo> keysWeReallyWant = keyInfos.Where(x => keyEmailAdr != null && x.UserId.ToLower().Contains(keyEmailAdr.ToLower())).ToList();

                // No key has a user ID containing the address, so the user is told which address
                // lacked a key and the send is cancelled.
                if (keysWeReallyWant == null || keysWeReallyWant.Count <= 0)
                {
                    MessageBox.Show((IWin32Window)WindowWrapper.GetOutlookMainWindowHandle(),
                        string.Format(Res.Messages.msg_err_no_priv_keys, keyEmailAdr),
                        Res.Messages.msg_err_title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Stop);
                    e.Cancel = true;
                    return;
                }


                foreach (KeyInfo ki in keysWeReallyWant)
                {
                    if (!ki.Revoked && !ki.Expired)
                    {
                        signingKey = ki;
                    }
                }

                // Keys matched the address, but all were revoked or expired, so signingKey stays
                // null and the send is cancelled.
                if (signingKey == null)
                {
                    MessageBox.Show((IWin32Window)WindowWrapper.GetOutlookMainWindowHandle(),
                        Res.Messages.msg_err_signing_keys_revoked_or_expired,
                        Res.Messages.msg_err_title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Stop);
                    e.Cancel = true;
                }
            }
            finally
            {
                // Releases every Outlook and RDO object the method may have obtained, including
                // those held after an early break or return.
                if (act != null)
                {
                    Marshal.ReleaseComObject(act);
                    act = null;
                }
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    act = null;
                }
                if (item != null)
                {
                    Marshal.ReleaseComObject(item);
                    item = null;
                }
                if (rAddressEntry != null)
                {
                    Marshal.ReleaseComObject(rAddressEntry);
                    rAddressEntry = null;
                }
                if (rAccount != null)
                {
                    Marshal.ReleaseComObject(rAccount);
                    rAccount = null;
                }
                if (rAccounts != null)
                {
                    Marshal.ReleaseComObject(rAccounts);
                    rAccounts = null;
                }
                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
            }
        }
    }

    /// <summary>
    /// Pair of flags for whether the outgoing copy is signed and whether it is encrypted.
    /// </summary>
    public class EOPGPOperations
    {
        public bool Sign { get; set; }
        public bool Encrypt { get; set; }

        public EOPGPOperations(bool sign, bool encrypt)
        {
            Sign = sign;
            Encrypt = encrypt;
        }
    }

    /// <summary>
    /// Wraps the chosen operations with a cancel flag; when CancelSending is true, ProcessAndSend
    /// cancels the event and ignores the operations.
    /// </summary>
    public class EOPGPOperationsSelectionResult
    {
        public EOPGPOperations EopgpOperations { get; set; }
        public bool CancelSending { get; set; }

        public EOPGPOperationsSelectionResult(EOPGPOperations eopgpOperations, bool cancelSending)
        {
            EopgpOperations = eopgpOperations;
            CancelSending = cancelSending;
        }
    }

    /// <summary>
    /// Pairs a temporary file path with the file name the attachment carries in the message.
    /// </summary>
    public class AttachmentTempFile
    {
        public string TempFilePath { get; set; }
        public string AttachmentFileName { get; set; }

        public AttachmentTempFile(string tempFilePath, string attachmentFileName)
        {
            TempFilePath = tempFilePath;
            AttachmentFileName = attachmentFileName;
        }
    }

}
