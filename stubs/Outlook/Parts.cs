// Stands in for the parts of an Outlook mail item (Microsoft.Office.Interop.Outlook Recipients, Recipient, AddressEntry,
// Attachments, Attachment, UserProperties, UserProperty, PropertyAccessor). Every address is an SMTP address; an
// attachment holds the bytes of the file it was added from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public class Recipients
    {
        internal readonly List<Recipient> list = new List<Recipient>();
        public int Count => list.Count;
        public Recipient this[object Index] => list[(int)Index - 1];

        // Name may be "Display Name <address>" or an address.
        public Recipient Add(string Name)
        {
            var r = Add(Name, null, 1);
            if (MailboxAddress.TryParse(Name, out var m)) { r.Name = string.IsNullOrEmpty(m.Name) ? m.Address : m.Name; r.Address = m.Address; }
            return r;
        }

        public void Remove(int Index) => list.RemoveAt(Index - 1);
        public bool ResolveAll() => list.Count(r => !r.Resolve()) == 0;

        internal Recipient Add(string name, string address, int type)
        {
            var r = new Recipient { Name = name, Address = address, Type = type };
            list.Add(r);
            return r;
        }
    }

    public class Recipient
    {
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        public string Name { get; set; }
        public string Address { get; set; }
        public int Type { get; set; }
        internal bool Resolved => !string.IsNullOrEmpty(Address);
        public AddressEntry AddressEntry => Resolved ? new AddressEntry(Name, Address) : null;

        /// <summary>
        /// No address book is searched: only a name containing "@" resolves, and it becomes its own
        /// address; Outlook resolves names against its address books.
        /// </summary>
        public bool Resolve()
        {
            if (!Resolved && Name != null && Name.Contains("@")) Address = Name;
            return Resolved;
        }
    }

    // An SMTP address entry; its ID carries the name and address, so an entry can be had again from its ID.
    public class AddressEntry
    {
        internal AddressEntry(string name, string address) { Name = name; Address = address; }
        public string Name { get; }
        public string Address { get; }
        /// <summary>
        /// Not a MAPI entry ID as in Outlook, but the hex of the UTF-8 name and address.
        /// </summary>
        public string ID => BitConverter.ToString(Encoding.UTF8.GetBytes(Name + "\n" + Address)).Replace("-", "");
        public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olSmtpAddressEntry;
        public AddressEntries Members => null;
        public ExchangeUser GetExchangeUser() => null;

        public static AddressEntry FromID(string id)
        {
            var b = Enumerable.Range(0, id.Length / 2).Select(i => Convert.ToByte(id.Substring(i * 2, 2), 16)).ToArray();
            var p = Encoding.UTF8.GetString(b).Split('\n');
            return new AddressEntry(p[0], p[1]);
        }
    }

    // Members of a distribution list; every entry here is a plain SMTP address, so no list has any.
    public class AddressEntries
    {
        public int Count => 0;
        public AddressEntry this[object Index] => null;
    }

    public class ExchangeUser
    {
        /// <summary>
        /// Never assigned, so it reads null; Outlook gives the user's SMTP address.
        /// </summary>
        public string PrimarySmtpAddress { get; }
    }

    public class Attachments
    {
        readonly _MailItem item;
        internal readonly List<Attachment> list = new List<Attachment>();
        internal Attachments(_MailItem item) { this.item = item; }
        public int Count => list.Count;
        public Attachment this[object Index] => list[(int)Index - 1];

        // Source is the path of the file to attach; its bytes are read now.
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var a = Put(Path.GetFileName((string)Source), File.ReadAllBytes((string)Source));
            item.attachmentAdd?.Invoke(a);
            return a;
        }

        public void Remove(int Index)
        {
            var a = list[Index - 1];
            list.RemoveAt(Index - 1);
            item.attachmentRemove?.Invoke(a);
        }

        internal Attachment Put(string name, byte[] data)
        {
            var a = new Attachment(item, name, data);
            list.Add(a);
            return a;
        }
    }

    public class Attachment
    {
        internal readonly _MailItem item;
        internal readonly byte[] data;
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        internal Attachment(_MailItem item, string name, byte[] data)
        {
            this.item = item;
            this.data = data;
            FileName = name;
            PropertyAccessor = new PropertyAccessor(fields, null);
        }

        public string FileName { get; }
        public object Parent => item;
        public PropertyAccessor PropertyAccessor { get; }

        public void SaveAsFile(string Path)
        {
            var cancel = false;
            item.beforeAttachmentSave?.Invoke(this, ref cancel);
            if (!cancel) File.WriteAllBytes(Path, data);
        }
    }

    public class UserProperties
    {
        internal readonly List<UserProperty> list = new List<UserProperty>();
        public int Count => list.Count;
        public UserProperty this[object Index] => list[(int)Index - 1];
        public UserProperty Find(string Name, object Custom = null) => list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        public void Remove(int Index) => list.RemoveAt(Index - 1);

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var p = Find(Name);
            if (p == null) list.Add(p = new UserProperty(this, Name, Type));
            return p;
        }
    }

    public class UserProperty
    {
        readonly UserProperties owner;
        internal UserProperty(UserProperties owner, string name, OlUserPropertyType type) { this.owner = owner; Name = name; Type = type; }
        public string Name { get; }
        public OlUserPropertyType Type { get; }
        public object Value { get; set; } = "";
        public void Delete() => owner.list.Remove(this);
    }

    // MAPI properties by schema name ("http://schemas.microsoft.com/mapi/proptag/0x...", ".../mapi/string/{guid}/name").
    // The internet headers of a received mail read as named properties of the PS_INTERNET_HEADERS set.
    public class PropertyAccessor
    {
        internal const string Headers = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        readonly Dictionary<string, object> fields;
        readonly _MailItem item;
        internal PropertyAccessor(Dictionary<string, object> fields, _MailItem item) { this.fields = fields; this.item = item; }

        public void SetProperty(string SchemaName, object Value) => fields[SchemaName] = Value;

        /// <summary>
        /// A property that is not set gives null here; Outlook's GetProperty raises an error
        /// instead.
        /// </summary>
        public object GetProperty(string SchemaName)
        {
            if (fields.TryGetValue(SchemaName, out var v)) return v;
            if (item?.headers != null && SchemaName.StartsWith(Headers, StringComparison.OrdinalIgnoreCase))
                return item.headers[SchemaName.Substring(Headers.Length)];
            return null;
        }
    }
}
