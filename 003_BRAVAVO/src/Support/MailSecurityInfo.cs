using System;

namespace Support
{
    /// <summary>
    /// How a mail carries its PGP data: Pgp is an inline block in the body, SmimeOpaqueEncrypted a
    /// PGP/MIME message in an encrypted attachment.
    /// </summary>
    internal enum MailKind
    {
        Pgp,
        SmimeOpaqueEncrypted
    }

    /// <summary>
    /// What ResolveMailContent found in a mail: the inline block (Content) or the saved attachment
    /// (TempFilePath).
    /// </summary>
    internal class MailSecurityInfo
    {
        internal MailSecurityInfo(MailKind kind, bool encrypted, bool signed, string tempFilePath)
        {
            Kind = kind;
            IsPGPEncrypted = encrypted;
            IsPGPSigned = signed;
            TempFilePath = tempFilePath;
        }

        internal MailSecurityInfo(MailKind kind, string content, bool encrypted, bool signed, bool brokenFormatting)
            : this(kind, encrypted, signed, null)
        {
            Content = content;
            BrokenFormatting = brokenFormatting;
        }

        internal MailKind Kind { get; }
        internal string Content { get; }
        internal string TempFilePath { get; }
        internal bool IsPGPEncrypted { get; }
        internal bool IsPGPSigned { get; }
        internal bool BrokenFormatting { get; }

        internal bool IsEncrypted() { return IsPGPEncrypted; }
        internal bool IsSigned() { return IsPGPSigned; }
    }

    internal static class SmimeConstants
    {
        internal const string HTTP_CONTENT_TYPE = "multipart/encrypted";
        internal const string CONTENT_DISPOSITION = "content-disposition";
        internal const string CONTENT_TRANSFER_ENCODING = "content-transfer-encoding";
    }

    internal class KeyAccessException : Exception
    {
        internal KeyAccessException(string message) : base(message) { }
    }
}
