// Stands in for the enumerations of Microsoft.Office.Interop.Outlook (values as Outlook defines them).
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0, olContactItem = 2 }
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderContacts = 10, olFolderDrafts = 16 }
    public enum OlSaveAsType { olMSG = 3, olMSGUnicode = 9 }
    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2 }
    public enum OlUserPropertyType { olText = 1 }
    public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olOutlookDistributionListAddressEntry = 11, olSmtpAddressEntry = 30 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    /// <summary>
    /// Outlook also defines olPromptForSave = 2, which this stub lacks.
    /// </summary>
    public enum OlInspectorClose { olSave = 0, olDiscard = 1 }
    public enum OlStoreType { olStoreDefault = 1 }
}
