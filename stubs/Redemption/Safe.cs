// Stands in for Redemption's Safe* objects (SafeMailItem, SafeRecipients, SafeRecipient, SafeExplorer): MAPI
// properties of the Outlook stand-in's items by property tag, named properties by GetIDsFromNames, and the explorer's
// inline response.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class SafeMailItem
    {
        _MailItem m;
        internal SafeMailItem() { }
        public object Item { get => m; set => m = (_MailItem)value; }
        public SafeRecipients Recipients => new SafeRecipients(m.Recipients);
        /// <summary>
        /// bCreate is ignored: an unknown name always gets a new id here, whereas Redemption
        /// creates one only when asked.
        /// </summary>
        public int GetIDsFromNames(string GUID, object ID, object bCreate = null) => Tags.Named(GUID, ID);

        [IndexerName("Fields")]
        public object this[int PropTag]
        {
            get => m.PropertyAccessor.GetProperty(Tags.Schema(PropTag));
            set => m.PropertyAccessor.SetProperty(Tags.Schema(PropTag), value);
        }
    }

    public class SafeRecipients
    {
        readonly Recipients r;
        internal SafeRecipients(Recipients r) { this.r = r; }
        public int Count => r.Count;
        public SafeRecipient this[object Index] => new SafeRecipient(r[Index]);
    }

    public class SafeRecipient
    {
        readonly Recipient r;
        internal SafeRecipient(Recipient r) { this.r = r; }

        [IndexerName("Fields")]
        public object this[int PropTag]
        {
            get => r.fields.TryGetValue(Tags.Schema(PropTag), out var v) ? v : null;
            set => r.fields[Tags.Schema(PropTag)] = value;
        }
    }

    public class SafeExplorer
    {
        Explorer e;
        internal SafeExplorer() { }
        public object Item { get => e; set => e = (Explorer)value; }
        public void ActiveInlineResponseDiscard() => e.CloseInlineResponse();
    }

    // Property tags: a named property gets an id from 0x8000 up, kept by its schema name.
    static class Tags
    {
        static readonly List<string> names = new List<string>();

        internal static int Named(string guid, object id)
        {
            var g = new Guid(guid).ToString("B").ToUpperInvariant();
            var name = id is int i ? $"http://schemas.microsoft.com/mapi/id/{g}/{i:X4}" : $"http://schemas.microsoft.com/mapi/string/{g}/{id}";
            lock (names)
            {
                if (!names.Contains(name)) names.Add(name);
                return (0x8000 + names.IndexOf(name)) << 16;
            }
        }

        internal static string Schema(int tag)
        {
            var id = (tag >> 16) & 0xFFFF;
            return id >= 0x8000 ? names[id - 0x8000] : $"http://schemas.microsoft.com/mapi/proptag/0x{tag:X8}";
        }
    }
}
