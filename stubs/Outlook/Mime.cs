// Stands in for Outlook's message file format: SaveAs writes, and OpenSharedItem, Deliver and Redemption's
// GetMessageFromMsgFile read, one MIME message (MimeKit). User properties, the send account and the unsent state
// travel in X- headers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    static class Mime
    {
        const string Prop = "X-Outlook-Property", Acct = "X-Outlook-Account", ContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";

        /// <summary>
        /// Writes a MIME message, not Outlook's MSG format, which is an OLE compound file.
        /// </summary>
        internal static void Write(_MailItem item, string path)
        {
            var m = new MimeMessage();
            if (!string.IsNullOrEmpty(item.SenderEmailAddress)) m.From.Add(new MailboxAddress(item.SenderName ?? "", item.SenderEmailAddress));
            foreach (var r in item.Recipients.list)
                (r.Type == 2 ? m.Cc : r.Type == 3 ? m.Bcc : m.To).Add(new MailboxAddress(r.Name ?? "", r.Address ?? r.Name));
            m.Subject = item.Subject;
            if (item.Sent) m.Date = item.SentOn; else m.Headers.Add("X-Unsent", "1");
            if (item.SendUsingAccount != null) m.Headers.Add(Acct, item.SendUsingAccount.SmtpAddress);
            foreach (var p in item.UserProperties.list)
                m.Headers.Add(Prop, Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value?.ToString() ?? ""));
            // Values set through the mail's PropertyAccessor are not written, so they are lost
            // after a save and read; an MSG file keeps all MAPI properties. Only an attachment's
            // content ID survives.
            var b = new BodyBuilder { TextBody = item.Body };
            if (item.BodyFormat == OlBodyFormat.olFormatHTML) b.HtmlBody = item.HTMLBody;
            foreach (var a in item.Attachments.list)
            {
                var part = b.Attachments.Add(a.FileName, a.data, new ContentType("application", "octet-stream"));
                if (a.fields.TryGetValue(ContentId, out var cid)) part.ContentId = (string)cid;
            }
            m.Body = b.ToMessageBody();
            m.Prepare(EncodingConstraint.SevenBit);
            m.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Dos }, path);
        }

        /// <summary>
        /// Only MIME text is understood; an MSG compound file written by Outlook cannot be read as
        /// a mail here.
        /// </summary>
        internal static MailItem Read(_NameSpace ns, string path)
        {
            var m = MimeMessage.Load(path);
            var item = new MailItem(ns, null) { Subject = m.Subject ?? "", headers = new HeaderList() };
            foreach (var h in m.Headers.Concat(m.Body?.Headers ?? Enumerable.Empty<Header>())) item.headers.Add(h);
            var from = m.From.Mailboxes.FirstOrDefault();
            item.SenderName = from?.Name;
            item.SenderEmailAddress = from?.Address;
            foreach (var (list, type) in new[] { (m.To, 1), (m.Cc, 2), (m.Bcc, 3) })
                foreach (var a in list.Mailboxes) item.Recipients.Add(string.IsNullOrEmpty(a.Name) ? a.Address : a.Name, a.Address, type);
            item.Sent = !m.Headers.Contains("X-Unsent");
            if (item.Sent) item.SentOn = m.Date == DateTimeOffset.MinValue ? DateTime.Now : m.Date.LocalDateTime;
            item.SendUsingAccount = ns.Accounts.list.FirstOrDefault(a => a.SmtpAddress == m.Headers[Acct]);
            foreach (var h in m.Headers.Where(h => h.Field == Prop))
            {
                var kv = h.Value.Trim().Split('=');
                item.UserProperties.Add(Uri.UnescapeDataString(kv[0]), OlUserPropertyType.olText).Value = Uri.UnescapeDataString(kv[1]);
            }
            var leaves = new List<(MimeEntity part, Multipart parent)>();
            Walk(m.Body, null, leaves);
            TextPart text = null, html = null;
            foreach (var (part, parent) in leaves)
            {
                if (part is TextPart t && !t.IsAttachment && t.IsPlain && text == null) text = t;
                else if (part is TextPart h && !h.IsAttachment && h.IsHtml && html == null) html = h;
                else item.Attachments.Put(NameOf(part, parent, item.Attachments.Count + 1), Bytes(part));
            }
            if (html != null) item.HTMLBody = html.Text;
            if (text != null || html == null) item.Body = Crlf(text?.Text ?? "");
            return item;
        }

        static void Walk(MimeEntity e, Multipart parent, List<(MimeEntity, Multipart)> leaves)
        {
            if (e is Multipart mp) foreach (var c in mp) Walk(c, mp, leaves);
            else if (e != null) leaves.Add((e, parent));
        }

        static string NameOf(MimeEntity part, Multipart parent, int n)
        {
            if (part is MimePart p && !string.IsNullOrEmpty(p.FileName)) return p.FileName;
            if (part is MessagePart mp) return (mp.Message.Subject ?? "message") + ".eml";
            if (part.ContentType.IsMimeType("application", "pgp-encrypted")) return "PGPMIME version identification";
            if (parent != null && parent.ContentType.IsMimeType("multipart", "encrypted")) return "encrypted.asc";
            return $"ATT{n:00000}" + (MimeTypes.TryGetExtension(part.ContentType.MimeType, out var ext) ? ext : ".dat");
        }

        static byte[] Bytes(MimeEntity part)
        {
            using (var s = new MemoryStream())
            {
                if (part is MimePart p) p.Content?.DecodeTo(s);
                else ((MessagePart)part).Message.WriteTo(s);
                return s.ToArray();
            }
        }

        static string Crlf(string s) => s.Replace("\r\n", "\n").Replace("\n", "\r\n");
    }
}
