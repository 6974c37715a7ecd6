/*
 * Handles Outlook item events for one mail item through Add-in Express. Reply, reply-all and
 * forward pass the item and the new response to OutlookUtility.ProcessMailItem and copy its cancel
 * flag back. Opening a sent item that is not yet marked processed runs AttachmentDecryptor. It may
 * then show a SecurityWarningDialog built from the Options warning switches, display the decrypted
 * copy in place of the original, and schedule an inspector status with the summary. Sending runs
 * SecureMailSender, then attaches key files and cleans up properties, with InSendEventProc raised
 * for the whole handler.
 */
using System;
using System.Windows.Forms;
using log4net;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Localization;
using Microsoft.Win32;
using System.Diagnostics;
using BRAVAVO.GUI;
using Support;

using BRAVAVO.Logic.OL;
using AddinExpress.MSO;
using AddinExpress;
using Org.BouncyCastle.Bcpg.OpenPgp;
using EShared;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BRAVAVO
{
    public class OutlookItemEventsClass1 : ADXOutlookItemEvents
    {
        public OutlookItemEventsClass1(ADXAddinModule module) : base(module) { }
        /// <summary>
        /// The three response handlers differ only in the two flags they pass: forward passes
        /// true,false; reply passes false,false; and reply-all passes false,true.
        /// </summary>
        public override void ProcessForward(object forward, ADXCancelEventArgs e)
        {
            bool cancel = false;
            // The as cast yields null for items that are not MailItem, and ProcessMailItem then
            // receives that null.
            Outlook.MailItem item = ItemObj as Outlook.MailItem;
            OutlookUtility.ProcessMailItem(item, ref cancel, true, false, forward as Outlook.MailItem);
            e.Cancel = cancel;
            return;
        }

        public override void ProcessOpen(ADXCancelEventArgs e)
        {
            Outlook.MailItem mo = (Outlook.MailItem)ItemObj;
            // Declared outside the try so the finally block can dispose it on every exit path. On
            // the early returns it is still null.
            var decVer = (AttachmentDecryptor)null;
            try
            {
                // The processed flag is written onto each decrypted copy below. An item carrying
                // it returns here, and its open goes ahead without decryption.
                if (OutlookUtility.GetUserProperty(mo, AddinModule.EOPGP_PROCESSED) == ResourceStrings.ProcessedFlag())
                    return;
                var newWindowItem = (Outlook.MailItem)null;
                // Items not yet sent are opened without processing.
                if (!mo.Sent)
                    return;

                decVer = new AttachmentDecryptor();

                DecryptionSummary decVerResult = decVer.DecryptVerifyOutlookMessage(mo, false);

                // A null summary falls through to the last else branch, which schedules the
                // inspector status with null.
                if (decVerResult != null)
                {
                    if (decVerResult.Verification.Decrypted.HasValue)
                    {
                        if (decVerResult.Verification.Decrypted.Value)
                        {
                            // Each warning is collected only when its Options switch is on, and
                            // showWarning becomes true if any was added. For example, a message
                            // with no MDC (WarnNoMDC on) and an invalid signature
                            // (WarnSignatureInvalid on) gives a dialog with two entries.
                            bool showWarning = false;
                            bool replaceMessage = true;
                            var warnings = new List<SecurityWarningInfo>();
                            if (!decVerResult.Verification.IntegrityProtected && Options.Default.WarnNoMDC)
                            {
                                showWarning = true;
                                warnings.Add(new SecurityWarningInfo(ResourceStrings.NoMDC(), SecurityWaningKind.NoMDC));
                            }
                            if (decVerResult.Verification.IntegrityProtected && !decVerResult.Verification.IntegrityVerified && Options.Default.WarnMDCInvalid)
                            {
                                showWarning = true;
                                warnings.Add(new SecurityWarningInfo(ResourceStrings.InvalidMDC(), SecurityWaningKind.InvalidMDC));
                            }
                            if (decVerResult.Verification.Verified.HasValue)
                            {
                                if (!decVerResult.Verification.Verified.Value && Options.Default.WarnSignatureInvalid)
                                {
                                    showWarning = true;
                                    warnings.Add(new SecurityWarningInfo(ResourceStrings.InvalidSignatureLong(), SecurityWaningKind.InvalidSignature));
                                }
                            }
                            // A Verified with no value gets the no-signature text, while a false
                            // value was handled above with the invalid-signature text.
                            if (!decVerResult.Verification.Verified.HasValue && Options.Default.WarnNoSignature)
                            {
                                warnings.Add(new SecurityWarningInfo(StringResources.LocalizedText94(), SecurityWaningKind.NoSignature));
                                showWarning = true;
                            }
                            if (showWarning)
                            {
                                SecurityWarningDialog secWarning = new SecurityWarningDialog();
                                secWarning.Warnings = warnings;

                                // Only Abort keeps the decrypted copy from being shown. Any other
                                // result, including closing the dialog, goes on to display it.
                                var result = secWarning.ShowDialog(AddinModule.CurrentInstance.GetActiveWindow());
                                if (result == DialogResult.Abort)
                                {
                                    replaceMessage = false;
                                }
                            }
                            // In this decrypted branch the original open is cancelled in both
                            // outcomes, including after Abort.
                            e.Cancel = true;
                            if (replaceMessage)
                            {
                                // Stamps the copy before displaying it, so a later open of that
                                // copy returns at the processed check instead of being decrypted
                                // again. Save then persists the copy together with that flag.
                                newWindowItem = decVer.DecryptedItemUI;
                                OutlookUtility.SetUserProperty(newWindowItem, AddinModule.EOPGP_PROCESSED, ResourceStrings.ProcessedFlag());
                                log.DebugFormat(ResourceStrings.DisplayDecryptedItemLog(), 1);
                                ((Outlook._MailItem)newWindowItem).Display();
                                ((Outlook._MailItem)newWindowItem).Save();
                            }
                            else
                            {
                                // After Abort the prepared copy is discarded without saving and
                                // its COM reference is released. newWindowItem stays null, so no
                                // status is scheduled.
                                if (decVer.DecryptedItemUI != null)
                                {
                                    ((Outlook._MailItem)decVer.DecryptedItemUI).Close(Outlook.OlInspectorClose.olDiscard);
                                    Marshal.ReleaseComObject(decVer.DecryptedItemUI);
                                }
                            }
                        }
                        else
                        {
                            // Failed decryption keeps the original item as the status target,
                            // shows the failure report and cancels the open.
                            newWindowItem = mo;
                            log.DebugFormat(ResourceStrings.NotDecryptedLog());
                            AddinModule.CurrentInstance.ShowReport(StringResources.LocalizedText39() + decVerResult.Verification.Message,
                                ResourceStrings.SecurityPrompt());
                            e.Cancel = true;
                        }
                    }

                    else if (decVerResult.Verification.Verified.HasValue)
                    {
                        // Signed but not encrypted: only an invalid signature is checked here.
                        bool showWarning = false;
                        bool replaceMessage = true;
                        var warnings = new List<SecurityWarningInfo>();
                        if (!decVerResult.Verification.Verified.Value && Options.Default.WarnSignatureInvalid)
                        {
                            showWarning = true;
                            warnings.Add(new SecurityWarningInfo(ResourceStrings.InvalidSignatureLong(), SecurityWaningKind.InvalidSignature));
                        }
                        if (showWarning)
                        {
                            SecurityWarningDialog secWarning = new SecurityWarningDialog();
                            secWarning.Warnings = warnings;

                            var result = secWarning.ShowDialog(AddinModule.CurrentInstance.GetActiveWindow());
                            if (result == DialogResult.Abort)
                            {
                                replaceMessage = false;
                            }
                        }
                        if (replaceMessage)
                        {
                            newWindowItem = decVer.DecryptedItemUI;
                            OutlookUtility.SetUserProperty(newWindowItem, AddinModule.EOPGP_PROCESSED, ResourceStrings.ProcessedFlag());
                            log.DebugFormat(ResourceStrings.DisplayDecryptedItemLog(), 5);

                            ((Outlook._MailItem)newWindowItem).Display();

                            ((Outlook._MailItem)newWindowItem).Save();
                            // Unlike the decrypted branch, the open is cancelled only when the
                            // copy is displayed. After Abort, the original opens normally.
                            e.Cancel = true;
                        }
                        else
                        {
                            if (decVer.DecryptedItemUI != null)
                            {
                                ((Outlook._MailItem)decVer.DecryptedItemUI).Close(Outlook.OlInspectorClose.olDiscard);
                                Marshal.ReleaseComObject(decVer.DecryptedItemUI);
                            }
                        }

                    }

                    // When neither Decrypted nor Verified has a value, newWindowItem is null and
                    // no status is scheduled.
                    if (newWindowItem != null)
                    {
                        Outlook.Inspector newWindow = null;

                        try
                        {
                            // If reading GetInspector throws InvalidComObjectException, the
                            // handler falls back to whichever inspector is currently active.
                            newWindow = (Outlook.Inspector)((Outlook._MailItem)newWindowItem).GetInspector;
                        }
                        catch (InvalidComObjectException)
                        {
                            log.Debug(ResourceStrings.InspectorUnavailableLog());
                            newWindow = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                        }

                        AddinModule.CurrentInstance.ScheduleInspectorStatus(newWindow, decVerResult);

                    }
                }
                else
                {
                    // Null summary: the status is scheduled for the original item's inspector with
                    // a null summary.
                    Outlook.Inspector inspector = ((Outlook._MailItem)mo).GetInspector;
                    AddinModule.CurrentInstance.ScheduleInspectorStatus(inspector, decVerResult);
                }
            }
            finally
            {
                // Runs after the decrypted copy has been displayed and saved, and also on the
                // early returns.
                if (decVer != null)
                {
                    decVer.Dispose();
                    decVer = null;
                }


            }
        }

       
        public override void ProcessReply(object response, ADXCancelEventArgs e)
        {
            bool cancel = false;
            Outlook.MailItem item = ItemObj as Outlook.MailItem;
            OutlookUtility.ProcessMailItem(item, ref cancel, false, false, response as Outlook.MailItem);
            e.Cancel = cancel;

            return;
        }

        public override void ProcessReplyAll(object response, ADXCancelEventArgs e)
        {
            bool cancel = false;
            Outlook.MailItem item = ItemObj as Outlook.MailItem;
            OutlookUtility.ProcessMailItem(item, ref cancel, false, true, response as Outlook.MailItem);
            e.Cancel = cancel;
        }
        /// <summary>
        /// Processes an outgoing message before it is sent.
        /// </summary>
        /// <param name="e">Send EventArgs</param>
        public override void ProcessSend(ADXCancelEventArgs e)
        {

            // Raised before any work and lowered in the finally block, so it is true exactly while
            // this handler runs, whichever path it leaves by.
            AddinModule.CurrentInstance.InSendEventProc = true;

            Outlook.MailItem item = null;

            try
            {

                item = ItemObj as Outlook.MailItem;


                SecureMailSender sendProcessor = new SecureMailSender();

                // The extra steps run only when HandleItemSend returns false and the send has not
                // been cancelled.
                if (!sendProcessor.HandleItemSend(item, e))
                {
                    if (!e.Cancel)
                    {
                        // Key files are attached only when the item lists at least one key ID. A
                        // null or empty result skips them.
                        var keyIds = SecureMailSender.GetAttachedKeyIds(item);

                        if (keyIds != null && keyIds.Length > 0)
                        {

                            SecureMailSender.AttachKeyFiles(item, keyIds);
                        }


                        // The property purge and the TNEF step are each wrapped separately. A
                        // failure in either is logged without cancelling the send and does not
                        // stop the other step.
                        try
                        {
                            OutlookUtility.PurgeProps(item);

                        }
                        catch (Exception ex)
                        {
                            log.Error(ResourceStrings.SendCleanupErrorLog(), ex);
                        }

                        try
                        {
                            OutlookUtility.FixTNEF(item);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ResourceStrings.SendCleanupErrorLog(), ex);

                        }

                    }
                }

            }

            catch (PublicKeyNotFoundException pke)
            {
                // With no recipient list, only the message is shown. With a list, answering Yes
                // starts a key server search for those recipients.
                if (pke.NoKeyRecipients == null)
                    MessageBox.Show(AddinModule.CurrentInstance.GetActiveWindow(), pke.Message, StringResources.LocalizedText38(), MessageBoxButtons.YesNo);
                else if (MessageBox.Show(AddinModule.CurrentInstance.GetActiveWindow(),
                    pke.Message + ResourceStrings.Separator() + StringResources.LocalizedText50(), StringResources.LocalizedText38(),
                    MessageBoxButtons.YesNo) == DialogResult.Yes)

                {

                    AddinModule.CurrentInstance.SearchSevrerForMissingRecipientKeys(pke.NoKeyRecipients);
                    e.Cancel = true;
                }

                // The send is cancelled for a missing key whatever the user answers.
                e.Cancel = true;
            }
            catch (PgpException pex)
            {
                // PGP failures and any other exception also cancel the send, log the error and
                // show a message.
                e.Cancel = true;
                log.Error(ResourceStrings.PgpSendErrorLog(), pex);
                MessageBox.Show(AddinModule.CurrentInstance.GetActiveWindow(), StringResources.LocalizedText27(), StringResources.LocalizedText59(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            catch (Exception ex)
            {
                e.Cancel = true;

                log.Error(ResourceStrings.SendErrorLog(), ex);
                MessageBox.Show(StringResources.LocalizedText62());

            }
            finally
            {
                AddinModule.CurrentInstance.InSendEventProc = false;
            }
        }




        /// <summary>
        /// Reads a member of the COM item through late binding. The name is built from the
        /// DispIdFormat resource and the constant, and InvokeMember is asked for a method call or
        /// property get. The result is cast to bool, and any exception is passed on to the caller.
        /// </summary>
        public bool IsItemModified(object item)
        {
            const int OutlookObject_Modified = 61476;
            Type type = item.GetType();
            string name = string.Format(ResourceStrings.DispIdFormat(), OutlookObject_Modified);
            try
            {

                return (bool)type.InvokeMember(name, System.Reflection.BindingFlags.InvokeMethod |
                    System.Reflection.BindingFlags.GetProperty, null, item, null);

            }
            catch (System.Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// This override and those below have empty bodies, so those events proceed without any
        /// handling here.
        /// </summary>
        public override void ProcessBeforeAttachmentRead(object attachment, ADXCancelEventArgs e)
        {

        }

        public override void ProcessBeforeAttachmentSave(object attachment, ADXCancelEventArgs e)
        {

        }

        public override void ProcessPropertyChange(string name)
        {

        }

        public override void ProcessRead()
        {

        }

        public override void ProcessWrite(ADXCancelEventArgs e)
        {

        }

        public override void ProcessBeforeDelete(object item, ADXCancelEventArgs e)
        {

        }

        public override void ProcessAttachmentRemove(object attachment)
        {

        }

        public override void ProcessBeforeAttachmentAdd(object attachment, ADXCancelEventArgs e)
        {

        }

        public override void ProcessBeforeAttachmentPreview(object attachment, ADXCancelEventArgs e)
        {

        }

        public override void ProcessBeforeAttachmentWriteToTempFile(object attachment, ADXCancelEventArgs e)
        {

        }

        public override void ProcessUnload()
        {

        }

        public override void ProcessBeforeAutoSave(ADXCancelEventArgs e)
        {

        }

        public override void ProcessBeforeRead()
        {

        }

        public override void ProcessAfterWrite()
        {

        }

        public override void ProcessAttachmentAdd(object attachment)
        {

        }

        public override void ProcessAttachmentRead(object attachment)
        {

        }

        public override void ProcessBeforeCheckNames(ADXCancelEventArgs e)
        {

        }

        public override void ProcessClose(ADXCancelEventArgs e)
        {

        }

        public void ProcessClose(ref bool cancel)
        {

        }

        public void ProcessClose()
        {

        }

        public override void ProcessCustomAction(object action, object response, ADXCancelEventArgs e)
        {

        }

        public override void ProcessCustomPropertyChange(string name)
        {

        }

        /// <summary>
        /// One logger shared by every instance of the class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(OutlookItemEventsClass1));
    }


    /// <summary>
    /// Holds major Outlook version numbers as static fields. The constructor adds nothing, since
    /// all members are static.
    /// </summary>
    public class OLVersions
    {
        public OLVersions() { }
        public static int OL2016 = 16; //12 2007 //14 2010 // 15 2013
        public static int OL2013 = 15; //15 2013 //14 2010 // 12 2007 
        public static int OL2010 = 14; //15 2013 //14 2010 // 12 2007 
        public static int OL2007 = 12; //15 2013 //14 2010 // 12 2007 
    }
}
