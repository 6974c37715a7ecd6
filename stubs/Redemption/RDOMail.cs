// Stands in for Redemption's RDOMail with its user properties and recipients (namespace Redemption): a view of the
// Outlook stand-in's mail item that saves, moves and deletes it without raising Outlook's item events.
using System;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class RDOMail
    {
        internal readonly _MailItem m;
        const string OnBehalfName = "http://schemas.microsoft.com/mapi/proptag/0x0042001F", OnBehalfAddress = "http://schemas.microsoft.com/mapi/proptag/0x0065001F";
        internal RDOMail(_MailItem m) { this.m = m; }

        public string EntryID => m.EntryID;
        public string Subject { get => m.Subject; set => m.Subject = value; }
        public string Body { get => m.Body; set => m.Body = value; }
        public string HTMLBody { get => m.HTMLBody; set => m.HTMLBody = value; }
        public bool Sent { get => m.Sent; set => m.Sent = value; }
        public DateTime SentOn { get => m.SentOn; set => m.SentOn = value; }
        public string SenderEmailAddress { get => m.SenderEmailAddress; set => m.SenderEmailAddress = value; }
        public RDOUserProperties UserProperties => new RDOUserProperties(m.UserProperties);
        public RDORecipients Recipients => new RDORecipients(m.Recipients);

        public RDOAddressEntry Sender
        {
            get => m.SenderEmailAddress == null ? null : new RDOAddressEntry(m.SenderName, m.SenderEmailAddress);
            set { m.SenderName = value?.Name; m.SenderEmailAddress = value?.Address; }
        }

        public RDOAddressEntry SentOnBehalfOf
        {
            get => m.PropertyAccessor.GetProperty(OnBehalfAddress) is string a ? new RDOAddressEntry((string)m.PropertyAccessor.GetProperty(OnBehalfName), a) : Sender;
            set { m.PropertyAccessor.SetProperty(OnBehalfName, value?.Name); m.PropertyAccessor.SetProperty(OnBehalfAddress, value?.Address); }
        }

        public RDOAccount Account
        {
            // Every account comes back as an RDOPOP3Account, so AccountType reads atPOP3 even
            // where Redemption would give an Exchange or IMAP account.
            get => m.SendUsingAccount == null ? null : new RDOPOP3Account(m.SendUsingAccount);
            set => m.SendUsingAccount = value?.a;
        }

        public void Save() => m.Commit();
        /// <summary>
        /// DeleteFlags is ignored here, while Redemption reads it to choose how the message is
        /// deleted.
        /// </summary>
        public void Delete(object DeleteFlags = null) => m.Remove();
        public RDOMail Move(RDOFolder DestFolder) => new RDOMail(m.MoveTo(DestFolder.f));

        // DestObj is another RDOMail, which takes this mail's content.
        public object CopyTo(object DestObj)
        {
            m.CopyTo(((RDOMail)DestObj).m);
            return DestObj;
        }
    }

    public class RDOUserProperties
    {
        readonly UserProperties p;
        internal RDOUserProperties(UserProperties p) { this.p = p; }
        public RDOUserProperty Find(string Name, object Custom = null) => p.Find(Name) is UserProperty u ? new RDOUserProperty(u) : null;
        public RDOUserProperty Add(string Name, rdoUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null) =>
            new RDOUserProperty(p.Add(Name, (OlUserPropertyType)Type));
    }

    public class RDOUserProperty
    {
        readonly UserProperty u;
        internal RDOUserProperty(UserProperty u) { this.u = u; }
        public string Name => u.Name;
        public object Value { get => u.Value; set => u.Value = value; }
    }

    public class RDORecipients
    {
        readonly Recipients r;
        internal RDORecipients(Recipients r) { this.r = r; }
        public int Count => r.Count;
        public RDORecipient this[object Index] => new RDORecipient(r[Index]);
        public void Remove(int Index) => r.Remove(Index);
        /// <summary>
        /// ShowDialog and ParentWndHandle are ignored, so no dialog is ever shown.
        /// </summary>
        public bool ResolveAll(object ShowDialog = null, object ParentWndHandle = null) => r.ResolveAll();

        // Name is a recipient (copied here) or a name or address.
        public RDORecipient Add(object Name) =>
            new RDORecipient(Name is RDORecipient x ? r.Add(x.Name, x.Address, x.Type) : r.Add((string)Name));

        /// <summary>
        /// AddressType is ignored here, unlike Redemption, which uses it as the recipient's address
        /// type.
        /// </summary>
        public RDORecipient AddEx(string Name, object Address = null, object AddressType = null, object Type = null) =>
            new RDORecipient(r.Add(Name, Address as string, Type == null || Type == System.Type.Missing ? 1 : Convert.ToInt32(Type)));
    }

    public class RDORecipient
    {
        readonly Recipient r;
        internal RDORecipient(Recipient r) { this.r = r; }
        public string Name => r.Name;
        public string Address => r.Address;
        public int Type => r.Type;
        public RDOAddressEntry AddressEntry => r.Resolved ? new RDOAddressEntry(r.Name, r.Address) : null;
    }
}
