/*
 * Reads a file of attachment parts line by line and turns each into an AttachmentPart. Header
 * lines are collected until an empty line. The body is then either decoded from base64 into a file
 * under one random temporary folder per read, or gathered as text. Either kind of body ends at a
 * line that starts with a resource prefix followed by the part's boundary value. The file also
 * holds two plain holders: a decryption result that builds a one-line report, and a block that
 * pairs segments with a verification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Support
{
    // 輸出入工具
    internal class AttachmentReader
    {
        /// <summary>
        /// Returns the parts in file order, indexed from 0. Reading stops when ReadAttachment
        /// returns null at end of input, so header lines at the end of the file with no empty line
        /// after them produce no part.
        /// </summary>
        internal static List<AttachmentPart> ReadAttachments(string s)
        {
            // One folder per call, shared by every saved part of this read, so GetPartPath can
            // detect names already used in this read.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            List<AttachmentPart> attachments = new List<AttachmentPart>();
            using (FileStream fs = new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                StreamReader sr = new StreamReader(fs);
                int attachmentIndex = 0;
                while (true)
                {
                    var att = ReadAttachment(sr, attachmentIndex, dir);
                    if (att == null)
                    {
                        break;
                    }
                    attachments.Add(att);
                    attachmentIndex += 1;
                }
                return attachments;
            }
        }
        /// <summary>
        /// Header fields stay local to one call, so values never carry over from one part to the
        /// next. The reader is left just past the boundary line, ready for the next part.
        /// </summary>
        private static AttachmentPart ReadAttachment(TextReader sr, int attachmentIndex, string directory)
        {
            string[] splits = null;
            string dispositionHeaderLine = null;
            string key, value;
            string name = null;
            string partHeader = null;
            string type = null;
            string header = null;
            string filename = null;
            string boundary = null;
            string data = null;
            string tempFilePath = null;
            while (true)
            {
                // Null at end of input discards any header lines already read for this part.
                var line = sr.ReadLine();
                if (line == null)
                    return null;
                if (line == string.Empty)
                {
                    // The name header, compared with a resource string, chooses between a binary
                    // body saved to disk and a text body kept in memory.
                    if (name == Localization.ResourceStrings.mw())
                    {
                        tempFilePath = GetPartPath(directory, filename);
                        using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // If no boundary key was seen, the null boundary concatenates as
                            // empty, so the first line that starts with the prefix alone ends the
                            // body.
                            WriteBase64Part(sr, fs, boundary);
                            data = tempFilePath;
                        }
                    }
                    else
                    {
                        // The text body goes into the variable named type, which the constructor
                        // call below passes as content.
                        type = ReadTextPart(sr, boundary);
                    }
                    // By position this fills the fields as follows: disposition value to Type,
                    // name to Label, text body to Content, header value to Hash, part header to
                    // FileName, filename to OutputName, boundary to Terminator and saved file path
                    // to SavedPath.
                    return new AttachmentPart(attachmentIndex, dispositionHeaderLine, name, type, header, partHeader, filename, boundary, data);
                }
                else if (line.StartsWith(Localization.ResourceStrings.mX()))
                {
                    // Example: "P: a; k=v" splits into "P: a" and " k=v", giving a disposition
                    // value of "a", key "k" and value "v".
                    splits = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // A line with nothing after its ':' throws IndexOutOfRangeException here.
                    dispositionHeaderLine = splits[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();

                    key = null;
                    value = null;
                    string kvLine = null;
                    // Only the second ';' segment is parsed and any later segments are ignored.
                    // With no second segment, the next input line is consumed as the key=value
                    // pair and is not checked as a header.
                    if (splits.Length >= 2)
                    {
                        kvLine = splits[1];
                    }
                    else
                    {
                        kvLine = sr.ReadLine();
                    }
                    // A count of 2 keeps '=' inside the value, so "k=a=b" gives "a=b". "k=" leaves
                    // only one entry, so indexing kvs[1] throws.
                    string[] kvs = kvLine.Trim().Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    key = kvs[0];
                    value = kvs[1].Replace(Localization.ResourceStrings.x(), String.Empty);

                    // Each known key fills one field and a later line overwrites an earlier one.
                    // An unknown key throws, with the key appended to the localized message.
                    if (key == Localization.ResourceStrings.mx())
                    {
                        boundary = value;
                    }
                    else if (key == Localization.ResourceStrings.mY())
                    {
                        header = value;
                    }
                    else if (key == Localization.ResourceStrings.my())
                    {
                        filename = value;
                    }
                    else
                    {
                        throw new Exception(StringResources.LocalizedText61() + key);
                    }
                }
                else if (line.StartsWith(Localization.ResourceStrings.mZ()))
                {
                    // Takes the text between the first and second ':', so "N: a:b" gives "a".
                    name = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
                }
                else if (line.StartsWith(Localization.ResourceStrings.mz()))
                {
                    // Unlike the disposition value, partHeader keeps the whole first segment,
                    // prefix included.
                    splits = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    partHeader = splits[0];

                    key = null;
                    value = null;

                    string kvLine = null;
                    if (splits.Length >= 2)
                    {
                        kvLine = splits[1];
                    }
                    else
                    {
                        kvLine = sr.ReadLine();
                    }
                    string[] kvs = kvLine.Trim().Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

                    key = kvs[0];
                    value = kvs[1].Replace(Localization.ResourceStrings.x(), String.Empty);

                    // Only one key is accepted on this line. It writes the same filename variable
                    // as the other header, so whichever line comes last wins.
                    if (key == Localization.ResourceStrings.NA())
                    {
                        filename = value;
                    }
                    else
                    {
                        throw new Exception(StringResources.LocalizedText61() + key);
                    }
                }
            }
        }
        private static string GetPartPath(string directory, string filename)
        {
            // Path.GetFileName drops any directory portion, so "a/b.txt" becomes "b.txt" and the
            // file lands directly in the read's folder.
            string partName = string.IsNullOrEmpty(filename) ? null : Path.GetFileName(filename);
            if (string.IsNullOrEmpty(partName) || partName == "." || partName == "..")
            {
                // Used when the name is empty or would be a directory reference.
                partName = BRAVAVO.Logic.FileSystemUtility.GetTempFileName(null);
            }
            string path = Path.Combine(directory, partName);
            // A name an earlier part of this read already saved goes into a new random folder of its
            // own, so the earlier file stays.
            if (File.Exists(path))
            {
                path = Path.Combine(Directory.CreateDirectory(Path.Combine(directory, Path.GetRandomFileName())).FullName, partName);
            }
            return path;
        }
        /// <summary>
        /// Each line is decoded on its own, so every line must be complete base64 by itself. The
        /// boundary line is consumed but not written. Reaching end of input before it makes l null
        /// and throws.
        /// </summary>
        private static void WriteBase64Part(TextReader sr, Stream fs, string boundary)
        {
            while (true)
            {
                var l = sr.ReadLine();
                if (l.StartsWith(Localization.ResourceStrings.Na() + boundary))
                {
                    break;
                }
                byte[] data = Convert.FromBase64String(l);
                fs.Write(data, 0, data.Length);
            }
        }
        /// <summary>
        /// AppendLine adds a newline after every line, including the last, so "x" comes back as "x"
        /// plus a newline. An immediate boundary line gives an empty string.
        /// </summary>
        private static string ReadTextPart(TextReader sr, string boundary)
        {
            var sb = new System.Text.StringBuilder();
            while (true)
            {
                var l = sr.ReadLine();
                if (l.StartsWith(Localization.ResourceStrings.Na() + boundary))
                {
                    break;
                }
                sb.AppendLine(l);
            }
            return sb.ToString();
        }
    }

    // 輸出入工具
    // 輸出入資料
    internal class AttachmentPart
    {
        /// <summary>
        /// Stays -1 only when the parameterless constructor is used.
        /// </summary>
        internal int Index = -1;//附件索引 Attachment Index
        internal string Type;
        internal string Label;
        internal string Content;

        internal string Hash;
        internal string FileName;

        internal string OutputName;
        internal string Terminator;

        internal string SavedPath;

        internal AttachmentPart()
        {
        }
        internal AttachmentPart(int index, string type, string label, string content, string hash, string fileName,
            string outputName, string terminator, string savedPath)
        {
            this.Index = index;
            this.Type = type;
            this.Label = label;
            this.Content = content;
            this.Hash = hash;
            this.FileName = fileName;
            this.OutputName = outputName;
            this.Terminator = terminator;
            this.SavedPath = savedPath;
        }
    }
}
namespace BRAVAVO.Logic.PGP
{
    public class AttachmentDecryptionResult
    {
        private DecryptionVerificationResult verificationResult;//解密與否驗章 DecryptionVerificationResult
        private string decryptedPath;//暫存解密路徑 Temporary decryption path
        public DecryptionVerificationResult DecryptionVerificationResult
        {
            get { return verificationResult; }
            set { verificationResult = value; }
        }
        public string TempDecryptedFilePath
        {
            get { return decryptedPath; }
            set { decryptedPath = value; }
        }
        public AttachmentDecryptionResult()
        {
        }
        public AttachmentDecryptionResult(DecryptionVerificationResult res, string tempDecryptedFilePath)
        {
            this.DecryptionVerificationResult = res;
            this.TempDecryptedFilePath = tempDecryptedFilePath;
        }
        /// <summary>
        /// Formats LocalizedText17 with the file name and the Verified flag, then appends a
        /// resource string and the signature text. A null SignatureInfo adds nothing, because the
        /// null concatenates as empty.
        /// </summary>
        public string Report
        {
            get
            {
                return string.Format(global::Support.StringResources.LocalizedText17(), Path.GetFileName(TempDecryptedFilePath),
                DecryptionVerificationResult.Verified) + global::Localization.ResourceStrings.Cm() + DecryptionVerificationResult.SignatureInfo?.ToString();
            }
        }
    }
}

namespace Support
{
    /// <summary>
    /// A plain holder pairing a name and a verified flag with a list of (string, bool, string)
    /// segments and a MailSecurityInfo. The constructor goes through the setters, and the list is
    /// stored by reference, so later changes to the caller's list show through GetSegments.
    /// </summary>
    internal class PgpBlock
    {
        private string name;
        private bool isVerified;
        private List<Tuple<string, bool, string>> segments;
        internal string GetName()
        {
            return this.name;
        }
        internal void SetName(string value)
        {
            this.name = value;
        }
        internal bool GetIsVerified()
        {
            return this.isVerified;
        }
        internal void SetIsVerified(bool value)
        {
            this.isVerified = value;
        }
        internal List<Tuple<string, bool, string>> GetSegments()
        {
            return this.segments;
        }
        internal void SetSegments(List<Tuple<string, bool, string>> value)
        {
            this.segments = value;
        }
        private MailSecurityInfo verification;
        internal MailSecurityInfo GetVerification()
        {
            return this.verification;
        }
        internal void SetVerification(MailSecurityInfo value)
        {
            this.verification = value;
        }
        internal PgpBlock(string name, bool isVerified, List<Tuple<string, bool, string>> segments, MailSecurityInfo verification)
        {
            this.SetName(name);
            this.SetIsVerified(isVerified);
            this.SetSegments(segments);
            this.SetVerification(verification);
        }
    }
}
