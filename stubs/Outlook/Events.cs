// Stands in for the event interfaces and delegates of Microsoft.Office.Interop.Outlook, named as Outlook declares them.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_ReadEventHandler();
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyAllEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ForwardEventHandler(object Forward, ref bool Cancel);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_AttachmentRemoveEventHandler(Attachment Attachment);
    public delegate void ItemEvents_10_BeforeAttachmentSaveEventHandler(Attachment Attachment, ref bool Cancel);

    /// <summary>
    /// Outlook's interface also has events such as PropertyChange and CustomAction; only these
    /// twelve are declared here.
    /// </summary>
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_ReadEventHandler Read;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_ReplyEventHandler Reply;
        event ItemEvents_10_ReplyAllEventHandler ReplyAll;
        event ItemEvents_10_ForwardEventHandler Forward;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
        event ItemEvents_10_BeforeAttachmentSaveEventHandler BeforeAttachmentSave;
    }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void ApplicationEvents_11_QuitEventHandler();
    /// <summary>
    /// Outlook types CommandBar as an Office CommandBar; here it is a plain object.
    /// </summary>
    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(object CommandBar, Selection Selection);
    public delegate void ApplicationEvents_11_AttachmentContextMenuDisplayEventHandler(object CommandBar, AttachmentSelection Attachments);

    /// <summary>
    /// Outlook's interface also has events such as Startup and ItemLoad; only these five are
    /// declared here.
    /// </summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        event ApplicationEvents_11_QuitEventHandler Quit;
        event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;
        event ApplicationEvents_11_AttachmentContextMenuDisplayEventHandler AttachmentContextMenuDisplay;
    }

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }
}
