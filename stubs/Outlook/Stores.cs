// Stands in for Outlook's message stores (Microsoft.Office.Interop.Outlook Stores, Store, MAPIFolder, Folder, Folders,
// Items): each store a tree of folders holding mail items, in memory. A PST store is known by its file path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Stores
    {
        readonly List<Store> list;
        internal Stores(List<Store> list) { this.list = list; }
        public int Count => list.Count;
        public Store this[object Index] => list[(int)Index - 1];
    }

    public class Store
    {
        internal readonly _NameSpace ns;
        internal readonly Folder root;
        internal readonly Dictionary<OlDefaultFolders, MAPIFolder> defaults = new Dictionary<OlDefaultFolders, MAPIFolder>();

        internal Store(_NameSpace ns, string path, string name, bool mailbox)
        {
            this.ns = ns;
            FilePath = path;
            DisplayName = name;
            root = new Folder(this, null, "Root");
            Add(OlDefaultFolders.olFolderDeletedItems, "Deleted Items");
            if (mailbox)
            {
                Add(OlDefaultFolders.olFolderInbox, "Inbox");
                Add(OlDefaultFolders.olFolderOutbox, "Outbox");
                Add(OlDefaultFolders.olFolderSentMail, "Sent Items");
                Add(OlDefaultFolders.olFolderDrafts, "Drafts");
                Add(OlDefaultFolders.olFolderContacts, "Contacts");
            }
        }

        void Add(OlDefaultFolders kind, string name) => defaults[kind] = root.Folders.Add(name);

        public string StoreID { get; } = Ids.New();
        public string FilePath { get; }
        public string DisplayName { get; }
        public MAPIFolder GetRootFolder() => root;
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => defaults[FolderType];
    }

    public class MAPIFolder
    {
        internal readonly List<object> items = new List<object>();
        internal readonly List<Folder> folders = new List<Folder>();

        internal MAPIFolder(Store store, MAPIFolder parent, string name) { Store = store; Parent = parent; Name = name; }

        public string Name { get; set; }
        public string EntryID { get; } = Ids.New();
        public Store Store { get; }
        public string StoreID => Store.StoreID;
        public object Parent { get; }
        public Folders Folders => new Folders(this);
        public Items Items => new Items(this);
        internal IEnumerable<MAPIFolder> Tree() => new[] { this }.Concat(folders.SelectMany(f => f.Tree()));
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Store store, MAPIFolder parent, string name) : base(store, parent, name) { }
    }

    public class Folders
    {
        readonly MAPIFolder folder;
        internal Folders(MAPIFolder folder) { this.folder = folder; }
        public int Count => folder.folders.Count;
        public MAPIFolder this[object Index] => folder.folders[(int)Index - 1];

        /// <summary>
        /// Type is ignored, so every added folder is a plain folder, whereas in Outlook it sets the
        /// new folder's default item type.
        /// </summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            var f = new Folder(folder.Store, folder, Name);
            folder.folders.Add(f);
            return f;
        }
    }

    public class Items
    {
        readonly MAPIFolder folder;
        internal Items(MAPIFolder folder) { this.folder = folder; }
        public int Count => folder.items.Count;
        public object this[object Index] => folder.items[(int)Index - 1];
        /// <summary>
        /// With no type, this stub makes a MailItem in any folder; Outlook makes an item of the
        /// folder's default kind, such as a contact in a contacts folder.
        /// </summary>
        public object Add(object Type = null) =>
            Type is OlItemType t && t == OlItemType.olContactItem ? new ContactItem(folder) : (object)new MailItem(folder.Store.ns, folder);
    }

    // A contact: its e-mail addresses, filed in its folder on Save.
    public class ContactItem
    {
        readonly MAPIFolder folder;
        internal ContactItem(MAPIFolder folder) { this.folder = folder; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public void Save() { if (!folder.items.Contains(this)) folder.items.Add(this); }
    }

    static class Ids
    {
        internal static string New() => Guid.NewGuid().ToString("N").ToUpperInvariant();
    }
}
