/*
 * Intercepts the sending of a mail item and, when the item's stored flags or the configured rules
 * ask for it, sends a signed and/or encrypted copy in place of the original. HandleItemSend drives
 * the flow: GetSendOptions settles the sign and encrypt flags, CreateWorkingCopy saves the item to
 * a temporary message file and moves it into a dedicated folder through the Redemption session,
 * and then the signing passphrase and the recipient keys are gathered. Finally the copy is
 * processed and sent, and the original send is cancelled. The original item is removed later:
 * ScheduleDeletion arms a 200 ms Windows Forms timer whose tick deletes the item and the temporary
 * file, retrying on COM errors. The fields isExplorerActive, tempMessageFile and itemToDelete
 * carry state from a send to that later tick, and each new send overwrites them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OL = Microsoft.Office.Interop.Outlook;
using RDO = Redemption;
using sIntPtr = System.IntPtr;
using sString = System.String;

namespace Support
{
    /// <summary>
    /// One instance keeps a single pending deletion, so a second ScheduleDeletion before the tick
    /// replaces the entry ID that the tick will use.
    /// </summary>
    internal class SecureMailSender
    {
        #region Member variables
        /// <summary>Used to sepcify the delay between attempts to access the store which contains our item </summary>
        private readonly System.Windows.Forms.Timer retryTimer;
        /// <summary>Explorer is active and Reading Pane is visible - call Display again after the rdo signing is done</summary>
        private bool isExplorerActive;
        /// <summary>Temporary message file that is deleted after processing</summary>
        private string tempMessageFile;
        /// <summary>Entry ID of the item that should be deleted</summary>
        private string itemToDelete;
        private OL.Inspector inspector;
        /// <summary>
        /// Counts COM-error retries in the timer tick. It is only incremented, so the three-retry
        /// budget is shared by every deletion this instance performs.
        /// </summary>
        private int attempt;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SecureMailSender));
        #endregion

        #region Constructors and destructor
        internal SecureMailSender()
        {
            // Passing the add-in container adds the timer to it, so the timer is disposed together
            // with that container.
            retryTimer = new System.Windows.Forms.Timer(BRAVAVO.AddinModule.CurrentInstance.GetContainer()); // create timer for delayed access to outlook restricted files
            retryTimer.Interval = 200; // define access delay - 200 ms by default
            retryTimer.Enabled = false; // switch off by default. Enable in method which throw exception
            retryTimer.Tick += OnRetryTimerTick;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs on the UI thread after the send handler has returned. It first brings the item back
        /// into the explorer when needed, then deletes the original item and the temporary message
        /// file.
        /// </summary>
        private void OnRetryTimerTick(object a, System.EventArgs e)
        {
            // The timer is stopped first so it cannot tick again while this work is running; only
            // the retry path starts it again.
            retryTimer.Stop();
            OL.Explorer oExplorer = null;
            try
            {
                if (isExplorerActive) // was explorer during encryption?
                {
                    oExplorer = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.ActiveExplorer(); // get available explorer
                    oExplorer.GetType().InvokeMember(Localization.ResourceStrings.Od(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, oExplorer, null); // bring email in the explorer
                    System.Threading.Thread.Sleep(200); // without the delay sometimes the ActiveInspector will be open after the next Marshal.Release operation
                }
                // The temporary file is removed only after DeleteItem succeeds. If DeleteItem
                // throws, the file is left for the retry tick.
                DeleteItem(itemToDelete); // delete the processed item
                if (!string.IsNullOrWhiteSpace(tempMessageFile)) // specified and exists?
                {
                    var oFileInfo = new System.IO.FileInfo(tempMessageFile);
                    if (oFileInfo.Exists)
                    {
                        oFileInfo.Delete();
                    }
                }
            }
            catch (COMException cex)
            {
                // COM errors, which can occur while the store is still busy, restart the timer.
                // With attempt at 0, 1 and 2 the tick is retried, and the fourth failure is
                // rethrown.
                log.Error(Localization.ResourceStrings.OE(), cex);
                if (attempt < 3) // specificated repeate limit not reached yet
                {
                    ++attempt;
                    retryTimer.Start(); // start again
                }
                else
                {
                    throw cex;
                }
            }
            catch (System.Exception ex)
            {
                // Any other exception is logged and rethrown without a retry.
                log.Error(Localization.ResourceStrings.OE(), ex);
                throw ex;
            }
            finally
            {
                if (oExplorer != null)
                {
                    Marshal.ReleaseComObject(oExplorer);
                    oExplorer = null;
                }
            }
        }

        /// <summary>
        /// Marks the item with the TO_DELETE user property set to the ResourceStrings.Z value,
        /// saves it, deletes it, and then passes the item's store ID to DelDeletedItem.
        /// </summary>
        private void DeleteItem(string entryId)
        {
            OL.Folder folder = null;
            OL.NameSpace NameSpace = null;
            OL.MailItem mailItem = null;
            try
            {
                NameSpace = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.Session;
                mailItem = NameSpace.GetItemFromID(entryId, System.Type.Missing) as OL.MailItem;
                folder = mailItem.Parent as OL.Folder;
                // The store ID is read before Delete, while the item's parent folder can still be
                // reached.
                string storeId = folder.StoreID;
                BRAVAVO.Logic.OL.OutlookUtility.SetUserProperty(mailItem, BRAVAVO.AddinModule.TO_DELETE, Localization.ResourceStrings.Z());
                mailItem.Save();
                mailItem.Delete();
                // The item is released and nulled inside the try so that the finally does not
                // release it a second time.
                Marshal.ReleaseComObject(mailItem);
                mailItem = null;
                BRAVAVO.Logic.OL.OutlookUtility.DelDeletedItem(storeId);
            }
            finally
            {
                if (folder != null)
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
                if (NameSpace != null)
                {
                    Marshal.ReleaseComObject(NameSpace);
                    NameSpace = null;
                }
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                    mailItem = null;
                }
            }
        }

        /// <summary>
        /// Only records the ID and starts the timer; the deletion itself happens on a later tick.
        /// </summary>
        internal void ScheduleDeletion(sString entryId)
        {
            itemToDelete = entryId;
            retryTimer.Start();
        }

        /// <summary>
        /// Returns the entry ID of a copy of the item, made by saving it as a Unicode message file,
        /// opening that file through Redemption and moving the message into the folder that
        /// GetOrCreateFolder supplies. Outlook and Redemption objects obtained here are released in
        /// the finally even when a step fails.
        /// </summary>
        private sString CreateWorkingCopy(OL.MailItem s)
        {
            RDO.RDOMail rdoMail = null;
            RDO.RDOMail movedMail = null;
            OL.MailItem inlineResponse = null;
            OL.Explorer explorer = null;
            RDO.RDOFolder rdoFolder = null;
            RDO.RDOSession rDOSession = null;
            sString tempFile = null;
            try
            {
                explorer = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
                // On these versions isExplorerActive is set only when the explorer property read
                // by reflection returns the very item being sent, matched by EntryID. On older
                // versions it is cleared.
                if (BRAVAVO.AddinModule.CurrentInstance.OutlookVersion >= BRAVAVO.OLVersions.OL2013)
                {
                    inlineResponse = explorer.GetType().InvokeMember(Localization.ResourceStrings.Y(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, explorer, null) as OL.MailItem;
                    if (inlineResponse != null && inlineResponse.EntryID == s.EntryID)
                    {
                        isExplorerActive = true; // restore explorer's InlinePreview later
                    }
                }
                else
                {
                    isExplorerActive = false;
                }
                // The temporary path is stored in tempMessageFile only after the message has been
                // opened from it, so the timer tick deletes this file later.
                tempFile = BRAVAVO.Logic.FileSystemUtility.GetTempFileName(Localization.ResourceStrings.Oe());
                s.SaveAs(tempFile, OL.OlSaveAsType.olMSGUnicode);
                rDOSession = BRAVAVO.AddinModule.CurrentInstance.RDOSession;
                rdoMail = rDOSession.GetMessageFromMsgFile(tempFile, false);
                tempMessageFile = tempFile;// remember the original location of the file - it should be deleted finally
                // The move places the copy in the returned folder, and the entry ID of the moved
                // message, not the file's, is what the caller looks up.
                rdoFolder = rDOSession.GetFolderFromID(OutlookStoreHelper.GetOrCreateFolder(Localization.ResourceStrings.Ns()));
                movedMail = rdoMail.Move(rdoFolder);
                movedMail.Save();
                return movedMail.EntryID; // entry ID of the copy that will be processed and sent
            }
            finally
            {
                if (rdoMail != null)
                {
                    Marshal.ReleaseComObject(rdoMail);
                    rdoMail = null;
                }
                if (movedMail != null)
                {
                    Marshal.ReleaseComObject(movedMail);
                    movedMail = null;
                }
                if (inlineResponse != null)
                {
                    Marshal.ReleaseComObject(inlineResponse);
                    inlineResponse = null;
                }
                if (explorer != null)
                {
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                }
                if (rDOSession != null)
                {
                    Marshal.ReleaseComObject(rDOSession);
                    rDOSession = null;
                }
                if (rdoFolder != null)
                {
                    Marshal.ReleaseComObject(rdoFolder);
                    rdoFolder = null;
                }
            }
        }

        /// <summary>
        /// Returns the passphrase for the sender's key, or sets Cancel when no usable sender key
        /// exists or the user declines to retry. keyInfo is filled in by TryGetSenderKey.
        /// </summary>
        private char[] GetSigningPassphrase(out BRAVAVO.Logic.PGP.KeyInfo keyInfo, OL.MailItem s, ref bool Cancel)
        {
            bool cancelPassphraseInput = false;
            char[] Passphrase = null;
            // The lookup runs on the entry ID, so TryGetSenderKey works on its own freshly fetched
            // item.
            Cancel = !TryGetSenderKey(out keyInfo, s.EntryID);

            if (Cancel)
            {
                return Passphrase;
            }

            var passphrases = BRAVAVO.Logic.PGP.PassphraseManager.Instance.ObtainPassphrases(keyInfo, new[] { keyInfo.LongKeyId }, ref cancelPassphraseInput, BRAVAVO.GUI.OperationsRequireingPassphrase.Sign);
            // If the passphrase prompt is cancelled, Passphrase stays null and the validity check
            // below still runs on it.
            if (!cancelPassphraseInput)
            {
                Passphrase = passphrases[keyInfo.LongKeyId];
            }
            string message = null;

            // A failed check removes the cached passphrase, so the next prompt asks the user again
            // instead of reusing the rejected one.
            if (!BRAVAVO.Logic.PGP.KeysUtility.IsPassphraseValidForKey(keyInfo.FilePath, Passphrase, ref message))
            {
                if (keyInfo != null)
                {
                    BRAVAVO.Logic.PGP.PassphraseManager.Instance.RemovePassphrases(new[] { keyInfo.LongKeyId });
                }
                if (MessageBox.Show(BRAVAVO.AddinModule.CurrentInstance.GetActiveWindow(), Localization.ResourceStrings.OF(), Localization.ResourceStrings.Of(), MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    // Answering Yes restarts the whole procedure, including the sender key lookup,
                    // and returns whatever that call produces.
                    return GetSigningPassphrase(out keyInfo, s, ref Cancel);
                }
                else
                {
                    Cancel = true;
                }
            }
            return Passphrase;
        }

        /// <summary>
        /// Returns true only when the processed copy was sent. In that case e.Cancel is also set so
        /// the original does not go out. A return of false with e.Cancel left false lets the normal
        /// send continue unchanged.
        /// </summary>
        internal bool HandleItemSend(OL.MailItem s, AddinExpress.MSO.ADXCancelEventArgs e)
        {
            OL.NameSpace NameSpace = null;
            char[] Passphrase = null;
            OL.MailItem mailItem = null;
            BRAVAVO.Logic.PGP.KeyInfo keyInfo = null;
            sString tempOutputLocation = null;
            bool deleteWorkingCopy = true;

            try
            {
                NameSpace = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.Session;

                // A cancelled decision stops the send before any copy is made, so the finally has
                // nothing to delete.
                var decision = GetSendOptions(s);

                if (decision.Cancel)
                {
                    e.Cancel = true;
                    return false;
                }

                var sa = decision.Options;

                // With neither flag set, e is left untouched and the item is sent as it is.
                if (!sa.Encrypt && !sa.Sign) // do nothing => standard operaion
                {
                    return false;
                }

                // From here on the copy is the item that gets processed. The original s is only
                // read for its account, its inspector and its entry ID.
                sString rdoEntryID = CreateWorkingCopy(s);
                mailItem = NameSpace.GetItemFromID(rdoEntryID) as OL.MailItem;

                // The account is copied so that the copy is sent through the same account as the
                // original.
                if (s.SendUsingAccount != null)
                {
                    mailItem.SendUsingAccount = s.SendUsingAccount;
                }

                // A signing failure sets e.Cancel, which makes the finally delete the working
                // copy.
                if (sa.Sign)
                {
                    bool cancel = false;
                    Passphrase = GetSigningPassphrase(out keyInfo, mailItem, ref cancel);
                    e.Cancel = cancel;
                }
                if (e.Cancel)
                {
                    return false;
                }

                bool signButtonWasUsed = false;
                List<Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey> recipientPublicKeys = null;
                if (sa.Encrypt)
                {
                    GetRecipientPublicKeys(out recipientPublicKeys, mailItem, e, s, ref signButtonWasUsed);
                    // If the user chose to send without encryption in the missing-key dialog,
                    // encryption is dropped and the copy continues with signing only when Sign is
                    // set.
                    sa.Encrypt = !signButtonWasUsed;
                    if (e.Cancel)
                    {
                        return false;
                    }
                }

                // The temporary name is used as an output directory. It is deleted recursively in
                // the finally whatever the outcome.
                tempOutputLocation = BRAVAVO.Logic.FileSystemUtility.GetTempFileName(null);

                BRAVAVO.Logic.EncryptSignFileResult encryptSignFileResult = null;

                // The option chooses between processing the message as an attachment and
                // processing the body in place. In the body mode, a successful run also processes
                // the attachments into a temporary directory, which is deleted at once.
                if (BRAVAVO.Options.Default.SendMultipartMessageAsAttachment)
                {
                    encryptSignFileResult = MailFileProcessor.EncryptSignMailAttachments(mailItem, sa.Sign, sa.Encrypt, recipientPublicKeys, keyInfo, Passphrase, tempOutputLocation);
                }
                else
                {
                    encryptSignFileResult = MailFileProcessor.EncryptSignMailBody(mailItem, sa.Sign, sa.Encrypt, recipientPublicKeys, keyInfo, Passphrase);

                    if (encryptSignFileResult != null && encryptSignFileResult.Success)
                    {
                        var info = MailFileProcessor.EncryptAttachmentsToTempDirectory(mailItem.EntryID, sa.Sign, sa.Encrypt, recipientPublicKeys, keyInfo, Passphrase);
                        if (info != null && info.Exists)
                        {
                            info.Delete(true);
                        }
                    }
                }
                // A null result cancels the send. deleteWorkingCopy is still true, so the copy is
                // removed in the finally.
                if (encryptSignFileResult == null)
                {
                    deleteWorkingCopy = true;
                    e.Cancel = true;
                    return false;
                }
                else if (encryptSignFileResult != null && encryptSignFileResult.Success)
                {
                    // Properties are purged and TNEF is adjusted before any key files are attached
                    // and the copy is sent.
                    BRAVAVO.Logic.OL.OutlookUtility.PurgeProps(mailItem);
                    BRAVAVO.Logic.OL.OutlookUtility.FixTNEF(mailItem);

                    string[] keyIds = sa.KeyIds;
                    if (keyIds != null && keyIds.Length != 0)
                    {
                        AttachKeyFiles(mailItem, sa.KeyIds);
                    }

                    // The copy is sent and the original send is cancelled.
                    mailItem.Send();
                    e.Cancel = true;

                    // The sent copy must not be deleted, so the finally skips DeleteItem.
                    deleteWorkingCopy = false;

                    // The confirmation text is chosen from the two flags: for example, encrypt
                    // true and sign false selects LocalizedText74, and both true selects
                    // LocalizedText75.
                    BRAVAVO.AddinModule.CurrentInstance.DisplayConfirmation(string.Format(StringResources.LocalizedText19(), sa.Encrypt ? (sa.Sign ? StringResources.LocalizedText75() : StringResources.LocalizedText74()) : (sa.Sign ? StringResources.LocalizedText79() : Localization.ResourceStrings.dP())));

                    // The original's inspector is stored on the add-in module before window
                    // message 2124 is posted to it.
                    BRAVAVO.AddinModule.CurrentInstance.olInspectorToClose = s.GetInspector;
                    BRAVAVO.AddinModule.CurrentInstance.SendMessage(2124, sIntPtr.Zero, sIntPtr.Zero);

                    // An item that was never saved has an empty EntryID, so it is saved first to
                    // get an ID that the timer tick can look up.
                    if (string.IsNullOrEmpty(s.EntryID))
                    {
                        s.Save();
                    }
                    ScheduleDeletion(s.EntryID);
                    return true;
                }
                else if (encryptSignFileResult != null && encryptSignFileResult.WrongPassphrase)
                {
                    // Removing the cached passphrase makes the next attempt prompt for it again.
                    if (keyInfo != null)
                    {
                        BRAVAVO.Logic.PGP.PassphraseManager.Instance.RemovePassphrases(new[] { keyInfo.LongKeyId });
                    }
                    e.Cancel = true;
                    MessageBox.Show(BRAVAVO.AddinModule.CurrentInstance.GetActiveWindow(), StringResources.LocalizedText27(), StringResources.LocalizedText59(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else
                {
                    e.Cancel = true;
                    return false;
                }
            }
            finally
            {
                // Runs on every exit path after the copy exists, and keeps the copy only when it
                // has been sent.
                if (deleteWorkingCopy && mailItem != null)
                {
                    DeleteItem(mailItem.EntryID);
                }
                if (!sString.IsNullOrWhiteSpace(tempOutputLocation))
                {
                    var dirInfo = new System.IO.DirectoryInfo(tempOutputLocation);
                    if (dirInfo.Exists)
                    {
                        dirInfo.Delete(true);
                    }
                }
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                    mailItem = null;
                }
                if (NameSpace != null)
                {
                    Marshal.ReleaseComObject(NameSpace);
                    NameSpace = null;
                }
            }
        }

        /// <summary>
        /// Attaches the key file of each keyring whose KeyId appears in t. IDs with no matching
        /// keyring are skipped silently, and two keyrings that share an ID are both attached.
        /// </summary>
        internal static void AttachKeyFiles(OL.MailItem s, string[] t)
        {
            List<BRAVAVO.Logic.PGP.KeyInfo> existingKeyrings = BRAVAVO.Logic.PGP.KeysUtility.GetExistingKeyrings(true, false);
            List<string> iDsToAdd = new List<string>(t);
            // The match is exact and case-sensitive, because List.Contains compares strings by
            // value.
            List<BRAVAVO.Logic.PGP.KeyInfo> keysToAdd = existingKeyrings.Where(key => iDsToAdd.Contains(key.KeyId)).ToList();

            OL.Attachments attachments = null;
            try
            {
                attachments = s.Attachments;
                foreach (BRAVAVO.Logic.PGP.KeyInfo info in keysToAdd)
                {
                    attachments.Add(info.FilePath);
                }
            }
            finally
            {
                if (attachments != null)
                {
                    Marshal.ReleaseComObject(attachments);
                    attachments = null;
                }
            }
        }

        /// <summary>
        /// Splits the stored property on newline characters and drops empty entries, so "A1\n\nB2"
        /// yields ["A1", "B2"]. A blank or missing property yields null.
        /// </summary>
        internal static sString[] GetAttachedKeyIds(OL.MailItem s)
        {
            sString userProperty = BRAVAVO.Logic.OL.OutlookUtility.GetUserProperty(s, BRAVAVO.AddinModule.PGP_ATTACH_KEYS_PROPERTY_NAME);
            sString[] keyIdsToAttach = null;
            if (!sString.IsNullOrWhiteSpace(userProperty))
            {
                keyIdsToAttach = userProperty.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            }
            return keyIdsToAttach;
        }

        /// <summary>
        /// Starts from the flags stored on the item, where a property counts as set only when it
        /// equals the ResourceStrings.Z value. Rules or a conflict dialog can then override those
        /// flags.
        /// </summary>
        internal SendDecision GetSendOptions(OL.MailItem s)
        {
            bool encrypt = Localization.ResourceStrings.Z() == BRAVAVO.Logic.OL.OutlookUtility.GetUserProperty(s, BRAVAVO.AddinModule.PGP_ENCRYPT_PROPERTY_NAME);
            bool sign = Localization.ResourceStrings.Z() == BRAVAVO.Logic.OL.OutlookUtility.GetUserProperty(s, BRAVAVO.AddinModule.PGP_SIGN_PROPERTY_NAME);
            sString[] keyIds = GetAttachedKeyIds(s); // key ids to attach

            // When both flags are already set, the rules are not evaluated.
            if (encrypt & sign) // did we already ask for sign and encrypt?
            {
                return new SendDecision(new SendOptions(true, true, keyIds), false);
            }

            // apply rules - get required settings according to rules
            BRAVAVO.Logic.RuleResult ruleResult = BRAVAVO.Logic.Rules.ProcessRules(s, encrypt, sign);
            // Rule flags are used directly only when rules apply, need no user action and agree
            // with the global settings. Any other case in which rules apply goes to the conflict
            // dialog.
            if (ruleResult.Any && !ruleResult.UserActionRequired && ruleResult.GlobalSettingsMatchRules)
            {
                return new SendDecision(new SendOptions(ruleResult.Sign, ruleResult.Encrypt, keyIds), false);// rules exist and are in line with global settings - return flags with proper values
            }
            else if (ruleResult.Any) // rule exists, ask the user to verify the conflict
            {
                // The dialog receives the rule result and whether it conflicts with the global
                // settings.
                var ruleConflictDialog = new BRAVAVO.GUI.RuleConflictDialog();
                ruleConflictDialog.AlwaysSign = ruleResult.AlwaysSign;
                ruleConflictDialog.AlwaysEncrypt = ruleResult.AlwaysEncrypt;
                ruleConflictDialog.ConflictWithGlobalSettings = !ruleResult.GlobalSettingsMatchRules;
                ruleConflictDialog.RuleResult = ruleResult;

                // Closing the dialog with anything other than OK cancels the send, just as the
                // dialog's own Cancel choice does.
                if (ruleConflictDialog.ShowDialog() == DialogResult.OK)
                {
                    if (ruleConflictDialog.RuleConflictDialogResult == BRAVAVO.GUI.RuleConflictDialogResult.Cancel)
                    {
                        return new SendDecision(new SendOptions(false, false, keyIds), true);
                    }
                    else if (ruleConflictDialog.RuleConflictDialogResult == BRAVAVO.GUI.RuleConflictDialogResult.Sign)
                    {
                        sign = true;
                        encrypt = false;
                    }
                    else if (ruleConflictDialog.RuleConflictDialogResult == BRAVAVO.GUI.RuleConflictDialogResult.Encrypt)
                    {
                        sign = false;
                        encrypt = true;
                    }
                    else if (ruleConflictDialog.RuleConflictDialogResult == BRAVAVO.GUI.RuleConflictDialogResult.SignAndEncrypt)
                    {
                        sign = true;
                        encrypt = true;
                    }
                    else if (ruleConflictDialog.RuleConflictDialogResult == BRAVAVO.GUI.RuleConflictDialogResult.SendUnsecured)
                    {
                        sign = false;
                        encrypt = false;
                    }
                    // A dialog result that matches none of the branches above keeps the flags read
                    // from the item.
                    return new SendDecision(new SendOptions(sign, encrypt, keyIds), false);
                }
                else
                {
                    return new SendDecision(new SendOptions(false, false, keyIds), true);
                }
            }
            else // no rules apply - return current handler state
            {
                // With no rules applying, the item's own flags decide.
                return new SendDecision(new SendOptions(sign, encrypt, keyIds), false);
            }
        }

        /// <summary>
        /// Sets recipientPublicKeys on success. On failure it sets it to null and uses e.Cancel and
        /// signButtonWasUsed to tell the caller whether to abort or to send without encryption.
        /// </summary>
        private void GetRecipientPublicKeys(out List<Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey> recipientPublicKeys, OL.MailItem s2, AddinExpress.MSO.ADXCancelEventArgs e, OL.MailItem s3, ref bool signButtonWasUsed)
        {
            signButtonWasUsed = false;

            log.DebugFormat(Localization.ResourceStrings.OG(), new object[0]);

            RDO.RDOMail rdoMail = null;
            List<Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey> list = null;
            try
            {
                rdoMail = BRAVAVO.AddinModule.CurrentInstance.RDOSession.GetMessageFromID(s2.EntryID);
                List<string> nonExistingKeyIds;
                // The IDs of recipient keys that were not found are collected in
                // nonExistingKeyIds.
                list = BRAVAVO.Logic.PGP.KeysUtility.GetRecipientPublicKeys(s2, out nonExistingKeyIds, false);

                log.DebugFormat(Localization.ResourceStrings.Og(), new object[0]);

                // When the option is on, the sender's own key joins the recipient list. If it is
                // missing, its ID is reported like a missing recipient key.
                if (BRAVAVO.Options.Default.EncryptSentWithSendersKey)
                {
                    string nonExistingKeyId;
                    Org.BouncyCastle.Bcpg.OpenPgp.PgpPublicKey sendersPublicKey = BRAVAVO.Logic.PGP.KeysUtility.GetSendersPublicKey(s3, out nonExistingKeyId);
                    if (sendersPublicKey != null)
                    {
                        list.Add(sendersPublicKey);
                    }
                    else
                    {
                        nonExistingKeyIds.Add(nonExistingKeyId);
                    }
                }

                // Because && binds tighter than ||, the dialog appears when the list is null or
                // empty, or when at least one key is missing.
                if (list == null || list.Count <= 0 || nonExistingKeyIds != null && nonExistingKeyIds.Count > 0)
                {
                    log.DebugFormat(Localization.ResourceStrings.OH(), new object[0]);
                    DialogResult dialogResult = MessageBox.Show(BRAVAVO.AddinModule.CurrentInstance.GetActiveWindow(), string.Format(StringResources.LocalizedText49() + Localization.ResourceStrings.Cm(), EShared.FormatUtility.StringListToCsv(nonExistingKeyIds)) + Localization.ResourceStrings.Cm() + StringResources.LocalizedText50(), StringResources.LocalizedText51(), MessageBoxButtons.YesNoCancel);
                    // Yes starts a server search for the missing keys and then still cancels this
                    // send; Cancel also cancels it.
                    if (dialogResult == DialogResult.Yes)
                    {
                        BRAVAVO.AddinModule.CurrentInstance.SearchSevrerForMissingRecipientKeys(nonExistingKeyIds);
                    }
                    else if (dialogResult == DialogResult.No)
                    {
                        // No lets the send continue, and signButtonWasUsed tells HandleItemSend to
                        // turn encryption off.
                        e.Cancel = false;
                        signButtonWasUsed = true;
                        recipientPublicKeys = null;
                        return;
                    }
                    e.Cancel = true;
                    recipientPublicKeys = null;
                    return;
                }
                recipientPublicKeys = list;
                log.DebugFormat(Localization.ResourceStrings.Oh(), new object[0]);
            }
            finally
            {
                if (rdoMail != null)
                {
                    Marshal.ReleaseComObject(rdoMail);
                    rdoMail = null;
                }
            }
        }

        /// <summary>
        /// Resolves the sender's SMTP address and picks a usable secret key for it. It shows an
        /// error and returns false when no key matches or none is usable.
        /// </summary>
        private bool TryGetSenderKey(out BRAVAVO.Logic.PGP.KeyInfo keyInfo, sString entryId)
        {
            OL.Account account = null;
            OL.NameSpace NameSpace = null;
            OL.MailItem mailItem = null;
            RDO.RDOSession rDOSession = null;
            RDO.RDOAccounts rDOAccounts = null;
            RDO.RDOAccount rDOAccount = null;
            RDO.RDOAddressEntry addressEntry = null;
            try
            {
                NameSpace = BRAVAVO.AddinModule.CurrentInstance.OutlookApp.Session;
                mailItem = NameSpace.GetItemFromID(entryId) as OL.MailItem;
                keyInfo = null;

                account = mailItem.SendUsingAccount;

                List<BRAVAVO.Logic.PGP.KeyInfo> existingKeyrings = BRAVAVO.Logic.PGP.KeysUtility.GetExistingKeyrings(false, true);

                sString senderAddress = null;

                log.DebugFormat(Localization.ResourceStrings.OI(), account == null);

                // Sources are tried in order: the sending account's SMTP address, then
                // SenderEmailAddress when its type does not match ResourceStrings.Oj, then a scan
                // of the Redemption accounts.
                if (account != null && account.SmtpAddress != null)
                {
                    log.DebugFormat(Localization.ResourceStrings.Oi(), account.SmtpAddress == null);
                    log.DebugFormat(Localization.ResourceStrings.OJ(), account.SmtpAddress);
                    senderAddress = account.SmtpAddress;
                }
                else if (mailItem.SenderEmailAddress != null && mailItem.SenderEmailType.ToUpper() != Localization.ResourceStrings.Oj())
                {
                    senderAddress = mailItem.SenderEmailAddress;
                }
                else
                {
                    // The scan looks for the account whose current user has the same Address as
                    // the item's sender and takes that entry's SMTP address. If none matches,
                    // senderAddress stays null.
                    log.DebugFormat(Localization.ResourceStrings.OK(), new object[0]);
                    rDOSession = BRAVAVO.AddinModule.CurrentInstance.RDOSession;
                    rDOAccounts = rDOSession.Accounts;

                    // The accounts collection is indexed from 1 up to Count inclusive.
                    for (int i = 1; i <= rDOAccounts.Count; i++)
                    {
                        rDOAccount = rDOAccounts[i];
                        addressEntry = rDOAccount.CurrentUser;
                        if (addressEntry != null && addressEntry.Address == mailItem.SenderEmailAddress)
                        {
                            senderAddress = addressEntry.SMTPAddress;
                            break;
                        }

                        // otherwise release and go to the next account
                        if (addressEntry != null)
                        {
                            Marshal.ReleaseComObject(addressEntry);
                            addressEntry = null;
                        }
                        Marshal.ReleaseComObject(rDOAccount);
                        rDOAccount = null;
                    }
                }

                log.DebugFormat(Localization.ResourceStrings.Ok(), mailItem.SenderEmailAddress == null);
                log.DebugFormat(Localization.ResourceStrings.OL(), mailItem.SenderEmailAddress);

                // If no address was found, senderAddress is null and no key matches. The
                // match is a substring test, so a key for a longer address containing this one
                // also qualifies.
                List<BRAVAVO.Logic.PGP.KeyInfo> filteredKeys = existingKeyrings.Where(key => senderAddress != null && key.UserId.ToLower().Contains(senderAddress.ToLower())).ToList();

                // Reached when no keyring user ID contains the address, which always happens when
                // no address was found.
                if (filteredKeys == null || filteredKeys.Count <= 0)
                {
                    MessageBox.Show(BRAVAVO.AddinModule.CurrentInstance.GetActiveWindow(), string.Format(StringResources.LocalizedText41(), senderAddress), StringResources.LocalizedText59(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Each key that is neither revoked nor expired overwrites the previous pick, so
                // the last such key wins: for keys valid A, revoked B and valid C, C is chosen.
                foreach (BRAVAVO.Logic.PGP.KeyInfo key in filteredKeys)
                {
                    if (!key.Revoked && !key.Expired)
                    {
                        keyInfo = key;
                    }
                }
                if (keyInfo == null)
                {
                    MessageBox.Show(BRAVAVO.AddinModule.CurrentInstance.GetActiveWindow(), StringResources.LocalizedText58(), StringResources.LocalizedText59(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                return true;
            }
            finally
            {
                // After a break in the account loop, rDOAccount and addressEntry are still held,
                // so they are released here.
                if (account != null)
                {
                    Marshal.ReleaseComObject(account);
                    account = null;
                }
                if (NameSpace != null)
                {
                    Marshal.ReleaseComObject(NameSpace);
                    account = null;
                }
                if (mailItem != null)
                {
                    Marshal.ReleaseComObject(mailItem);
                    mailItem = null;
                }
                if (rDOAccount != null)
                {
                    Marshal.ReleaseComObject(rDOAccount);
                    rDOAccount = null;
                }
                if (rDOAccounts != null)
                {
                    Marshal.ReleaseComObject(rDOAccounts);
                    rDOAccounts = null;
                }
                if (rDOSession != null)
                {
                    Marshal.ReleaseComObject(rDOSession);
                    rDOSession = null;
                }
                if (addressEntry != null)
                {
                    Marshal.ReleaseComObject(addressEntry);
                    addressEntry = null;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the sign and encrypt flags and the key IDs to attach. Encrypt is settable because
    /// HandleItemSend can turn encryption off after the user's choice.
    /// </summary>
    internal class SendOptions
    {
        internal bool Sign { get; set; }
        internal bool Encrypt { get; set; }
        internal sString[] KeyIds { get; set; }

        /// <summary>
        /// The constructor takes sign before encrypt, which is the reverse of the property order
        /// above.
        /// </summary>
        internal SendOptions(bool sign, bool encrypt, sString[] keyIds)
        {
            KeyIds = keyIds;
            Sign = sign;
            Encrypt = encrypt;
        }
    }

    /// <summary>
    /// Pairs the chosen options with a flag telling HandleItemSend to cancel the send.
    /// </summary>
    internal class SendDecision
    {
        internal SendOptions Options { get; set; }
        /// <summary>
        /// When true, HandleItemSend cancels the send and does not read Options.
        /// </summary>
        internal bool Cancel { get; set; }

        internal SendDecision(SendOptions options, bool cancel)
        {
            Options = options;
            Cancel = cancel;
        }
    }
}
