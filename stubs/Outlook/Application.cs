// Stands in for Outlook's application object model (Microsoft.Office.Interop.Outlook): the application, its session
// (NameSpace) with accounts, the explorer with its selection and the inspectors, all in memory.
// Public members beyond Outlook's (Deliver, ShowContextMenu, ShowInlineResponse, SelectAttachments) let a host act as the user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Interop.Redemption")]

namespace Microsoft.Office.Interop.Outlook
{
    public class _Application
    {
        internal ApplicationEvents_11_ItemSendEventHandler itemSend;
        internal ApplicationEvents_11_NewMailExEventHandler newMailEx;
        internal ApplicationEvents_11_QuitEventHandler quit;
        internal ApplicationEvents_11_ItemContextMenuDisplayEventHandler itemContextMenu;
        internal ApplicationEvents_11_AttachmentContextMenuDisplayEventHandler attachmentContextMenu;
        readonly Explorer explorer;

        internal _Application(string displayName, string smtpAddress)
        {
            Session = new NameSpace(this, displayName, smtpAddress);
            Inspectors = new Inspectors();
            explorer = new Explorer();
        }

        public NameSpace Session { get; }
        public Inspectors Inspectors { get; }
        /// <summary>
        /// A fixed version string, whatever the host would report.
        /// </summary>
        public string Version => "16.0.0.0";
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        public Explorer ActiveExplorer() => explorer;
        /// <summary>
        /// The inspector opened last, which is not necessarily the one the user last brought
        /// forward.
        /// </summary>
        public Inspector ActiveInspector() => Inspectors.list.LastOrDefault();
        /// <summary>
        /// ItemType is ignored: every call gives a mail item in the Drafts folder, sent from the
        /// first account.
        /// </summary>
        public object CreateItem(OlItemType ItemType) =>
            new MailItem(Session, Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts)) { SendUsingAccount = Session.Accounts[1] };

        // Delivers a received message (a MIME file) into the Inbox, as the transport would, and raises NewMailEx.
        public MailItem Deliver(string emlPath)
        {
            var item = Mime.Read(Session, emlPath);
            item.MoveTo(Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            newMailEx?.Invoke(item.EntryID);
            return item;
        }

        // A right click on selected items (Selection) or attachments (AttachmentSelection).
        public void ShowContextMenu(object target)
        {
            // The command bar argument is null in this stub, where Outlook passes the menu's
            // CommandBar.
            if (target is Selection s) itemContextMenu?.Invoke(null, s);
            else if (target is AttachmentSelection a) attachmentContextMenu?.Invoke(null, a);
        }

        public void Quit()
        {
            foreach (var i in Inspectors.list.ToList()) i.Close(OlInspectorClose.olDiscard);
            explorer.close?.Invoke();
            quit?.Invoke();
        }
    }

    public class Application : _Application, ApplicationEvents_11_Event
    {
        public Application(string displayName = "Outlook User", string smtpAddress = "user@example.org") : base(displayName, smtpAddress) { }

        event ApplicationEvents_11_ItemSendEventHandler ApplicationEvents_11_Event.ItemSend { add { itemSend += value; } remove { itemSend -= value; } }
        event ApplicationEvents_11_NewMailExEventHandler ApplicationEvents_11_Event.NewMailEx { add { newMailEx += value; } remove { newMailEx -= value; } }
        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit { add { quit += value; } remove { quit -= value; } }
        event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ApplicationEvents_11_Event.ItemContextMenuDisplay { add { itemContextMenu += value; } remove { itemContextMenu -= value; } }
        event ApplicationEvents_11_AttachmentContextMenuDisplayEventHandler ApplicationEvents_11_Event.AttachmentContextMenuDisplay { add { attachmentContextMenu += value; } remove { attachmentContextMenu -= value; } }
    }

    public class _NameSpace
    {
        internal readonly _Application app;
        internal readonly List<Store> stores = new List<Store>();
        internal static _NameSpace last;

        internal _NameSpace(_Application app, string displayName, string smtpAddress)
        {
            this.app = app;
            last = this;
            Accounts = new Accounts();
            Accounts.list.Add(new Account { DisplayName = displayName, UserName = displayName, SmtpAddress = smtpAddress });
            DefaultStore = AddStore("", displayName, true);
        }

        public Stores Stores => new Stores(stores);
        internal Store DefaultStore { get; }
        public Accounts Accounts { get; }
        /// <summary>
        /// The namespace itself, rather than a MAPI session object.
        /// </summary>
        public object MAPIOBJECT => this;
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => DefaultStore.GetDefaultFolder(FolderType);

        /// <summary>
        /// EntryIDStore is ignored, and only mail items are searched.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            Folders().SelectMany(f => f.items.OfType<_MailItem>()).FirstOrDefault(i => i.EntryID == EntryIDItem) ?? throw new COMException("The item could not be found: " + EntryIDItem);

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null) =>
            Folders().FirstOrDefault(f => f.EntryID == EntryIDFolder) ?? throw new COMException("The folder could not be found: " + EntryIDFolder);

        public object OpenSharedItem(string Path) => Mime.Read(this, Path);
        /// <summary>
        /// Type is ignored; the store is named after the file name.
        /// </summary>
        public void AddStoreEx(object Store, OlStoreType Type) => AddStore((string)Store, System.IO.Path.GetFileNameWithoutExtension((string)Store), false);
        public void RemoveStore(MAPIFolder Folder) => stores.Remove(Folder.Store);

        internal Store AddStore(string path, string name, bool mailbox)
        {
            var s = stores.FirstOrDefault(x => path != "" && x.FilePath == path);
            if (s == null) stores.Add(s = new Store(this, path, name ?? System.IO.Path.GetFileNameWithoutExtension(path), mailbox));
            return s;
        }

        internal IEnumerable<MAPIFolder> Folders() => stores.SelectMany(s => s.root.Tree());
    }

    public class NameSpace : _NameSpace
    {
        internal NameSpace(_Application app, string displayName, string smtpAddress) : base(app, displayName, smtpAddress) { }
    }

    public class _Account
    {
        public string DisplayName { get; internal set; }
        public string UserName { get; internal set; }
        public string SmtpAddress { get; internal set; }
    }

    public class Account : _Account { }

    public class _Accounts
    {
        internal readonly List<Account> list = new List<Account>();
        public int Count => list.Count;
        /// <summary>
        /// Takes only a 1-based number; a name, which Outlook also accepts, fails the cast here.
        /// </summary>
        public Account this[object Index] => list[(int)Index - 1];
    }

    public class Accounts : _Accounts { }

    public class Selection
    {
        internal readonly List<object> list = new List<object>();
        public int Count => list.Count;
        public object this[object Index] => list[(int)Index - 1];
    }

    public class AttachmentSelection
    {
        readonly Attachment[] list;
        internal AttachmentSelection(Attachment[] a) { list = a; }
        public int Count => list.Length;
        public Attachment this[object Index] => list[(int)Index - 1];
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        internal ExplorerEvents_10_SelectionChangeEventHandler selectionChange;
        internal ExplorerEvents_10_CloseEventHandler close;
        internal ExplorerEvents_10_InlineResponseEventHandler inlineResponse;
        internal ExplorerEvents_10_InlineResponseCloseEventHandler inlineResponseClose;

        public Selection Selection { get; private set; } = new Selection();
        public object ActiveInlineResponse { get; private set; }
        public AttachmentSelection AttachmentSelection { get; private set; } = new AttachmentSelection(new Attachment[0]);

        public void ClearSelection() { Selection = new Selection(); selectionChange?.Invoke(); }
        public void AddToSelection(object Item) { Selection.list.Add(Item); selectionChange?.Invoke(); }
        public void SelectAttachments(params Attachment[] attachments) => AttachmentSelection = new AttachmentSelection(attachments);

        // The user starts a response in the reading pane.
        public void ShowInlineResponse(object Item) { ActiveInlineResponse = Item; inlineResponse?.Invoke(Item); }

        internal void CloseInlineResponse()
        {
            if (ActiveInlineResponse == null) return;
            inlineResponseClose?.Invoke();
            ActiveInlineResponse = null;
        }

        event ExplorerEvents_10_SelectionChangeEventHandler ExplorerEvents_10_Event.SelectionChange { add { selectionChange += value; } remove { selectionChange -= value; } }
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add { close += value; } remove { close -= value; } }
        event ExplorerEvents_10_InlineResponseEventHandler ExplorerEvents_10_Event.InlineResponse { add { inlineResponse += value; } remove { inlineResponse -= value; } }
        event ExplorerEvents_10_InlineResponseCloseEventHandler ExplorerEvents_10_Event.InlineResponseClose { add { inlineResponseClose += value; } remove { inlineResponseClose -= value; } }
    }

    public class Inspectors : InspectorsEvents_Event
    {
        internal readonly List<Inspector> list = new List<Inspector>();
        internal InspectorsEvents_NewInspectorEventHandler newInspector;
        public int Count => list.Count;
        public Inspector this[object Index] => list[(int)Index - 1];
        event InspectorsEvents_NewInspectorEventHandler InspectorsEvents_Event.NewInspector { add { newInspector += value; } remove { newInspector -= value; } }
    }

    public class _Inspector
    {
        internal InspectorEvents_10_ActivateEventHandler activate;
        internal InspectorEvents_10_CloseEventHandler close;
        internal _Inspector(_MailItem item) { CurrentItem = item; }

        public object CurrentItem { get; }
        public AttachmentSelection AttachmentSelection { get; private set; } = new AttachmentSelection(new Attachment[0]);
        public void SelectAttachments(params Attachment[] attachments) => AttachmentSelection = new AttachmentSelection(attachments);
        public void Activate() => activate?.Invoke();
        public void Close(OlInspectorClose SaveMode) => ((_MailItem)CurrentItem).Close(SaveMode);
    }

    public class Inspector : _Inspector, InspectorEvents_10_Event
    {
        internal Inspector(_MailItem item) : base(item) { }
        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add { activate += value; } remove { activate -= value; } }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { close += value; } remove { close -= value; } }
    }
}
