// Stands in for Redemption's RDO session, stores, folders, items and accounts (namespace Redemption). An RDOSession is
// joined to the Outlook stand-in by MAPIOBJECT (or Logon) and works on the same in-memory stores and mail items.
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum rdoDefaultFolders { olFolderDeletedItems = 3, olFolderSentMail = 5, olFolderInbox = 6 }
    public enum rdoStoreType { olStoreDefault = 1 }
    public enum rdoUserPropertyType { olText = 1 }
    public enum rdoAccountType { atExchange = 0, atPOP3 = 1, atIMAP = 2 }

    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession() => new RDOSession();
        public static SafeMailItem new_SafeMailItem() => new SafeMailItem();
        public static SafeExplorer new_SafeExplorer() => new SafeExplorer();
    }

    public class RDOSession
    {
        internal _NameSpace ns;
        internal RDOSession() { }

        public object MAPIOBJECT { get => ns; set => ns = (_NameSpace)value; }
        /// <summary>
        /// Every argument is ignored: no profile is opened, and a session that has no MAPIOBJECT
        /// yet takes _NameSpace.last.
        /// </summary>
        public void Logon(object ProfileName = null, object Password = null, object ShowDialog = null, object NewSession = null, object ParentWindowHandle = null, object NoMailbox = null) => ns = ns ?? _NameSpace.last;
        public void Logoff() => ns = null;
        public RDOStores Stores => new RDOStores(ns);
        public RDOAccounts Accounts => new RDOAccounts(ns);
        public RDOAddressEntry CurrentUser => new RDOAddressEntry(ns.Accounts[1].DisplayName, ns.Accounts[1].SmtpAddress);

        public RDOStore GetStoreFromID(string EntryID, object Flags = null) =>
            new RDOStore(ns.stores.FirstOrDefault(s => s.StoreID == EntryID) ?? throw new COMException("The store could not be found: " + EntryID));

        public RDOFolder GetFolderFromID(string EntryID, object EntryIDStore = null, object Flags = null) => new RDOFolder2(ns.GetFolderFromID(EntryID));
        public RDOMail GetMessageFromID(string EntryID, object EntryIDStore = null, object Flags = null) => new RDOMail((_MailItem)ns.GetItemFromID(EntryID));
        public RDOMail GetMessageFromMsgFile(string FileName, object CreateNew = null) => new RDOMail((_MailItem)ns.OpenSharedItem(FileName));

        public RDOAddressEntry GetAddressEntryFromID(string EntryID, object Flags = null)
        {
            var e = AddressEntry.FromID(EntryID);
            return new RDOAddressEntry(e.Name, e.Address);
        }
    }

    public class RDOStores
    {
        readonly _NameSpace ns;
        internal RDOStores(_NameSpace ns) { this.ns = ns; }
        /// <summary>
        /// Format is ignored, and DisplayName counts only when it is a string; Redemption uses
        /// Format to choose the kind of PST file.
        /// </summary>
        public RDOPstStore AddPSTStore(string Path, object Format = null, object DisplayName = null) => new RDOPstStore(ns.AddStore(Path, DisplayName as string, false));
    }

    public class RDOStore
    {
        internal readonly Store store;
        internal RDOStore(Store store) { this.store = store; }
        public string EntryID => store.StoreID;
        public RDOFolder IPMRootFolder => new RDOFolder2(store.GetRootFolder());
        public RDOFolder GetDefaultFolder(rdoDefaultFolders FolderType) => new RDOFolder2(store.GetDefaultFolder((OlDefaultFolders)FolderType));
    }

    public class RDOPstStore : RDOStore
    {
        internal RDOPstStore(Store store) : base(store) { }
        public void Remove() => store.ns.stores.Remove(store);
    }

    public class RDOFolder
    {
        internal readonly MAPIFolder f;
        internal RDOFolder(MAPIFolder f) { this.f = f; }
        public string EntryID => f.EntryID;
        public string Name => f.Name;
        public RDOFolders Folders => new RDOFolders(f);
        public RDOItems Items => new RDOItems(f);
    }

    public class RDOFolder2 : RDOFolder
    {
        internal RDOFolder2(MAPIFolder f) : base(f) { }
    }

    public class RDOFolders
    {
        readonly MAPIFolder f;
        internal RDOFolders(MAPIFolder f) { this.f = f; }
        public int Count => f.Folders.Count;
        public RDOFolder this[object Index] => new RDOFolder2(f.Folders[Index]);
        public RDOFolder Add(string Name, object Type = null) => new RDOFolder2(f.Folders.Add(Name));
    }

    public class RDOItems
    {
        readonly MAPIFolder f;
        internal RDOItems(MAPIFolder f) { this.f = f; }
        public int Count => f.Items.Count;
        public RDOMail this[object Index] => new RDOMail((_MailItem)f.Items[Index]);
        /// <summary>
        /// Type is ignored and the new item is always cast to a mail, so this stub cannot add the
        /// other kinds of item that Redemption can.
        /// </summary>
        public RDOMail Add(object Type = null) => new RDOMail((_MailItem)f.Items.Add());
    }

    public class RDOAccounts
    {
        readonly _NameSpace ns;
        internal RDOAccounts(_NameSpace ns) { this.ns = ns; }
        public int Count => ns.Accounts.Count;
        /// <summary>
        /// Each account is wrapped as an RDOPOP3Account whatever its kind, unlike Redemption.
        /// </summary>
        public RDOAccount this[object Index] => new RDOPOP3Account(ns.Accounts[Index]);
    }

    public class RDOAccount
    {
        internal readonly Account a;
        internal RDOAccount(Account a) { this.a = a; }
        public virtual rdoAccountType AccountType => rdoAccountType.atPOP3;
        public string UserName => a.UserName;
        public string SMTPAddress => a.SmtpAddress;
        public RDOAddressEntry CurrentUser => new RDOAddressEntry(a.DisplayName, a.SmtpAddress);
    }

    public class RDOPOP3Account : RDOAccount { internal RDOPOP3Account(Account a) : base(a) { } }
    public class RDOIMAPAccount : RDOAccount { internal RDOIMAPAccount(Account a) : base(a) { } public override rdoAccountType AccountType => rdoAccountType.atIMAP; }
    public class RDOExchangeAccount : RDOAccount { internal RDOExchangeAccount(Account a) : base(a) { } public override rdoAccountType AccountType => rdoAccountType.atExchange; }

    public class RDOAddressEntry
    {
        internal RDOAddressEntry(string name, string address) { Name = name; Address = address; }
        public string Name { get; }
        public string Address { get; }
        public string SMTPAddress => Address;
    }
}
