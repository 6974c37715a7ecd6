using System.IO;
using Microsoft.Office.Interop.Outlook;
using MimeKit;

namespace BRAVAVO.Logic.MIME
{
    public static class MailItemToMultipartMimeConverter
    {
        /// <summary>
        /// Writes the mail's subject, body and attachments as one MIME message into tempDir and
        /// returns the file's path. With protectSubject the real subject stays only inside that
        /// message and the mail itself shows subjectReplacement.
        /// </summary>
        public static string Convert(MailItem item, string tempDir, bool protectSubject, string subjectReplacement)
        {
            BodyBuilder body = new BodyBuilder { TextBody = item.Body };
            if (item.BodyFormat == OlBodyFormat.olFormatHTML)
                body.HtmlBody = item.HTMLBody;
            Attachments attachments = item.Attachments;
            for (int i = 1; i <= attachments.Count; i++)
            {
                string path = Path.Combine(tempDir, Path.GetFileName(attachments[i].FileName));
                attachments[i].SaveAsFile(path);
                body.Attachments.Add(path);
            }
            MimeMessage message = new MimeMessage { Subject = item.Subject, Body = body.ToMessageBody() };
            string mimePath = Path.Combine(tempDir, "message.eml");
            message.WriteTo(mimePath);
            if (protectSubject)
                item.Subject = subjectReplacement;
            return mimePath;
        }
    }
}
