/*
 * Static helpers that sit between the add-in and Outlook, working partly through the Outlook
 * object model and partly through Redemption's RDO and Safe* wrappers. They read and write named
 * user properties on mail items, list mail accounts, copy and resolve recipients, and turn
 * recipient entries (including one level of distribution-list members) into SMTP address strings.
 * They also write message bodies to temporary files and change low-level MAPI properties. The
 * decryption methods build a reply or forward from a decrypted copy and pass back a stop flag
 * through a ref parameter. Almost every method releases the COM objects it obtained in a finally
 * block, so Outlook does not keep references to items, recipients or sessions after the call
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System.Diagnostics;
using MimeKit;
using BRAVAVO.Logic.QLM;
using log4net;
using Localization;
using Support;

namespace BRAVAVO.Logic.OL
{
    /// <summary>
    /// Holds no instance state; the only shared member is the logger, and every public entry point
    /// gets its Outlook or Redemption session from AddinModule.CurrentInstance unless one is passed
    /// in.
    /// </summary>
    public class OutlookUtility
    {
        /// <summary>
        /// One logger for the whole class, named after the type, used both for trace lines around
        /// property access and for the errors these helpers swallow.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(OutlookUtility));
        #region User properties
        /// <summary>
        /// Returns the named user property of an Outlook item as text, or null. Null comes back
        /// when the property is absent and also when anything throws, including a property whose
        /// Value is null, since calling ToString on it fails inside the try. Callers cannot tell
        /// these cases apart.
        /// </summary>
        public static string GetUserProperty(Microsoft.Office.Interop.Outlook.MailItem mailItem, string propName)
        {
            log.Debug(ResourceStrings.ON());
            UserProperties props = null;
            UserProperty prop = null;
            try
            {
                // The cast to the _MailItem interface reaches UserProperties without going through
                // the event-bearing coclass interface.
                props = ((Microsoft.Office.Interop.Outlook._MailItem)mailItem).UserProperties;
                prop = props.Find(propName, Type.Missing);
                if (prop != null)
                {
                    // Values of any stored type are turned into their string form here, so a
                    // numeric or date property comes back in its ToString rendering.
                    return prop.Value.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return null;
            }
            finally
            {
                // The property is released before the collection it came from, and both are
                // released on every path, including the early returns inside the try.
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }
                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                }
            }
        }
        /// <summary>
        /// Does the same as the Outlook overload, but for a Redemption RDOMail. DelDeletedItem uses
        /// it to test items it reached through RDO without building an Outlook item for each one.
        /// </summary>
        public static string GetUserProperty(RDOMail mailItem, string propName)
        {
            log.Debug(ResourceStrings.ON());
            RDOUserProperties props = null;
            RDOUserProperty prop = null;
            try
            {
                props = mailItem.UserProperties;
                // Find looks the property up by name; a missing name gives null and leads to the
                // null result.
                prop = props.Find(propName, Type.Missing);
                if (prop != null)
                    return prop.Value.ToString();
                else
                    return null;
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
                return null;
            }
            finally
            {
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }
                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                }
            }
        }

        /// <summary>
        /// Writes a string user property, creating it as an olText property when it does not exist
        /// yet. Existing properties are overwritten in place, whatever their declared type. The
        /// item is not saved here, so the change lasts only if the caller or Outlook saves it.
        /// Failures are logged and swallowed.
        /// </summary>
        public static void SetUserProperty(MailItem mi, string propertyName, string value)
        {
            log.Debug(ResourceStrings.OO());
            UserProperties props = null;
            UserProperty prop = null;
            try
            {
                props = ((Microsoft.Office.Interop.Outlook._MailItem)mi).UserProperties;
                prop = props.Find(propertyName, Type.Missing);
                if (prop != null)
                {
                    prop.Value = value;
                }
                else
                {
                    // The false argument keeps the new property off the folder's field list, so
                    // only this item carries it.
                    prop = props.Add(propertyName, OlUserPropertyType.olText, false, Type.Missing);
                    prop.Value = value;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            finally
            {
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }
                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                }
            }
            log.Debug(ResourceStrings.Oo());
        }

        /// <summary>
        /// Redemption counterpart of the setter above, with the same find-or-add rule and the same
        /// lack of a save.
        /// </summary>
        public static void SetUserProperty(RDOMail mi, string propertyName, string value)
        {
            log.Debug(ResourceStrings.OO());
            RDOUserProperties props = null;
            RDOUserProperty prop = null;
            try
            {
                props = mi.UserProperties;
                prop = props.Find(propertyName, Type.Missing);
                if (prop != null)
                {
                    prop.Value = value;
                }
                else
                {
                    // Uses Redemption's own enum value for a text property, so the stored type
                    // matches the Outlook overload.
                    prop = props.Add(propertyName, rdoUserPropertyType.olText, false, Type.Missing);
                    prop.Value = value;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            finally
            {
                if (prop != null)
                {
                    Marshal.ReleaseComObject(prop);
                }
                if (props != null)
                {
                    Marshal.ReleaseComObject(props);
                }
            }
            log.Debug(ResourceStrings.Oo());
        }
        #endregion

        #region Outlook accounts

        /// <summary>
        /// Lists every account in the current Outlook profile as a formatted string built from the
        /// OP template, the account user name and the account SMTP address. An empty profile gives
        /// an empty list. No exception is caught: errors go to the caller after the finally block
        /// has released what was obtained.
        /// </summary>
        public static List<string> ListAccounts()
        {
            NameSpace session = null;
            Accounts accounts = null;
            Account acc = null;
            List<string> results = new List<string>();
            try
            {
                session = AddinModule.CurrentInstance.OutlookApp.Session;
                accounts = ((Microsoft.Office.Interop.Outlook._NameSpace)session).Accounts;
                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= ((Microsoft.Office.Interop.Outlook._Accounts)accounts).Count; i++)
                {
                    // Each account is released inside the loop once its two values have been read,
                    // so only one account object is alive at a time.
                    acc = ((Microsoft.Office.Interop.Outlook._Accounts)accounts)[i];
                    results.Add(String.Format(ResourceStrings.OP(), ((Microsoft.Office.Interop.Outlook._Account)acc).UserName, ((Microsoft.Office.Interop.Outlook._Account)acc).SmtpAddress));
                    if (acc != null)
                    {
                        Marshal.ReleaseComObject(acc);
                    }
                }
                return results;
            }
            finally
            {
                if (accounts != null)
                {
                    Marshal.ReleaseComObject(accounts);
                }
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                }
                if (acc != null)
                {
                    Marshal.ReleaseComObject(acc);
                }
            }
        }

        /// <summary>
        /// Lists accounts through the add-in's shared Redemption session, delegating the
        /// per-account work to the overload that takes a session.
        /// </summary>
        public static List<string> ListAccountsRDO()
        {
            RDOSession session = null;

            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                return ListAccountsRDO(session);
            }
            finally
            {
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                }
            }
        }

        /// <summary>
        /// Lists accounts with a freshly created Redemption session that is independent of the
        /// running Outlook session. Logon with no arguments opens the default profile. Logoff and
        /// release run in finally, so the session is closed even when listing fails.
        /// </summary>
        public static List<string> ListAccountsRDODisconnected()
        {
            RDOSession session = null;

            try
            {
                session = RedemptionLoader.new_RDOSession();
                session.Logon();
                return ListAccountsRDO(session);
            }
            finally
            {
                if (session != null)
                {
                    session.Logoff();
                    Marshal.ReleaseComObject(session);
                }
            }
        }

        /// <summary>
        /// Handles only three account kinds: POP3, IMAP and Exchange. Any other account type adds
        /// nothing, so the list can be shorter than accounts.Count. POP3 and IMAP use the account's
        /// user name and SMTP address. Exchange uses the name and SMTP address of the current
        /// user's address entry.
        /// </summary>
        public static List<string> ListAccountsRDO(RDOSession session)
        {
            RDOAccounts accounts = null;
            RDOAccount acc = null;
            RDOAddressEntry addrEntry = null;
            List<string> results = new List<string>();

            try
            {
                // Redemption collections are also 1-based.
                accounts = session.Accounts;
                for (int i = 1; i <= accounts.Count; i++)
                {
                    acc = accounts[i];
                    if (acc.AccountType == rdoAccountType.atPOP3)
                    {
                        results.Add(String.Format(ResourceStrings.OP(), ((RDOPOP3Account)acc).UserName, ((RDOPOP3Account)acc).SMTPAddress));
                    }
                    else if (acc.AccountType == rdoAccountType.atIMAP)
                    {
                        results.Add(String.Format(ResourceStrings.OP(), ((RDOIMAPAccount)acc).UserName, ((RDOIMAPAccount)acc).SMTPAddress));
                    }
                    else if (acc.AccountType == rdoAccountType.atExchange)
                    {
                        // An Exchange account exposes no user name of its own here, so the current
                        // user's address entry supplies both values.
                        addrEntry = ((RDOExchangeAccount)acc).CurrentUser;
                        results.Add(String.Format(ResourceStrings.OP(), addrEntry.Name, addrEntry.SMTPAddress));
                    }
                    if (acc != null)
                    {
                        Marshal.ReleaseComObject(acc);
                        // Setting the variables to null after release keeps the finally block from
                        // releasing the same object a second time when the loop ends normally.
                        acc = null;
                    }
                    if (addrEntry != null)
                    {
                        Marshal.ReleaseComObject(addrEntry);
                        addrEntry = null;
                    }
                }
                return results;
            }
            finally
            {
                if (accounts != null)
                {
                    Marshal.ReleaseComObject(accounts);
                }
                if (acc != null)
                {
                    Marshal.ReleaseComObject(acc);
                }
                if (addrEntry != null)
                {
                    Marshal.ReleaseComObject(addrEntry);
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies every recipient of an Outlook item onto a Redemption message, then resolves them
        /// all. The source is reopened through RDO by EntryID, so it must have an entry ID the
        /// session can open. Errors are logged with the Op text and not rethrown, so a failure can
        /// leave dest with only some recipients. dest is not saved here.
        /// </summary>
        public static void CopyRecipients(MailItem source, RDOMail dest)
        {
            RDORecipients recipients = null;
            RDOSession session = null;
            RDOMail srcmi = null;
            RDORecipients recipients2 = null;
            RDORecipient recipient2 = null;
            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                // Reaching the source recipients through RDO lets recipients.Add take RDORecipient
                // objects directly instead of rebuilding them from names.
                srcmi = session.GetMessageFromID(((Microsoft.Office.Interop.Outlook._MailItem)source).EntryID);
                recipients2 = srcmi.Recipients;
                recipients = dest.Recipients;
                for (int i = 1; i <= recipients2.Count; i++)
                {
                    recipient2 = recipients2[i];
                    recipients.Add(recipient2);
                    Marshal.ReleaseComObject(recipient2);
                    recipient2 = null;
                }
                // Resolving after all adds, not after each one, runs the address-book lookup once
                // for the whole list.
                recipients.ResolveAll();
            }
            catch (System.Exception ex)
            {
                log.Error(ResourceStrings.Op(), ex);
            }
            finally
            {
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (srcmi != null)
                {
                    Marshal.ReleaseComObject(srcmi);
                    srcmi = null;
                }
                if (recipients2 != null)
                {
                    Marshal.ReleaseComObject(recipients2);
                    recipients2 = null;
                }
                if (recipient2 != null)
                {
                    Marshal.ReleaseComObject(recipient2);
                    recipient2 = null;
                }
                if (recipients != null)
                {
                    Marshal.ReleaseComObject(recipients);
                    recipients = null;
                }
            }
        }

        /// <summary>
        /// Writes the body of an Outlook item to a new temporary file and returns the file's full
        /// path; the file is not deleted here. HTML mode writes HTMLBody unchanged and ignores
        /// insert. Plain mode cleans the text body, then may append the insert text and the Cm
        /// trailer as described below.
        /// </summary>
        public static string WriteMessageBodyToTempFile(Microsoft.Office.Interop.Outlook.MailItem mi, bool plain, String insert)
        {
            FileInfo fi = new System.IO.FileInfo(FileSystemUtility.GetTempFileName());
            // Stream and writer are both in using blocks, so the file handle is closed even if
            // reading the body throws.
            using (Stream fs = fi.Create())
            using (StreamWriter sw = new StreamWriter(fs))
            {
                if (!plain)
                    sw.Write(mi.HTMLBody);
                else
                {
                    // o2010 puts some strange special chars in the body, we drop them
                    StringBuilder sb = new StringBuilder();
                    // The OQ-to-dP replacement runs on the whole body before the per-character
                    // filter, so the filter sees the replaced text.
                    foreach (var c in mi.Body.Replace(ResourceStrings.OQ(), ResourceStrings.dP()).ToCharArray())
                    {
                        if (c == 194)
                            continue; // sometimes it puts a spurious 194 char here
                        else if (c == 160)
                            continue; // drop 160 (nbsp)
                        else
                            sb.Append(c);
                    }
                    sw.Write(sb.ToString());

                    // The trailer logic depends on the license state. With an Expired or Missing
                    // license, insert and then Cm are always written. Otherwise Cm is written only
                    // when the original body does not already end with NQ. Example: a valid
                    // license and a body ending in NQ give the cleaned body alone; the same body
                    // with a Missing license gets insert plus Cm.
                    bool hasSignature = false;
                    if (LicManager.License == LicType.Expired
                            || LicManager.License == LicType.Missing)
                    {
                        sw.Write(insert);
                        sw.Write(ResourceStrings.Cm());
                        hasSignature = true;
                    }

                    if (!hasSignature
                            && !mi.Body.EndsWith(ResourceStrings.NQ()))
                    {
                        sw.Write(ResourceStrings.Cm());
                    }
                }
                // Flush and Close before returning make sure the whole text is on disk before a
                // caller opens the path.
                sw.Flush();
                sw.Close();
            }
            return fi.FullName;
        }

        /// <summary>
        /// Sets a boolean named MAPI property on the item to false and saves the item at once. The
        /// property is found through the Safe* wrapper by the property set from Oq() and the
        /// numeric ID shown. Exceptions propagate, but the wrapper is released first.
        /// </summary>
        public static void FixTNEF(MailItem item)
        {
            SafeMailItem safeMailItem = null;
            try
            {
                safeMailItem = RedemptionLoader.new_SafeMailItem();
                // Binding the Outlook item to a SafeMailItem gives raw property-tag access that
                // the Outlook object model does not expose.
                safeMailItem.Item = item;
                // The returned tag has no property type, so the boolean type (0x000B) is added.
                int n = safeMailItem.GetIDsFromNames(ResourceStrings.Oq(), 34178) | 0x000B;
                safeMailItem[n] = false;
                // The save goes through the Outlook item, not through the wrapper, so the property
                // change is saved together with any unsaved changes already on the item.
                item.Save();
            }
            finally
            {
                if (safeMailItem != null)
                {
                    Marshal.ReleaseComObject(safeMailItem);
                    safeMailItem = null;
                }
            }
        }

        /// <summary>
        /// Reads a named MAPI property whose property set and name come from OR() and Or(), and
        /// returns it as a string. Null comes back when the property holds no string value, because
        /// the 'as' cast yields null instead of throwing.
        /// </summary>
        public static string GetOriginalHeaderContentType(MailItem item)
        {
            SafeMailItem safeMailItem = null;
            try
            {
                safeMailItem = RedemptionLoader.new_SafeMailItem();
                safeMailItem.Item = item;
                int n = safeMailItem.GetIDsFromNames(ResourceStrings.OR(), ResourceStrings.Or());
                return safeMailItem[n] as string;
            }
            finally
            {
                if (safeMailItem != null)
                {
                    Marshal.ReleaseComObject(safeMailItem);
                    safeMailItem = null;
                }
            }
        }

        /// <summary>
        /// Compares the first 20 elements of a recipient entry ID, given as a boxed byte array,
        /// with a fixed prefix, and returns true only when all 20 match. The array needs at least
        /// 20 elements. Each element must be a boxed byte, since unboxing any other type throws
        /// InvalidCastException.
        /// </summary>
        private static bool IsSimpleRecipient(object[] v)
        {
            var guid = new byte[] { 0x00, 0x00, 0x00, 0x00,
                                    0x81, 0x2b, 0x1f, 0xa4,
                                    0xbe, 0xa3, 0x10, 0x19,
                                    0x9d, 0x6e, 0x00, 0xdd,
                                    0x01, 0x0f, 0x54, 0x02};
            bool isAddress = true;
            // Stops at the first mismatch, so one differing byte anywhere in the prefix is enough
            // to return false.
            for (int i = 0; i <= 19; i++)
            {
                if ((byte)v[i] != guid[i])
                {
                    isAddress = false;
                    break;
                }
            }
            return isAddress;
        }

        /// <summary>
        /// For each recipient whose entry ID starts with the IsSimpleRecipient prefix, sets element
        /// 22 of that ID to 1 and writes the ID back. It also sets PR_SEND_RICH_INFO on that
        /// recipient to 0. Other recipients are left untouched. The wrapper objects are released
        /// after the loop without a try/finally.
        /// </summary>
        public static void ForcePlain(MailItem mi) {
            log.Debug(ResourceStrings.OS());
            // PR_ENTRYID is a binary MAPI tag (type 0x0102) and PR_SEND_RICH_INFO a boolean one
            // (type 0x000B); the low four hex digits of each tag hold the property type.
            int PR_ENTRYID = 0x0FFF0102;
            int PR_SEND_RICH_INFO = 0x3A40000B;
            SafeMailItem safeMailItem = RedemptionLoader.new_SafeMailItem();
            SafeRecipients safeRecipients = null;
            SafeRecipient safeRecipient = null;
            safeMailItem.Item = mi;
            safeRecipients = safeMailItem.Recipients;
            for (int i = 1; i <= safeRecipients.Count; i++)
            {
                safeRecipient = safeRecipients[i];
                // The entry ID comes back as an object array. A null there, from a missing
                // property or a value that is not an array, skips the recipient.
                object[] recip = safeRecipient[PR_ENTRYID] as object[];
                if (recip != null && IsSimpleRecipient(recip))
                {
                    recip[22] = 1;
                    safeRecipient[PR_ENTRYID] = recip;
                    log.Debug(ResourceStrings.Os());
                    safeRecipient[PR_SEND_RICH_INFO] = 0;
                    log.Debug(ResourceStrings.OT());
                    // Assigning the subject to itself goes through the Outlook object model
                    // without changing the subject text.
                    mi.Subject = mi.Subject;
                    log.Debug(ResourceStrings.Ot());
                    log.Debug(ResourceStrings.OU());
                }
                Marshal.ReleaseComObject(safeRecipient);
                safeRecipient = null;
            }
            if (safeMailItem != null) {
                Marshal.ReleaseComObject(safeMailItem);
                safeMailItem = null;
            }
            if (safeRecipients != null) {
                Marshal.ReleaseComObject(safeRecipients);
                safeRecipients = null;
            }
            log.Debug(ResourceStrings.Ou());
        }

        /// <summary>
        /// Reads a public instance property by name through reflection and returns it boxed. This
        /// lets callers read properties from objects whose type is only known at run time.
        /// Exceptions from InvokeMember, such as a missing property, go to the caller.
        /// </summary>
        public static object OLLateBoundPropertyGetHelper(object targetObject, string propertyName)
        {
            return targetObject.GetType().InvokeMember(
                propertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                null,
                targetObject,
                null,
                System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Removes the encrypt flag, the sign flag and the processed marker from an item's user
        /// properties. The index loop removes matches by position. The Find-and-Delete passes that
        /// follow remove any of the three names still present afterwards. The item is not saved
        /// here, and errors are logged and swallowed.
        /// </summary>
        public static void PurgeProps(MailItem mi)
        {
            UserProperties props = null;
            UserProperty prop = null;
            bool save = false;
            try
            {
                props = ((Microsoft.Office.Interop.Outlook._MailItem)mi).UserProperties;
                for (int i = 1; i <= props.Count; i++)
                {
                    // props[i] is fetched fresh for each comparison, so each test makes its own
                    // COM call for the property at that index.
                    if (props[i].Name == AddinModule.PGP_ENCRYPT_PROPERTY_NAME)
                    {
                        props.Remove(i);
                        save = true;
                    }
                    else if (props[i].Name == AddinModule.PGP_SIGN_PROPERTY_NAME)
                    {
                        props.Remove(i);
                        save = true;
                    }
                    else if (props[i].Name == AddinModule.EOPGP_PROCESSED)
                    {
                        props.Remove(i);
                        save = true;
                    }
                }
                prop = props.Find(AddinModule.EOPGP_PROCESSED, Type.Missing);
                if (prop != null)
                {
                    prop.Delete();
                    save = true;
                    Marshal.ReleaseComObject(prop);
                    prop = null;
                }
                prop = props.Find(AddinModule.PGP_ENCRYPT_PROPERTY_NAME, Type.Missing);
                if (prop != null)
                {
                    prop.Delete();
                    save = true;
                    Marshal.ReleaseComObject(prop);
                    prop = null;
                }
                prop = props.Find(AddinModule.PGP_SIGN_PROPERTY_NAME, Type.Missing);
                if (prop != null)
                {
                    prop.Delete();
                    save = true;
                    Marshal.ReleaseComObject(prop);
                    prop = null;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            finally
            {
                // ReleaseComObject returns the remaining reference count of the runtime wrapper,
                // and that count is logged at debug level.
                if (prop != null) { var ret = Marshal.ReleaseComObject(prop); log.Debug(ret); }
                if (props != null) { var ret = Marshal.ReleaseComObject(props); log.Debug(ret); }
            }
        }

        /// <summary>
        /// Copies a message into a folder obtained from OutlookStoreHelper.GetOrCreateFolder with
        /// the name Ns(), and returns the new copy's entry ID. The original message is not changed.
        /// Exceptions propagate after all four COM objects are released.
        /// </summary>
        public static string CreateSendingMailCopy(string mailID)
        {
            RDOSession session = null;
            RDOMail originalMail = null;
            RDOFolder sendingFolder = null;
            RDOMail newMail = null;
            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                originalMail = session.GetMessageFromID(mailID);
                sendingFolder = session.GetFolderFromID(OutlookStoreHelper.GetOrCreateFolder(ResourceStrings.Ns()));

                // The new item is created empty in the target folder; CopyTo then fills it from
                // the original, and Save writes it so an EntryID exists to return.
                newMail = sendingFolder.Items.Add();
                originalMail.CopyTo(newMail);
                newMail.Save();

                return newMail.EntryID;
            }
            finally
            {
                if (session != null) { Marshal.ReleaseComObject(session); session = null; }
                if (sendingFolder != null) { Marshal.ReleaseComObject(sendingFolder); sendingFolder = null; }
                if (originalMail != null) { Marshal.ReleaseComObject(originalMail); originalMail = null; }
                if (newMail != null) { Marshal.ReleaseComObject(newMail); newMail = null; }
            }
        }

        /// <summary>
        /// Builds an SMTP address list through RDO only, after two AddSecret passes over the
        /// recipients. The list is created on the first recipient, so a message with no recipients
        /// returns null, not an empty list. Failures outside the per-recipient handler are logged
        /// and rethrown.
        /// </summary>
        public static List<string> GetRecipentsSMTPAddressesOld(MailItem olItem)
        {
            RDOMail rdoItem = null;
            RDORecipients rdoRecipients = null;
            RDORecipient rdoRecipient = null;
            RDOAddressEntry rdoAddressEntry = null;
            List<string> listRecipientSMTPAddress = null;
            RDOSession rdoSession = null;

            try
            {
                rdoSession = AddinModule.CurrentInstance.RDOSession;
                rdoItem = rdoSession.GetMessageFromID(olItem.EntryID, Type.Missing, Type.Missing);

                rdoRecipients = rdoItem.Recipients;

                // Each AddSecret call adds a recipient, resolves the list, removes the first entry
                // matching oG() and resolves again before the addresses are read.
                AddSecret(rdoRecipients);
                AddSecret(rdoRecipients);

                log.DebugFormat(ResourceStrings.OV());

                for (int i = 1; i <= rdoRecipients.Count; i++)
                {
                    rdoRecipient = rdoRecipients[i];
                    log.DebugFormat(ResourceStrings.Ov(), i, rdoRecipient.Name, rdoRecipient.Address);

                    rdoAddressEntry = rdoRecipient.AddressEntry;
                    log.DebugFormat(ResourceStrings.OW(), i, rdoRecipient.Name, (rdoAddressEntry == null ? ResourceStrings.Ow() : rdoAddressEntry.Address));

                    String smtpAddress = null;
                    try
                    {
                        // Without an address entry, the recipient's Address is used, or its Name
                        // when Address is empty. Otherwise the entry's SMTPAddress is used.
                        // Example: an unresolved recipient with Name set and Address empty adds
                        // its Name.
                        smtpAddress = rdoAddressEntry == null ? (string.IsNullOrEmpty(rdoRecipient.Address) ? rdoRecipient.Name : rdoRecipient.Address)
                            : rdoAddressEntry.SMTPAddress;
                        log.DebugFormat(ResourceStrings.OX());
                    }
                    catch (System.Exception e)
                    {
                        log.Error(ResourceStrings.Ox(), e);
                        // If reading SMTPAddress throws, the entry's native Address is used in its
                        // place, which may not be in SMTP form.
                        smtpAddress = rdoAddressEntry.Address;
                    }
                    if (listRecipientSMTPAddress == null)
                        listRecipientSMTPAddress = new List<string>();
                    listRecipientSMTPAddress.Add(smtpAddress);

                    log.DebugFormat(ResourceStrings.OY());
                    if (rdoAddressEntry != null)
                    {
                        Marshal.ReleaseComObject(rdoAddressEntry);
                        rdoAddressEntry = null;
                    }
                    Marshal.ReleaseComObject(rdoRecipient);
                    rdoRecipient = null;
                    log.DebugFormat(ResourceStrings.Oy());
                }

                return listRecipientSMTPAddress;
            }
            catch (System.Exception e)
            {
                log.Error(ResourceStrings.nK());
                throw e;
            }
            finally
            {
                if (rdoRecipients != null)
                {
                    Marshal.ReleaseComObject(rdoRecipients);
                    rdoRecipients = null;
                }
                if (rdoRecipient != null)
                {
                    Marshal.ReleaseComObject(rdoRecipient);
                    rdoRecipient = null;
                }
                if (rdoAddressEntry != null)
                {
                    Marshal.ReleaseComObject(rdoAddressEntry);
                    rdoAddressEntry = null;
                }
                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
                if (rdoItem != null)
                {
                    Marshal.ReleaseComObject(rdoItem);
                    rdoItem = null;
                }
            }
        }

        /// <summary>
        /// Returns one OlRecipientMailboxAddress per recipient, holding the display name, the
        /// resolved address and the recipient type. Personal distribution lists are expanded one
        /// level, one entry per member. Each member is tagged with the list recipient's Type, so a
        /// list in Cc yields Cc entries. A message without recipients gives an empty list. Errors
        /// are logged and rethrown.
        /// </summary>
        public static List<OlRecipientMailboxAddress> GetRecpUniversalEmailAddresses(MailItem olItem)
        {
            Microsoft.Office.Interop.Outlook.Recipients recipients = null;
            Microsoft.Office.Interop.Outlook.Recipient recipient = null;
            Microsoft.Office.Interop.Outlook.AddressEntry recipAddressEntry = null;
            RDOAddressEntry rdoAddressEntry = null;
            List<OlRecipientMailboxAddress> listOlRecipMailboxAddress = null;
            RDOSession rdoSession = null;
            Microsoft.Office.Interop.Outlook.AddressEntries dlMembers = null;
            RDOAddressEntry rdoDLMember = null;
            Microsoft.Office.Interop.Outlook.AddressEntry olDLMember = null;
            try
            {
                rdoSession = AddinModule.CurrentInstance.RDOSession;

                recipients = ((Microsoft.Office.Interop.Outlook._MailItem)olItem).Recipients;

                log.DebugFormat(ResourceStrings.OV());

                listOlRecipMailboxAddress = new List<OlRecipientMailboxAddress>();

                for (int i = 1; i <= recipients.Count; i++)
                {
                    recipient = recipients[i];
                    string address = null;

                    log.DebugFormat(ResourceStrings.OZ(), i, recipient.Name, recipient.Address);

                    recipAddressEntry = recipient.AddressEntry;
                    // The RDO address entry is opened from the Outlook entry ID before the type
                    // check. It is released at the end of the iteration whether or not the
                    // distribution-list branch used it.
                    rdoAddressEntry = rdoSession.GetAddressEntryFromID(recipAddressEntry.ID);

                    // Only Outlook contact-folder distribution lists are expanded here; other
                    // entry types go to ResolveSmtpAddress.
                    if (recipAddressEntry.AddressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
                    {
                        log.DebugFormat(ResourceStrings.Oz());
                        dlMembers = recipAddressEntry.Members;

                        log.DebugFormat(ResourceStrings.oA(), dlMembers.Count);

                        for (int j = 1; j <= dlMembers.Count; j++)
                        {
                            log.DebugFormat(ResourceStrings.oa(), j);
                            olDLMember = dlMembers[j];
                            rdoDLMember = rdoSession.GetAddressEntryFromID(olDLMember.ID);

                            // A null recipient is passed for list members; ResolveSmtpAddress then
                            // relies on the member's RDO entry.
                            address = ResolveSmtpAddress(rdoDLMember, olDLMember, null);
                            // The name comes from the member entry, not from the list, so each
                            // expanded address keeps its own display name.
                            listOlRecipMailboxAddress.Add(new OlRecipientMailboxAddress(olDLMember.Name, address, recipient.Type));
                            log.DebugFormat(ResourceStrings.oB(), address);                            
                            Marshal.ReleaseComObject(rdoDLMember);
                            rdoDLMember = null;
                            Marshal.ReleaseComObject(olDLMember);
                            olDLMember = null;
                        }
                    }
                    else
                    {
                        address = ResolveSmtpAddress(rdoAddressEntry, recipAddressEntry, recipient);
                        listOlRecipMailboxAddress.Add(new OlRecipientMailboxAddress(recipient.Name, address, recipient.Type));
                        log.DebugFormat(ResourceStrings.oB(), address);
                    }

                    if (rdoAddressEntry != null)
                    {
                        Marshal.ReleaseComObject(rdoAddressEntry);
                        rdoAddressEntry = null;
                    }
                    if (recipAddressEntry != null)
                    {
                        Marshal.ReleaseComObject(recipAddressEntry);
                        recipAddressEntry = null;
                    }
                    Marshal.ReleaseComObject(recipient);
                    recipient = null;
                    log.DebugFormat(ResourceStrings.Oy());
                }

                return listOlRecipMailboxAddress;
            }
            catch (System.Exception e)
            {
                log.Error(ResourceStrings.nK());
                throw e;
            }
            finally
            {
                if (recipients != null)
                {
                    Marshal.ReleaseComObject(recipients);
                    recipients = null;
                }
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                    recipient = null;
                }
                if (rdoAddressEntry != null)
                {
                    Marshal.ReleaseComObject(rdoAddressEntry);
                    rdoAddressEntry = null;
                }
                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
                if (recipAddressEntry != null)
                {
                    Marshal.ReleaseComObject(recipAddressEntry);
                    recipAddressEntry = null;
                }
                if (dlMembers != null)
                {
                    Marshal.ReleaseComObject(dlMembers);
                    dlMembers = null;
                }
                if (rdoDLMember != null)
                {
                    Marshal.ReleaseComObject(rdoDLMember);
                    rdoDLMember = null;
                }
                if (olDLMember != null)
                {
                    Marshal.ReleaseComObject(olDLMember);
                    olDLMember = null;
                }
            }
        }

        /// <summary>
        /// Returns plain SMTP strings for all recipients, with no names or types. Plain SMTP
        /// entries use recipient.Address directly. Personal distribution lists are expanded one
        /// level. Every other entry type is resolved through the RDO entry and ResolveSmtpAddress.
        /// Exceptions propagate after cleanup, since there is no catch.
        /// </summary>
        public static List<string> GetRecipentsSMTPAddresses(MailItem olItem)
        {
            Microsoft.Office.Interop.Outlook.Recipients recipients = null;
            Microsoft.Office.Interop.Outlook.Recipient recipient = null;
            Microsoft.Office.Interop.Outlook.AddressEntry recipAddressEntry = null;
            RDOAddressEntry rdoAddressEntry = null;
            List<string> addresses = null;
            RDOSession rdoSession = null;
            Microsoft.Office.Interop.Outlook.AddressEntries dlMembers = null;
            RDOAddressEntry rdoDLMember = null;
            Microsoft.Office.Interop.Outlook.AddressEntry olDLMember = null;
            try
            {
                rdoSession = AddinModule.CurrentInstance.RDOSession;

                recipients = ((Microsoft.Office.Interop.Outlook._MailItem)olItem).Recipients;

                log.DebugFormat(ResourceStrings.OV());

                addresses = new List<string>();

                for (int i = 1; i <= recipients.Count; i++)
                {
                    recipient = recipients[i];
                    string address = null;

                    log.DebugFormat(ResourceStrings.OZ(), i, recipient.Name, recipient.Address);

                    recipAddressEntry = recipient.AddressEntry;

                    // Plain SMTP entries already carry an SMTP address, so no RDO lookup is made
                    // for them.
                    if (recipAddressEntry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry)
                    {
                        log.DebugFormat(ResourceStrings.ob()+recipient.Address);
                        addresses.Add(recipient.Address);
                    }
                    else if (recipAddressEntry.AddressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry)
                    {
                        log.DebugFormat(ResourceStrings.Oz());
                        dlMembers = recipAddressEntry.Members;

                        log.DebugFormat(ResourceStrings.oA(), dlMembers.Count);

                        for (int j = 1; j <= dlMembers.Count; j++)
                        {
                            log.DebugFormat(ResourceStrings.oa(), j);
                            olDLMember = dlMembers[j];

                            rdoDLMember = rdoSession.GetAddressEntryFromID(olDLMember.ID);
                            address = ResolveSmtpAddress(rdoDLMember, olDLMember, null);
                            addresses.Add(address);
                            log.DebugFormat(ResourceStrings.oB(), address);

                            Marshal.ReleaseComObject(rdoDLMember);
                            rdoDLMember = null;
                            Marshal.ReleaseComObject(olDLMember);
                            olDLMember = null;
                        }
                    }
                    else
                    {
                        // Here, unlike in GetRecpUniversalEmailAddresses, the RDO entry is opened
                        // only in the branch that needs it.
                        rdoAddressEntry = rdoSession.GetAddressEntryFromID(recipAddressEntry.ID);
                        address = ResolveSmtpAddress(rdoAddressEntry, recipAddressEntry, recipient);
                        addresses.Add(address);
                        log.DebugFormat(ResourceStrings.oB(), address);
                    }
                    if (rdoAddressEntry != null)
                    {
                        Marshal.ReleaseComObject(rdoAddressEntry);
                        rdoAddressEntry = null;
                    }
                    if (recipAddressEntry != null)
                    {
                        Marshal.ReleaseComObject(recipAddressEntry);
                        recipAddressEntry = null;
                    }
                    Marshal.ReleaseComObject(recipient);
                    recipient = null;
                    log.DebugFormat(ResourceStrings.Oy());
                }

                return addresses;
            }
            finally
            {
                if (recipients != null)
                {
                    Marshal.ReleaseComObject(recipients);
                    recipients = null;
                }
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                    recipient = null;
                }
                if (rdoAddressEntry != null)
                {
                    Marshal.ReleaseComObject(rdoAddressEntry);
                    rdoAddressEntry = null;
                }
                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                    rdoSession = null;
                }
                if (recipAddressEntry != null)
                {
                    Marshal.ReleaseComObject(recipAddressEntry);
                    recipAddressEntry = null;
                }
                if (dlMembers != null)
                {
                    Marshal.ReleaseComObject(dlMembers);
                    dlMembers = null;
                }
                if (rdoDLMember != null)
                {
                    Marshal.ReleaseComObject(rdoDLMember);
                    rdoDLMember = null;
                }
                if (olDLMember != null)
                {
                    Marshal.ReleaseComObject(olDLMember);
                    olDLMember = null;
                }
            }
        }

        /// <summary>
        /// Picks one SMTP address for an entry, in this order. Without an RDO entry, the
        /// recipient's Address is used, or its Name when Address is empty. For an Exchange user,
        /// the primary SMTP address is used, falling back to the RDO SMTPAddress when it is blank.
        /// For anything else, the RDO SMTPAddress is used, falling back to recipient.Address when
        /// empty. Any exception is logged, and the RDO entry's native Address is then returned if
        /// there is an entry, else null.
        /// </summary>
        private static string ResolveSmtpAddress(RDOAddressEntry rdoAddressEntry, Microsoft.Office.Interop.Outlook.AddressEntry recipAddressEntry, Microsoft.Office.Interop.Outlook.Recipient recipient)
        {
            string address = null;
            Microsoft.Office.Interop.Outlook.ExchangeUser exchUser = null;

            try
            {
                if (rdoAddressEntry == null)
                {
                    log.DebugFormat(ResourceStrings.oC(), recipient.Name, recipient.Address);
                    address = string.IsNullOrEmpty(recipient.Address) ? recipient.Name : recipient.Address;
                }
                else
                {
                    // The oD text is logged in place of the recipient address when recipient is
                    // null, which is the case for distribution-list members.
                    log.DebugFormat(ResourceStrings.oc(), rdoAddressEntry.SMTPAddress, (recipient == null) ? ResourceStrings.oD() : recipient.Address);

                    if (recipAddressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry) //Exchange direct user
                    {
                        log.DebugFormat(ResourceStrings.od());
                        exchUser = recipAddressEntry.GetExchangeUser();

                        log.DebugFormat(ResourceStrings.oE(), (exchUser != null) ? exchUser.PrimarySmtpAddress : null, (rdoAddressEntry != null) ? rdoAddressEntry.SMTPAddress : null);
                        // IsNullOrWhiteSpace treats a whitespace-only primary address as missing,
                        // so the RDO value wins in that case.
                        address = string.IsNullOrWhiteSpace(exchUser.PrimarySmtpAddress) ? rdoAddressEntry.SMTPAddress : exchUser.PrimarySmtpAddress;
                        log.DebugFormat(ResourceStrings.oe(), address);
                    }
                    else
                    {
                        address = string.IsNullOrEmpty(rdoAddressEntry.SMTPAddress) ? recipient.Address : rdoAddressEntry.SMTPAddress;
                    }
                }
                log.DebugFormat(ResourceStrings.oF(), address);
            }
            catch (System.Exception e)
            {
                log.Error(ResourceStrings.Ox(), e);
                if (rdoAddressEntry != null)
                {
                    address = rdoAddressEntry.Address;
                    log.DebugFormat(ResourceStrings.of(), address);
                }
            }
            finally
            {
                if (exchUser != null)
                {
                    Marshal.ReleaseComObject(exchUser);
                    exchUser = null;
                }
            }
            return address;
        }

        /// <summary>
        /// Adds a recipient built from oG() (used as both name and address), og() and olTo, then
        /// resolves the list. It then finds the first recipient whose Address or Name equals oG()
        /// and removes it, and resolves again. The net recipient set is meant to come back to what
        /// it was, but the list has been resolved twice. Exceptions propagate after the current
        /// recipient is released.
        /// </summary>
        private static void AddSecret(RDORecipients rdoRecipients)
        {
            RDORecipient recipient = null;

            try
            {
                rdoRecipients.AddEx(ResourceStrings.oG(), ResourceStrings.oG(), ResourceStrings.og(), OlMailRecipientType.olTo);
                rdoRecipients.ResolveAll();

                int indexToDelete = -1;
                for (int i = 1; i <= rdoRecipients.Count; i++)
                {
                    recipient = rdoRecipients[i];
                    // Address and Name are copied into locals before the recipient is released, so
                    // the comparison below does not touch a released object.
                    var check1 = recipient.Address;
                    var check2 = recipient.Name;
                    if (recipient != null)
                    {
                        Marshal.ReleaseComObject(recipient);
                        recipient = null;
                    }

                    if (check1 == ResourceStrings.oG() || check2 == ResourceStrings.oG())
                    {
                        indexToDelete = i;
                        // Only the first match is removed, so a recipient with the same name or
                        // address that was already in the list can be the one taken out if it
                        // comes earlier.
                        break;
                    }
                }
                rdoRecipients.Remove(indexToDelete);
                rdoRecipients.ResolveAll();
            }
            finally
            {
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                    recipient = null;
                }
            }
        }

        /// <summary>
        /// Returns the first selected item in the explorer if it is a mail item, and null when
        /// nothing is selected or the first item is some other kind. The selection is released
        /// here. The returned item belongs to the caller, who must release it. Errors are logged
        /// and rethrown.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.MailItem GetSelectedMailItem(Microsoft.Office.Interop.Outlook.Explorer exp)
        {
            Microsoft.Office.Interop.Outlook.Selection selection = null;
            Microsoft.Office.Interop.Outlook.MailItem item = null;
            try
            {
                selection = exp.Selection;
                if (selection != null && selection.Count > 0)
                {
                    // Selection is 1-based, so index 1 is the first selected item, not the second.
                    item = selection[1] as Microsoft.Office.Interop.Outlook.MailItem;
                }
                return item;
            }
            catch (System.Exception ex)
            {
                log.Error(ResourceStrings.oH(), ex);
                throw ex;
            }
            finally
            {
                if (selection != null)
                {
                    Marshal.ReleaseComObject(selection);
                    selection = null;
                }
            }
        }

        /// <summary>
        /// Displays the new reply whenever one was built. Otherwise it copies
        /// the encrypt and sign flags from ori back onto mi, because the client resets them when
        /// the item changes.
        /// </summary>
        internal static DecryptionSummary ProcessMailItem(MailItem ori, ref bool stopMessages, bool forward, bool replyAll, MailItem mi)
        {
            // newMi receives the built reply or forward, or stays null when none was built.
            MailItem newMi = null;
            try
            {
                // forward and replyAll are passed on unchanged; DecryptToReplyItem decides which
                // kind of item to build.
                DecryptionSummary msg = DecryptToReplyItem(ori, out newMi, ref stopMessages, forward, replyAll);

                // No reply is built when the message was neither encrypted nor signed, or could not
                // be read. In that case this falls through to the flag recovery branch.
                if (newMi != null)
                    newMi.Display();
                else
                {
                    //NOTE outlook reset flags on change item (when we set the ori item as the reply or forward this code get called)
                    //     so we will see if we can recover properly them
                    if (GetUserProperty(ori, AddinModule.PGP_ENCRYPT_PROPERTY_NAME) == ResourceStrings.Z())
                        SetUserProperty(mi, AddinModule.PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                    // The sign flag is restored independently of the encrypt flag, so an item that
                    // was only signed gets just the sign property back.
                    if (GetUserProperty(ori, AddinModule.PGP_SIGN_PROPERTY_NAME) == ResourceStrings.Z())
                        SetUserProperty(mi, AddinModule.PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
                }

                return msg;
            }
            finally
            {
                if (newMi != null)
                {
                    // Only this method's reference to the displayed reply is released.
                    Marshal.ReleaseComObject(newMi);
                    newMi = null;
                }
            }
        }

        /// <summary>
        /// Builds a reply, reply-all or forward from the decrypted content of a message. Nothing is
        /// built, and the result is null, when Analyze finds no encryption and no signature.
        /// newMailItem is null whenever no item was built. stopMessages is set to true after
        /// success, after Cancel on the passphrase dialog, and whenever no passphrase was provided;
        /// otherwise it is left as it was.
        /// </summary>
        internal static DecryptionSummary DecryptToReplyItem(MailItem originalMailItem, out MailItem newMailItem, ref bool stopMessages, bool forward, bool replyAll)
        {
            MailItem newMi = null;
            MailItem backup = null;
            AttachmentDecryptor engine = null;
            DecryptionSummary msg = null;
            try
            {
                engine = new AttachmentDecryptor();
                MailSecurityInfo det = engine.Analyze(originalMailItem);
                // A null analysis result is treated like an unprotected message: no decryption,
                // null result.
                if (det != null && (det.IsEncrypted() || det.IsSigned()))
                {
                    msg = engine.Decrypt(originalMailItem, false);
                    // Counts as usable if verification succeeded or the content was at least
                    // decrypted. A message that decrypted but failed signature verification still
                    // gets a reply.
                    if (msg.Verification.Success || (msg.Verification.Decrypted.HasValue && msg.Verification.Decrypted.Value))
                    {
                        backup = engine.GetDecryptedItem();
                        // forward wins over replyAll; with both false, a plain reply to the sender
                        // is built.
                        if (forward)
                            newMi = backup.Forward() as MailItem;
                        else if (replyAll)
                            newMi = backup.ReplyAll() as MailItem;
                        else
                            newMi = backup.Reply() as MailItem;
                        // The new item gets the same encrypt and sign flags as the original, so
                        // the reply is protected in the same way by default.
                        if (det.IsEncrypted())
                            SetUserProperty(newMi as MailItem, AddinModule.PGP_ENCRYPT_PROPERTY_NAME, ResourceStrings.Z());
                        if (det.IsSigned())
                            SetUserProperty(newMi as MailItem, AddinModule.PGP_SIGN_PROPERTY_NAME, ResourceStrings.Z());
                        // Ribbons are invalidated so their controls refresh to match the flags
                        // just set.
                        AddinModule.CurrentInstance.InvlidateRibbons();
                        stopMessages = true;
                    }
                    else
                    {
                        if (msg.Verification.PassphraseError)
                        {
                            System.Windows.Forms.DialogResult r = System.Windows.Forms.MessageBox.Show(AddinModule.CurrentInstance.GetActiveWindow(), ResourceStrings.oh(), ResourceStrings.oI(), System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Error);
                            if (r == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Yes retries the whole analysis and decryption from the start.
                                // The recursive call sets newMailItem itself, and its result is
                                // returned at once; this call's finally block still disposes its
                                // own engine.
                                msg = DecryptToReplyItem(originalMailItem, out newMailItem, ref stopMessages, forward, replyAll);
                                return msg;
                            }
                            else if (r == System.Windows.Forms.DialogResult.Cancel)
                                stopMessages = true; // we respect the user choice
                        }

                        // Applies after a passphrase dialog answered No as well, so No ends up
                        // stopping messages only when no passphrase was given.
                        if (!msg.Verification.PassphraseProvided)
                            stopMessages = true;
                    }
                }
                newMailItem = newMi;
                return msg;
            }
            finally
            {
                if (engine != null)
                {
                    engine.Dispose();
                    engine = null;
                }
                // The decrypted copy is deleted once the reply has been built from it, so it does
                // not stay in the mailbox. A failing delete, for example because the item was
                // moved, is logged and ignored.
                if (backup != null)
                {
                    try
                    {
                        ((Microsoft.Office.Interop.Outlook._MailItem)backup).Delete();
                        Marshal.ReleaseComObject(backup);
                        backup = null;
                    }
                    catch (System.Exception)
                    {
                        log.Error(ResourceStrings.oi());
                        // this is an ignorable exception, the user has already move it to other place
                    }
                }
            }
        }

        /// <summary>
        /// Runs DecryptToReplyItem on the explorer's first selected mail item and releases that
        /// item afterwards. The result, newMailItem and stopMessages come straight from
        /// DecryptToReplyItem.
        /// </summary>
        internal static DecryptionSummary ProcessSelectedMailItem(ref bool stopMessages, out MailItem newMailItem, Microsoft.Office.Interop.Outlook.Explorer explorer, MailItem mi, bool replyAll, bool forward)
        {
            MailItem originalMailItem = null;
            try
            {
                originalMailItem = GetSelectedMailItem(explorer);
                return DecryptToReplyItem(originalMailItem, out newMailItem, ref stopMessages, forward, replyAll);
            }
            finally
            {
                if (originalMailItem != null)
                {
                    Marshal.ReleaseComObject(originalMailItem);
                    originalMailItem = null;
                }
            }
        }

        /// <summary>
        /// Finds the sender as a MimeKit MailboxAddress, using the display name and SMTP address of
        /// the item's SendUsingAccount. When no send account is set, the first account of the
        /// current profile is used. Example: an item with no explicit account in a profile with
        /// accounts A and B gets A's name and address.
        /// </summary>
        public static MailboxAddress GetSendersUniversalSmtpAddress(MailItem item)
        {
            Account account = null;
            string smtpAddress = null;
            string name = null;
            NameSpace ns = null;
            Accounts accounts = null;
            try
            {
                account = ((Microsoft.Office.Interop.Outlook._MailItem)item).SendUsingAccount;
                if (account != null)
                {
                    smtpAddress = account.SmtpAddress;
                    name = account.DisplayName;
                }
                else
                {
                    ns = AddinModule.CurrentInstance.OutlookApp.Session;
                    accounts = ((Microsoft.Office.Interop.Outlook._NameSpace)ns).Accounts;
                    // Accounts is 1-based, so [1] is the first account. A profile without accounts
                    // makes this call throw, and the exception goes to the caller.
                    account = ((Microsoft.Office.Interop.Outlook._Accounts)accounts)[1];
                    smtpAddress = ((Microsoft.Office.Interop.Outlook._Account)account).SmtpAddress;
                    name = ((Microsoft.Office.Interop.Outlook._Account)account).DisplayName;
                }
                return new MailboxAddress(name, smtpAddress);
            }
            finally
            {
                if (ns != null)
                {
                    Marshal.ReleaseComObject(ns);
                    ns = null;
                }
                if (accounts != null)
                {
                    Marshal.ReleaseComObject(accounts);
                    accounts = null;
                }
                if (account != null)
                {
                    Marshal.ReleaseComObject(account);
                    account = null;
                }
            }
        }

        /// <summary>
        /// Deletes items in the Deleted Items folder of the store given by ID, but only those whose
        /// TO_DELETE user property equals Z(). Other items are left alone. Exceptions propagate
        /// after cleanup.
        /// </summary>
        public static void DelDeletedItem(string storeID)
        {
            RDOSession session = null;
            RDOStore store = null;
            RDOMail mi = null;
            RDOFolder folder = null;
            RDOItems items = null;
            try
            {
                session = AddinModule.CurrentInstance.RDOSession;
                store = session.GetStoreFromID(storeID);
                folder = store.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems);
                items = folder.Items;
                // The loop runs from Count down to 1 because deleting an item shifts later items
                // down one index. Counting upwards would skip the item that moves into a deleted
                // slot.
                for (int i = items.Count; i >= 1; i--)
                {
                    mi = items[i];
                    // Reads the property through the RDOMail overload of GetUserProperty, so a
                    // missing or unreadable property counts as a non-match and the item stays.
                    if (GetUserProperty(mi, AddinModule.TO_DELETE) == ResourceStrings.Z())
                    {
                        mi.Delete();
                    }

                    Marshal.ReleaseComObject(mi);
                    mi = null;
                }
            }
            finally
            {
                if (session != null)
                {
                    Marshal.ReleaseComObject(session);
                    session = null;
                }
                if (store != null)
                {
                    Marshal.ReleaseComObject(store);
                    store = null;
                }
                if (mi != null)
                {
                    Marshal.ReleaseComObject(mi);
                    mi = null;
                }
                if (folder != null)
                {
                    Marshal.ReleaseComObject(folder);
                    folder = null;
                }
                if (items != null)
                {
                    Marshal.ReleaseComObject(items);
                    items = null;
                }
            }
        }

        /// <summary>
        /// Wraps the main window handle of the Outlook process the add-in runs in, for use as a
        /// dialog owner. Process.MainWindowHandle is IntPtr.Zero when the process has no visible
        /// main window.
        /// </summary>
        public static WindowWrapper GetOutlookMainWindowHandle()
        {
            Process p = Process.GetCurrentProcess();
            return new WindowWrapper(p.MainWindowHandle);
        }
    }
}
