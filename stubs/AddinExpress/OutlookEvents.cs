// Stands in for Add-in Express's Outlook event components: ADXOutlookAppEvents passes on the
// application's, explorers' and inspectors' events; ADXOutlookItemEvents passes an item's events to
// its Process* methods, and a Cancel set there goes back to the item.
using System;
using System.ComponentModel;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
	public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
	public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);
	public delegate void ADXOlNewMailEx_EventHandler(object sender, string entryIDCollection);
	public delegate void ADXOlContextMenu_EventHandler(object sender, object commandBar, object target);
	public delegate void ADXOlExplorerInlineResponse_EventHandler(object sender, object item);
	public delegate void ADXOlExplorerInlineResponseCloseEx_EventHandler(object sender, object item);

	static class Connector
	{
		internal static void Connect(ADXAddinModule module, object app)
		{
			foreach (object c in module.GetContainer().Components)
			{
				(c as ADXOutlookAppEvents)?.Connect((Outlook._Application)app);
				(c as ADXOlFormsManager)?.Connect((Outlook._Application)app);
			}
			((Outlook.ApplicationEvents_11_Event)app).Quit += module.Shutdown;
		}
	}

	public class ADXOutlookAppEvents : Component
	{
		public ADXOutlookAppEvents(IContainer container) { container?.Add(this); }

		public event EventHandler Quit;
		public event ADXOlInspector_EventHandler NewInspector, InspectorActivate, InspectorClose;
		public event ADXOlExplorer_EventHandler ExplorerClose, ExplorerSelectionChange;
		public event ADXOlNewMailEx_EventHandler NewMailEx;
		public event ADXOlContextMenu_EventHandler AttachmentContextMenuDisplay, ItemContextMenuDisplay;
		public event ADXOlExplorerInlineResponse_EventHandler ExplorerInlineResponse;
		public event ADXOlExplorerInlineResponseCloseEx_EventHandler ExplorerInlineResponseCloseEx;

		internal void Connect(Outlook._Application app)
		{
			var events = (Outlook.ApplicationEvents_11_Event)app;
			events.Quit += () => Quit?.Invoke(this, EventArgs.Empty);
			events.NewMailEx += ids => NewMailEx?.Invoke(this, ids);
			events.ItemContextMenuDisplay += (bar, selection) => ItemContextMenuDisplay?.Invoke(this, bar, selection);
			events.AttachmentContextMenuDisplay += (bar, selection) => AttachmentContextMenuDisplay?.Invoke(this, bar, selection);
			// Only the explorer that is active at connect time is watched, so explorers opened
			// later raise none of these events, whereas Add-in Express follows every explorer.
			Outlook.Explorer explorer = app.ActiveExplorer();
			var explorerEvents = (Outlook.ExplorerEvents_10_Event)explorer;
			explorerEvents.SelectionChange += () => ExplorerSelectionChange?.Invoke(this, explorer);
			explorerEvents.Close += () => ExplorerClose?.Invoke(this, explorer);
			explorerEvents.InlineResponse += item => ExplorerInlineResponse?.Invoke(this, item);
			explorerEvents.InlineResponseClose += () => ExplorerInlineResponseCloseEx?.Invoke(this, explorer.ActiveInlineResponse);
			((Outlook.InspectorsEvents_Event)app.Inspectors).NewInspector += inspector =>
			{
				string folder = ((inspector.CurrentItem as Outlook._MailItem)?.Parent as Outlook.MAPIFolder)?.Name;
				var inspectorEvents = (Outlook.InspectorEvents_10_Event)inspector;
				inspectorEvents.Activate += () => InspectorActivate?.Invoke(this, inspector, folder);
				inspectorEvents.Close += () => InspectorClose?.Invoke(this, inspector, folder);
				NewInspector?.Invoke(this, inspector, folder);
			};
		}
	}

	public abstract class ADXOutlookItemEvents
	{
		/// <summary>
		/// The module argument is ignored in this stub.
		/// </summary>
		protected ADXOutlookItemEvents(ADXAddinModule module) { }

		public object ItemObj { get; private set; }
		public bool IsConnected { get { return ItemObj != null; } }

		// Only mail items raise item events here; there is no COM reference to release.
		public void ConnectTo(object item, bool autoRelease)
		{
			RemoveConnection();
			var events = item as Outlook.ItemEvents_10_Event;
			if (events == null)
				return;
			ItemObj = item;
			events.Open += Open;
			events.Read += ProcessRead;
			events.Write += Write;
			events.Close += Close;
			events.Send += Send;
			events.Reply += Reply;
			events.ReplyAll += ReplyAll;
			events.Forward += Forward;
			events.BeforeDelete += BeforeDelete;
			events.AttachmentAdd += ProcessAttachmentAdd;
			events.AttachmentRemove += ProcessAttachmentRemove;
			events.BeforeAttachmentSave += BeforeAttachmentSave;
		}

		public void RemoveConnection()
		{
			var events = ItemObj as Outlook.ItemEvents_10_Event;
			ItemObj = null;
			if (events == null)
				return;
			events.Open -= Open;
			events.Read -= ProcessRead;
			events.Write -= Write;
			events.Close -= Close;
			events.Send -= Send;
			events.Reply -= Reply;
			events.ReplyAll -= ReplyAll;
			events.Forward -= Forward;
			events.BeforeDelete -= BeforeDelete;
			events.AttachmentAdd -= ProcessAttachmentAdd;
			events.AttachmentRemove -= ProcessAttachmentRemove;
			events.BeforeAttachmentSave -= BeforeAttachmentSave;
		}

		static bool Run(bool cancel, Action<ADXCancelEventArgs> process)
		{
			var e = new ADXCancelEventArgs(cancel);
			process(e);
			return e.Cancel;
		}

		void Open(ref bool cancel) { cancel = Run(cancel, ProcessOpen); }
		void Write(ref bool cancel) { cancel = Run(cancel, ProcessWrite); }
		void Close(ref bool cancel) { cancel = Run(cancel, ProcessClose); }
		void Send(ref bool cancel) { cancel = Run(cancel, ProcessSend); }
		void Reply(object response, ref bool cancel) { cancel = Run(cancel, e => ProcessReply(response, e)); }
		void ReplyAll(object response, ref bool cancel) { cancel = Run(cancel, e => ProcessReplyAll(response, e)); }
		void Forward(object forward, ref bool cancel) { cancel = Run(cancel, e => ProcessForward(forward, e)); }
		void BeforeDelete(object item, ref bool cancel) { cancel = Run(cancel, e => ProcessBeforeDelete(item, e)); }
		void BeforeAttachmentSave(Outlook.Attachment attachment, ref bool cancel) { cancel = Run(cancel, e => ProcessBeforeAttachmentSave(attachment, e)); }

		/// <summary>
		/// Only the Process methods wired in ConnectTo are ever called here. BeforeAutoSave,
		/// BeforeCheckNames, PropertyChange, CustomPropertyChange, Unload, BeforeRead, AfterWrite,
		/// CustomAction and the attachment methods other than AttachmentAdd, AttachmentRemove and
		/// BeforeAttachmentSave are never raised, whereas Add-in Express calls each of them on its
		/// Outlook item event.
		/// </summary>
		public abstract void ProcessOpen(ADXCancelEventArgs e);
		public abstract void ProcessSend(ADXCancelEventArgs e);
		public abstract void ProcessWrite(ADXCancelEventArgs e);
		public abstract void ProcessBeforeAutoSave(ADXCancelEventArgs e);
		public abstract void ProcessBeforeCheckNames(ADXCancelEventArgs e);
		public abstract void ProcessClose(ADXCancelEventArgs e);
		public abstract void ProcessForward(object forward, ADXCancelEventArgs e);
		public abstract void ProcessReply(object response, ADXCancelEventArgs e);
		public abstract void ProcessReplyAll(object response, ADXCancelEventArgs e);
		public abstract void ProcessBeforeAttachmentRead(object attachment, ADXCancelEventArgs e);
		public abstract void ProcessBeforeAttachmentSave(object attachment, ADXCancelEventArgs e);
		public abstract void ProcessBeforeDelete(object item, ADXCancelEventArgs e);
		public abstract void ProcessBeforeAttachmentAdd(object attachment, ADXCancelEventArgs e);
		public abstract void ProcessBeforeAttachmentPreview(object attachment, ADXCancelEventArgs e);
		public abstract void ProcessBeforeAttachmentWriteToTempFile(object attachment, ADXCancelEventArgs e);
		public abstract void ProcessAttachmentRemove(object attachment);
		public abstract void ProcessAttachmentAdd(object attachment);
		public abstract void ProcessAttachmentRead(object attachment);
		public abstract void ProcessPropertyChange(string name);
		public abstract void ProcessCustomPropertyChange(string name);
		public abstract void ProcessRead();
		public abstract void ProcessUnload();
		public abstract void ProcessBeforeRead();
		public abstract void ProcessAfterWrite();
		public abstract void ProcessCustomAction(object action, object response, ADXCancelEventArgs e);
	}
}
