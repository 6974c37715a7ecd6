// Stands in for Outlook's mail item (Microsoft.Office.Interop.Outlook _MailItem, MailItem and its item events) in memory:
// a mail lives in a folder once saved; Send raises Send and ItemSend, then files the mail in Sent Items; Display opens an
// inspector (NewInspector, Read, Open); Reply, ReplyAll and Forward raise their events and return the new mail.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class _MailItem
    {
        internal readonly _NameSpace ns;
        internal MAPIFolder folder;
        internal Inspector inspector;
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        internal MimeKit.HeaderList headers;
        internal ItemEvents_10_OpenEventHandler open;
        internal ItemEvents_10_ReadEventHandler read;
        internal ItemEvents_10_WriteEventHandler write;
        internal ItemEvents_10_CloseEventHandler close;
        internal ItemEvents_10_SendEventHandler send;
        internal ItemEvents_10_ReplyEventHandler reply;
        internal ItemEvents_10_ReplyAllEventHandler replyAll;
        internal ItemEvents_10_ForwardEventHandler forward;
        internal ItemEvents_10_BeforeDeleteEventHandler beforeDelete;
        internal ItemEvents_10_AttachmentAddEventHandler attachmentAdd;
        internal ItemEvents_10_AttachmentRemoveEventHandler attachmentRemove;
        internal ItemEvents_10_BeforeAttachmentSaveEventHandler beforeAttachmentSave;
        string body = "", html;

        internal _MailItem(_NameSpace ns, MAPIFolder folder)
        {
            this.ns = ns;
            this.folder = folder;
            Recipients = new Recipients();
            Attachments = new Attachments(this);
            UserProperties = new UserProperties();
            PropertyAccessor = new PropertyAccessor(fields, this);
        }

        public string EntryID { get; internal set; }
        public object Parent => folder;
        public string Subject { get; set; } = "";
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;
        public int InternetCodepage { get; set; } = 65001;
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; } = "SMTP";
        public Account SendUsingAccount { get; set; }
        public bool Sent { get; internal set; }
        public DateTime SentOn { get; internal set; } = new DateTime(4501, 1, 1);
        public Recipients Recipients { get; }
        public Attachments Attachments { get; }
        public UserProperties UserProperties { get; }
        public PropertyAccessor PropertyAccessor { get; }
        public Inspector GetInspector => inspector ?? (inspector = new Inspector(this));

        public string Body
        {
            get => body;
            set { body = value ?? ""; if (BodyFormat == OlBodyFormat.olFormatHTML) html = HtmlOf(body); }
        }

        public string HTMLBody
        {
            get => BodyFormat == OlBodyFormat.olFormatHTML && html != null ? html : HtmlOf(body);
            set { html = value ?? ""; BodyFormat = OlBodyFormat.olFormatHTML; body = TextOf(html); }
        }

        public void Save()
        {
            var cancel = false;
            write?.Invoke(ref cancel);
            if (!cancel) Commit();
        }

        public void Delete()
        {
            var cancel = false;
            beforeDelete?.Invoke(this, ref cancel);
            if (cancel) return;
            CloseInspector();
            var deleted = folder?.Store.defaults[OlDefaultFolders.olFolderDeletedItems];
            if (folder == null || EntryID == null || folder == deleted) Remove();
            else MoveTo(deleted);
        }

        /// <summary>
        /// Type is ignored, so the file is always a MIME message; Outlook writes the format that
        /// Type names, an MSG file for olMSG or olMSGUnicode.
        /// </summary>
        public void SaveAs(string Path, object Type = null) => Mime.Write(this, Path);

        public object Copy()
        {
            var copy = new MailItem(ns, folder);
            CopyTo(copy);
            copy.Commit();
            return copy;
        }

        public object Move(MAPIFolder DestFldr) => MoveTo(DestFldr);

        /// <summary>
        /// Nothing is transmitted, and the mail goes straight to Sent Items; Outlook passes it
        /// through the Outbox to the mail transport.
        /// </summary>
        public void Send()
        {
            var cancel = false;
            send?.Invoke(ref cancel);
            if (!cancel) ns.app.itemSend?.Invoke(this, ref cancel);
            if (cancel) return;
            var account = SendUsingAccount ?? ns.Accounts[1];
            SenderName = account.DisplayName;
            SenderEmailAddress = account.SmtpAddress;
            Sent = true;
            SentOn = DateTime.Now;
            CloseInspector();
            var explorer = ns.app.ActiveExplorer();
            if (explorer.ActiveInlineResponse == this) explorer.CloseInlineResponse();
            MoveTo(ns.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        public void Close(OlInspectorClose SaveMode)
        {
            var cancel = false;
            close?.Invoke(ref cancel);
            if (cancel) return;
            if (SaveMode == OlInspectorClose.olSave) Save();
            CloseInspector();
        }

        /// <summary>
        /// Modal is ignored, so this returns at once; in Outlook, Modal true keeps the call from
        /// returning until the inspector closes.
        /// </summary>
        public void Display(object Modal = null)
        {
            if (inspector != null && ns.app.Inspectors.list.Contains(inspector)) { inspector.Activate(); return; }
            var i = GetInspector;
            ns.app.Inspectors.list.Add(i);
            ns.app.Inspectors.newInspector?.Invoke(i);
            read?.Invoke();
            var cancel = false;
            open?.Invoke(ref cancel);
            if (cancel) { ns.app.Inspectors.list.Remove(i); inspector = null; return; }
            i.Activate();
        }

        public MailItem Reply() => Respond("RE: ", 1);
        public MailItem ReplyAll() => Respond("RE: ", 2);
        public MailItem Forward() => Respond("FW: ", 3);

        MailItem Respond(string prefix, int kind)
        {
            var r = new MailItem(ns, ns.GetDefaultFolder(OlDefaultFolders.olFolderDrafts)) { Subject = prefix + Subject, SendUsingAccount = SendUsingAccount ?? ns.Accounts[1] };
            var quote = $"-----Original Message-----\r\nFrom: {SenderName} <{SenderEmailAddress}>\r\nSent: {SentOn}\r\nSubject: {Subject}\r\n\r\n";
            if (BodyFormat == OlBodyFormat.olFormatHTML)
                r.HTMLBody = "<html><body><br><hr>" + HtmlOf(quote).Replace("<html><body>", "").Replace("</body></html>", "") + Regex.Replace(HTMLBody, @"(?is)^.*?<body[^>]*>|</body>.*$", "") + "</body></html>";
            else r.Body = "\r\n\r\n" + quote + body;
            if (kind == 3)
                foreach (var a in Attachments.list) r.Attachments.Put(a.FileName, a.data);
            else
            {
                r.Recipients.Add(SenderName, SenderEmailAddress, 1);
                if (kind == 2)
                    foreach (var x in Recipients.list.Where(x => !ns.Accounts.list.Any(a => a.SmtpAddress == x.Address)))
                        r.Recipients.Add(x.Name, x.Address, x.Type);
            }
            var cancel = false;
            if (kind == 1) reply?.Invoke(r, ref cancel);
            else if (kind == 2) replyAll?.Invoke(r, ref cancel);
            else forward?.Invoke(r, ref cancel);
            return cancel ? null : r;
        }

        internal void Commit()
        {
            if (folder == null) folder = ns.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            if (EntryID == null) EntryID = Ids.New();
            if (!folder.items.Contains(this)) folder.items.Add(this);
        }

        internal MailItem MoveTo(MAPIFolder dest)
        {
            folder?.items.Remove(this);
            folder = dest;
            Commit();
            return (MailItem)this;
        }

        internal void Remove()
        {
            folder?.items.Remove(this);
            folder = null;
        }

        internal void CloseInspector()
        {
            if (inspector == null || !ns.app.Inspectors.list.Remove(inspector)) return;
            inspector.close?.Invoke();
            inspector = null;
        }

        internal void CopyTo(_MailItem d)
        {
            d.Subject = Subject; d.BodyFormat = BodyFormat; d.body = body; d.html = html; d.InternetCodepage = InternetCodepage;
            d.SenderName = SenderName; d.SenderEmailAddress = SenderEmailAddress; d.SenderEmailType = SenderEmailType;
            d.SendUsingAccount = SendUsingAccount; d.Sent = Sent; d.SentOn = SentOn; d.headers = headers;
            foreach (var x in Recipients.list) d.Recipients.Add(x.Name, x.Address, x.Type);
            foreach (var a in Attachments.list) { var c = d.Attachments.Put(a.FileName, a.data); foreach (var f in a.fields) c.fields[f.Key] = f.Value; }
            foreach (var p in UserProperties.list) d.UserProperties.Add(p.Name, p.Type).Value = p.Value;
            foreach (var f in fields) d.fields[f.Key] = f.Value;
        }

        static string HtmlOf(string text) => "<html><body><pre>" + WebUtility.HtmlEncode(text) + "</pre></body></html>";

        internal static string TextOf(string html)
        {
            var s = Regex.Replace(html, @"(?is)<(head|style|script)\b.*?</\1>", "");
            s = Regex.Replace(s, @"(?i)<(br|/p|/div|/tr|/h\d)\b[^>]*>", "\r\n");
            return WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
        }
    }

    public class MailItem : _MailItem, ItemEvents_10_Event
    {
        internal MailItem(_NameSpace ns, MAPIFolder folder) : base(ns, folder) { }

        event ItemEvents_10_OpenEventHandler ItemEvents_10_Event.Open { add { open += value; } remove { open -= value; } }
        event ItemEvents_10_ReadEventHandler ItemEvents_10_Event.Read { add { read += value; } remove { read -= value; } }
        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write { add { write += value; } remove { write -= value; } }
        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close { add { close += value; } remove { close -= value; } }
        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send { add { send += value; } remove { send -= value; } }
        event ItemEvents_10_ReplyEventHandler ItemEvents_10_Event.Reply { add { reply += value; } remove { reply -= value; } }
        event ItemEvents_10_ReplyAllEventHandler ItemEvents_10_Event.ReplyAll { add { replyAll += value; } remove { replyAll -= value; } }
        event ItemEvents_10_ForwardEventHandler ItemEvents_10_Event.Forward { add { forward += value; } remove { forward -= value; } }
        event ItemEvents_10_BeforeDeleteEventHandler ItemEvents_10_Event.BeforeDelete { add { beforeDelete += value; } remove { beforeDelete -= value; } }
        event ItemEvents_10_AttachmentAddEventHandler ItemEvents_10_Event.AttachmentAdd { add { attachmentAdd += value; } remove { attachmentAdd -= value; } }
        event ItemEvents_10_AttachmentRemoveEventHandler ItemEvents_10_Event.AttachmentRemove { add { attachmentRemove += value; } remove { attachmentRemove -= value; } }
        event ItemEvents_10_BeforeAttachmentSaveEventHandler ItemEvents_10_Event.BeforeAttachmentSave { add { beforeAttachmentSave += value; } remove { beforeAttachmentSave -= value; } }
    }
}
