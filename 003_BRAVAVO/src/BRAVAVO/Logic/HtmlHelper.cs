using System.IO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using BRAVAVO.Res;
using BRAVAVO.Logic.QLM;
using Org.BouncyCastle.Bcpg.OpenPgp;
using BRAVAVO.Logic.PGP;

namespace BRAVAVO.Logic {
    /// <summary>
    /// Reads from the stream's current position; line endings become Environment.NewLine, and the
    /// text goes HTML-encoded inside a pre element.
    /// </summary>
    public class HtmlHelper {
        public static string WrapSignedMessage(MemoryStream signedMessage) {
            System.Text.StringBuilder signedMessageStr = new System.Text.StringBuilder();
            StreamReader r = new StreamReader(signedMessage);
            string line = null;
            while ((line = r.ReadLine()) != null) {
                signedMessageStr.AppendLine(System.Net.WebUtility.HtmlEncode(line));
            }
            return string.Format("<html><head></head><body><pre>{0}</pre></body></html>", signedMessageStr);
        }
    }
}
