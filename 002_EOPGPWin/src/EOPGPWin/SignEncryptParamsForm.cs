/*
 * Collects settings for signing and/or encrypting chosen files, hands them to an EncDecLogic
 * instance, and also runs decryption and verification from a file picker or a given list. The
 * encrypt and sign entry points set the sign and encrypt flags on the parameter control, fill
 * InputFileList and show the form. Filling InputFileList sets the default output folder, the file
 * text and the archive checkbox. OK then picks the EncDecLogic call from those flags and reports
 * the output paths. The decrypt and verify entry points never show this form: they run the
 * operation, offer a rerun on a passphrase error, and report the results. The list-based ones may
 * first copy flagged files to a chosen folder and delete the copies afterwards.
 */
using EOPGPWin.UI;
using log4net;
using BRAVAVO.GUI;
using BRAVAVO.Logic.PGP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace EOPGPWin
{
    public class SignEncryptParamsForm : BaseEncryptionSigningFormEx
    {
        /// <summary>
        /// Shared by all instances and used only for the closing diagnostics and for failed
        /// deletions of copied files.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(SignEncryptParamsForm));

        /// <summary>
        /// Created once in the constructor and reused for every report, both for encrypt/sign
        /// output and for decrypt/verify results.
        /// </summary>
        private DecVerReportDialog reportDialog;
        /// <summary>
        /// Its events are subscribed once in the constructor, before the controls are built, so
        /// they are in place for every operation started from this form.
        /// </summary>
        private EncDecLogic _encDecLogic;

        private System.ComponentModel.IContainer components = null;
        private Button btnOk;
        private Button btnCancel;
        private Panel pnlButtons;
        private OpenFileDialog openSourceFilesDialog;
        private GroupBox gbDestinationFolder;
        private Button btnFolderBrowserDialog;
        private TextBox txtSelectedFolder;
        private FolderBrowserDialog openDestinationFolderDialog;
        private GroupBox gbSelectedFiles;
        private TextBox txtSelectedFiles;
        private SaveFileDialog saveFileDialog;
        private UserControlSignEncryptParams uctrlSignEncryptParams;
        /// <summary>
        /// Its checked state is passed as the last argument to all three encrypt/sign calls in
        /// btnOk_Click, and it is changed by the InputFileList setter and by the list overload of
        /// EncryptAndSign.
        /// </summary>
        private CheckBox cbFilesInArchive;

        /// <summary>
        /// Sub folder to store ecrypted/decrypted files.
        /// </summary>
        public string OutputDirectory
        {
            // Backed by a read-only text box, so the user changes it only through the browse
            // button, and code changes it through this property or the InputFileList setter.
            get { return txtSelectedFolder.Text; }
            set { txtSelectedFolder.Text = value; }
        }

        /// <summary>
        /// May be a deferred sequence. Count() and First() enumerate it again on each call, and
        /// ContainsDirectory touches the file system once per item each time it is read.
        /// </summary>
        private IEnumerable<string> _inputFileList;
        /// <summary>
        /// Files to encrypt/sign/decrypt/verify.
        /// </summary>
        public IEnumerable<string> InputFileList
        {
            get { return _inputFileList; }
            set
            {
                _inputFileList = value;

                // On a null or empty list the previous folder and file text stay as they were;
                // only the archive checkbox logic below still runs.
                if (_inputFileList != null && _inputFileList.Count() > 0)
                {
                    // The default destination is the folder of the first item. For example,
                    // C:\in\a.txt gives C:\in.
                    this.OutputDirectory = Path.GetDirectoryName(_inputFileList.First());

                    if (_inputFileList.Count() == 1)
                        this.txtSelectedFiles.Text = _inputFileList.First();
                    else
                    {
                        // Only the first item's folder is shown, followed by bare file names. For
                        // example, C:\in\a.txt and C:\in\b.txt give "Your selection:", then
                        // "C:\in\{", then "a.txt" and "b.txt" on separate lines.
                        StringBuilder sb = new StringBuilder("Your selection:\r\n"
                                + Path.GetDirectoryName(_inputFileList.First())
                                + "\\{\r\n");
                        sb.Append(string.Join("\r\n", _inputFileList.Select(m => Path.GetFileName(m))));
                        this.txtSelectedFiles.Text = sb.ToString();
                    }
                }

                // A folder can only be processed inside an archive. For a single selected folder
                // the archive option is forced on and locked. For any other selection it is
                // unlocked, and its check is left as it was.
                if (this.ContainsDirectory && !this.MultiFile)
                {
                    this.cbFilesInArchive.Checked = true;
                    this.cbFilesInArchive.Enabled = false;
                }
                else
                    this.cbFilesInArchive.Enabled = true;
            }
        }

        /// <summary>
        /// False for null, for an empty list and for a single item; true only from two items up.
        /// </summary>
        public bool MultiFile
        {
            get
            {
                return this.InputFileList != null && this.InputFileList.Count() > 1;
            }
        }

        /// <summary>
        /// Reading this needs every item to exist, because File.GetAttributes throws for a missing
        /// path. It returns as soon as the first directory is found.
        /// </summary>
        public bool ContainsDirectory
        {
            get
            {
                if (InputFileList != null)
                {
                    foreach (string s in InputFileList)
                    {
                        var attr = File.GetAttributes(s);//detect whether its a directory or file
                        if (attr.HasFlag(FileAttributes.Directory))
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The event handlers are attached before InitializeComponent, and the report dialog is
        /// built after it. The dialog's fixed title part is emptied so that ShowReportWindow's
        /// title stands alone.
        /// </summary>
        public SignEncryptParamsForm()
        {
            _encDecLogic = new EncDecLogic();
            _encDecLogic.OnPassphraseRequired += _encDecLogic_OnPassphraseRequired;
            _encDecLogic.FileAlreadyExists += _encDecLogic_FileAlreadyExists;
            _encDecLogic.FolderAlreadyExists += _encDecLogic_FolderAlreadyExists;
            _encDecLogic.OnWrongPassphraseProvided += _encDecLogic_OnWrongPassphraseProvided;

            this.InitializeComponent();

            this.reportDialog = new DecVerReportDialog();
            this.reportDialog.FixedPartOfTitle = String.Empty;
        }

        /// <summary>
        /// success starts true, and only SignAndEncrypt and Sign take it by ref. After a plain
        /// Encrypt it therefore stays true and the report is always shown. All three calls assign
        /// outputPaths through their out parameter.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            bool success = true;
            List<string> outputPaths = null;

            // Recipients are checked only when encrypting. A null or empty list shows a warning
            // and returns with the form still open, so the user can pick a key and press OK again.
            if (uctrlSignEncryptParams.Encrypt)
                if (uctrlSignEncryptParams.EncryptFor == null || uctrlSignEncryptParams.EncryptFor.Count <= 0)
                {
                    MessageBox.Show(this, EOPGPWin.Properties.Resources.No_authorized_key_selected_warning_, EOPGPWin.Properties.Resources.Warning_message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

            // Both flags are tested first, then Encrypt alone, then Sign alone. With neither set,
            // a warning is shown and the form stays open.
            if (uctrlSignEncryptParams.Sign == true && uctrlSignEncryptParams.Encrypt == true)
                _encDecLogic.SignAndEncrypt(InputFileList,
                                            uctrlSignEncryptParams.EncryptFor,
                                            OutputDirectory,
                                            uctrlSignEncryptParams.SignAs.FilePath,
                                            out outputPaths,
                                            ref success,
                                            cbFilesInArchive.Checked);
            else if (uctrlSignEncryptParams.Encrypt == true)
                _encDecLogic.Encrypt(InputFileList,
                                     uctrlSignEncryptParams.EncryptFor,
                                     OutputDirectory,
                                     out outputPaths,
                                     cbFilesInArchive.Checked);
            else if (uctrlSignEncryptParams.Sign == true)
                _encDecLogic.Sign(InputFileList,
                                  OutputDirectory,
                                  uctrlSignEncryptParams.SignAs.FilePath,
                                  out outputPaths,
                                  ref success,
                                  cbFilesInArchive.Checked);
            else
            {
                MessageBox.Show(this, EOPGPWin.Properties.Resources.You_must_select_encryption_or_singing_warning_, EOPGPWin.Properties.Resources.Warning_message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The form is hidden whatever the outcome. When success was cleared by a call, no
            // report follows.
            this.Hide();

            if (success)
                this.ShowReport(outputPaths);
        }

        /// <summary>
        /// The flags are set before the picker opens. The form is shown only if the user confirms
        /// the picker; otherwise nothing else changes.
        /// </summary>
        public void EncryptAndSign()
        {
            uctrlSignEncryptParams.Sign = true;
            uctrlSignEncryptParams.Encrypt = true;
            this.btnSourceFilesDialog_Click();
        }

        /// <summary>
        /// The archive box is checked after the setter has run, so for two or more items it ends up
        /// checked but unlocked. The DoEncrypt and DoSign list overloads do not force it.
        /// </summary>
        public void EncryptAndSign(IEnumerable<string> listOfFiles)
        {
            uctrlSignEncryptParams.Sign = true;
            uctrlSignEncryptParams.Encrypt = true;
            this.InputFileList = listOfFiles;
            if (listOfFiles != null && listOfFiles.Count() > 1)
                this.cbFilesInArchive.Checked = true;
            base.Show();
        }

        public void DoEncrypt()
        {
            uctrlSignEncryptParams.Sign = false;
            uctrlSignEncryptParams.Encrypt = true;
            this.btnSourceFilesDialog_Click();
        }

        public void DoEncrypt(IEnumerable<string> listOfFiles)
        {
            uctrlSignEncryptParams.Sign = false;
            uctrlSignEncryptParams.Encrypt = true;
            this.InputFileList = listOfFiles;
            base.Show();
        }

        public void DoSign()
        {
            uctrlSignEncryptParams.Sign = true;
            uctrlSignEncryptParams.Encrypt = false;
            this.btnSourceFilesDialog_Click();
        }

        public void DoSign(IEnumerable<string> listOfFiles)
        {
            uctrlSignEncryptParams.Sign = true;
            uctrlSignEncryptParams.Encrypt = false;
            this.InputFileList = listOfFiles;
            base.Show();
        }

        /// <summary>
        /// Uses the same Decrypt operation as DoDecrypt; the picker overloads skip the extension
        /// copying that the list overloads do.
        /// </summary>
        public void DoDecryptVerify()
        {
            this.btnSourceFilesDialog_Click(_encDecLogic.Decrypt);
        }

        public void DoDecrypt()
        {
            this.btnSourceFilesDialog_Click(_encDecLogic.Decrypt);
        }

        public void DoVerify()
        {
            this.btnSourceFilesDialog_Click(_encDecLogic.Verify);
        }

        /// <summary>
        /// A false result means the user cancelled or declined a folder, and then nothing is
        /// decrypted.
        /// </summary>
        public void DoDecryptVerify(IEnumerable<string> listOfFiles)
        {
            List<string> pathsOfNormalizedFiles;
            if (this.NormalizeFileExtensions(ref listOfFiles, out pathsOfNormalizedFiles))
            {
                // listOfFiles may now hold the copied paths instead of the caller's paths, because
                // NormalizeFileExtensions replaced it through ref.
                var results = _encDecLogic.Decrypt(listOfFiles.ToList());

                // On a passphrase error this re-enters the same public method with the same list.
                // The copies are deleted only after that retry chain has returned.
                this.ShowResultsOrRepeatOnPassErr(results, listOfFiles, DoDecryptVerify);
                if (pathsOfNormalizedFiles != null)
                    this.CleanUp(pathsOfNormalizedFiles);
            }
        }

        public void DoDecrypt(IEnumerable<string> listOfFiles)
        {
            List<string> pathsOfNormalizedFiles;
            if (this.NormalizeFileExtensions(ref listOfFiles, out pathsOfNormalizedFiles))
            {
                var results = _encDecLogic.Decrypt(listOfFiles.ToList());

                this.ShowResultsOrRepeatOnPassErr(results, listOfFiles, DoDecrypt);
                if(pathsOfNormalizedFiles != null)
                    this.CleanUp(pathsOfNormalizedFiles);
            }
        }

        /// <summary>
        /// deleteFile handles its own failures, so one undeletable copy does not stop the remaining
        /// ones from being deleted.
        /// </summary>
        private void CleanUp(List<string> pathsOfNormalizedFiles)
        {
            pathsOfNormalizedFiles.ForEach(m => this.deleteFile(m));
        }

        /// <summary>
        /// Some decryption software cannot handle extensions of *.gpg and *.pgp files.
        /// If given path is of this types, asks the user to provide a folder to copy them to.
        /// </summary>
        /// <param name="listOfFiles"></param>
        /// <param name="pathsOfNormalizedFiles"></param>
        /// <returns> True if ready to process, false if error or operation was cancelled by the user.</returns>
        private bool NormalizeFileExtensions(ref IEnumerable<string> listOfFiles, out List<string> pathsOfNormalizedFiles)
        {
            // This stays null when nothing was copied. Callers only clean up when it is non-null,
            // so the user's own files are never deleted.
            pathsOfNormalizedFiles = null;
            // A deferred query: Count() and First() each run the test over the list again. Only
            // the first flagged file's folder is named in the message.
            var files = listOfFiles.Where(m => containsBadExtension(m));
            if (files.Count() > 0)
            {
                string folder = Path.GetDirectoryName(files.First());
                // Yes leads to the folder picker and copying. No falls through to return true with
                // the list unchanged. Cancel returns false.
                var result = MessageBox.Show(this, $@"File extensions '.gpg' and  '.pgp' are unsupported by GPG for Windows which is used to decrypt. There are files in selected in  '{folder}'. Do you want to move them to a different folder and allow decryption?", "File Extensions", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog =
                        new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                    dialog.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dialog.IsFolderPicker = true;

                    // Closing the folder picker without a choice returns false, the same as Cancel
                    // in the question above.
                    if (dialog.ShowDialog(this.Handle) == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                    {
                        List<string> result2 = new List<string>();
                        foreach (string path in listOfFiles)
                        {
                            if (isOfExtensionToBeChanged(path))
                            {
                                FileInfo fi = new FileInfo(path);

                                // The folder part of the path is swapped for the chosen folder.
                                // For example, C:\in\a.gpg with D:\out chosen becomes
                                // D:\out\a.gpg. The file is copied there, so the user's own file
                                // stays when the later cleanup deletes the copy.
                                string newpath = path.Replace(Path.GetDirectoryName(path), dialog.FileName);
                                // CopyTo without the overwrite flag throws if a file of that name
                                // already exists in the chosen folder, and the exception leaves
                                // this method.
                                fi.CopyTo(newpath);

                                // Attributes are reset after the copy so that the later cleanup
                                // can delete the copy even if the file was read-only.
                                File.SetAttributes(newpath, FileAttributes.Normal);

                                result2.Add(newpath);

                                if (pathsOfNormalizedFiles == null)
                                    pathsOfNormalizedFiles = new List<string>();
                                pathsOfNormalizedFiles.Add(newpath);
                            }
                            else
                                result2.Add(path);
                        }
                        // The caller's list is replaced so that decryption works on the copied
                        // paths. Items keep their original order, and unaffected items keep their
                        // original paths.
                        listOfFiles = result2;
                    }
                    else
                        return false;
                }
                else if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests the whole lower-cased path, not just the extension. For example,
        /// C:\x.gpgdata\a.txt matches, and so does A.PGP.
        /// </summary>
        private bool isOfExtensionToBeChanged(string arg)
        {
            return arg.ToLower().Contains(".gpg") || arg.ToLower().Contains(".pgp");
        }

        /// <summary>
        /// Verification gets no passphrase-error retry; its results go straight to the report.
        /// </summary>
        public void DoVerify(IEnumerable<string> listOfFiles)
        {
            List<string> pathsOfNormalizedFiles;
            if (this.NormalizeFileExtensions(ref listOfFiles, out pathsOfNormalizedFiles))
            {
                var results = _encDecLogic.Verify(listOfFiles.ToList());

                this.ShowReportOnResults(results);
                if (pathsOfNormalizedFiles != null)
                    this.CleanUp(pathsOfNormalizedFiles);
            }
        }

        /// <summary>
        /// The dialog allows multiple selection, so FileNames can hold many paths; the form is
        /// shown only after a confirmed choice.
        /// </summary>
        private void btnSourceFilesDialog_Click()
        {
            if (openSourceFilesDialog.ShowDialog(this) == DialogResult.OK)
            {
                this.InputFileList = openSourceFilesDialog.FileNames;
                base.Show();
            }
        }

        /// <summary>
        /// The form itself is never shown on this path; results go straight to the report, or to
        /// the retry prompt.
        /// </summary>
        private void btnSourceFilesDialog_Click(Func<List<string>, List<FSFileDecryptionVerificationResult>> operation)
        {
            if (openSourceFilesDialog.ShowDialog(this) == DialogResult.OK)
            {
                btnSourceFilesDialog_Click(operation, openSourceFilesDialog.FileNames);
            }
        }

        /// <summary>
        /// A retry reuses the same fileNames array, so the picker is not opened again.
        /// </summary>
        private void btnSourceFilesDialog_Click(Func<List<string>, List<FSFileDecryptionVerificationResult>> operation, string[] fileNames)
        {
            var results = operation.Invoke(new List<string>(fileNames));
            ShowResultsOrRepeatOnPassErr(results, operation, fileNames);
        }

        /// <summary>
        /// A passphrase error in any result suppresses the whole report, including the results that
        /// succeeded. OK reruns the given method and Cancel ends with nothing shown.
        /// </summary>
        private void ShowResultsOrRepeatOnPassErr(List<FSFileDecryptionVerificationResult> results, IEnumerable<string> fileNames, Action<IEnumerable<string>> operation)
        {
            if (results.Any(m => m.PassphraseError))
            {
                if (MessageBox.Show(this, @"GPGWin passphrase error. Given passphrase will be forgotten. Do you want to enter the passphrase and continue the process?", "GPGWin passphrase error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                    operation(fileNames);
            }
            else
            {
                this.ShowReportOnResults(results);
            }
        }

        /// <summary>
        /// Counterpart for the picker path: a retry goes back through btnSourceFilesDialog_Click
        /// with the same operation and file names.
        /// </summary>
        private void ShowResultsOrRepeatOnPassErr(List<FSFileDecryptionVerificationResult> results, Func<List<string>, List<FSFileDecryptionVerificationResult>> operation, string[] fileNames)
        {
            if (results.Any(m => m.PassphraseError))
            {
                if (MessageBox.Show(this, @"GPGWin passphrase error. Given passphrase will be forgotten. Do you want to enter the passphrase and continue the process?", "GPGWin passphrase error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error) == DialogResult.OK)
                    btnSourceFilesDialog_Click(operation, fileNames);
            }
            else
            {
                this.ShowReportOnResults(results);
            }
        }

        /// <summary>
        /// Builds one block per result, made of optional signature text, a decrypted line with a
        /// linked output path, an error line and a message, followed by a separator.
        /// </summary>
        private void ShowReportOnResults(List<FSFileDecryptionVerificationResult> results)
        {
            StringBuilder sb = new StringBuilder();

            LinkAreasReport lar = new LinkAreasReport();

            foreach (FSFileDecryptionVerificationResult d in results)
            {
                if (d.SignatureInfo != null)
                {
                    // The signature report comes from AttachmentDecryptionResult. Its valid and
                    // invalid signature lines are replaced with this form's header texts.
                    AttachmentDecryptionResult res = new AttachmentDecryptionResult(d, d.InputFilePath);
                    sb.AppendLine(res.Report.Replace(EOPGPWin.Properties.Resources.File_signature_INVALID_, EOPGPWin.Properties.Resources.TXT_INVALID_FILE_SIGNATURE_HEADER_)
                                  .Replace(EOPGPWin.Properties.Resources.File_signature_VALID_, EOPGPWin.Properties.Resources.TXT_VALID_FILE_SIGNATURE_HEADER_));
                }

                if (d.Decrypted == true)
                {
                    sb.Append(EOPGPWin.Properties.Resources.TXT_SUCCESSFULLY_DECRYPTED_BEGIN_ + d.InputFilePath + EOPGPWin.Properties.Resources.TXT_SUCCESSFULLY_DECRYPTED_END_);
                    // The offset is taken before the path is appended, so it is the path's start
                    // index. For example, with 40 characters already written and a 12-character
                    // path, the link covers positions 40 to 51.
                    lar.AddLinkArea(new Tuple<int, int>(sb.Length, d.OutputFilePath.Length));
                    sb.AppendLine(d.OutputFilePath);
                }
                // The error line is written only when neither Decrypted nor Verified is true and
                // there was no I/O error. It reuses the decrypted-begin text with the error
                // ending.
                if ((d.Decrypted == null || d.Decrypted == false)
                    && (d.Verified == null || d.Verified == false)
                    && !d.IOError)
                    sb.AppendLine(EOPGPWin.Properties.Resources.TXT_SUCCESSFULLY_DECRYPTED_BEGIN_ + d.InputFilePath + EOPGPWin.Properties.Resources.TXT_ERROR_END_);

                // Added for every unsuccessful result, so one result can carry both the error line
                // and its message.
                if (!d.Success) sb.AppendLine(d.Message);

                sb.AppendLine(EOPGPWin.Properties.Resources.TXT_________________________________________________);
            }

            lar.Text = sb.ToString();
            this.ShowReportWindow(lar, EOPGPWin.Properties.Resources.TXT_REPORT_TITLE_DECRYPT_VERIFY);
        }

        /// <summary>
        /// outputPaths must not be null, because Count is read at once. btnOk_Click calls this only
        /// when success is still true.
        /// </summary>
        private void ShowReport(List<string> outputPaths)
        {
            StringBuilder sb = new StringBuilder();
            // The operation text is taken from the same flags that btnOk_Click used to choose the
            // call.
            string operation = uctrlSignEncryptParams.Sign == true && uctrlSignEncryptParams.Encrypt == true
                             ? EOPGPWin.Properties.Resources.TXT_ENCRYPTED_AND_SINGED_
                             : uctrlSignEncryptParams.Sign == true
                             ? EOPGPWin.Properties.Resources.TXT_SINGED_
                             : EOPGPWin.Properties.Resources.TXT_ENCRYPTED_;
            // The singular text is used only for exactly one path; zero paths use the plural.
            string singular_plural = outputPaths.Count == 1 ? EOPGPWin.Properties.Resources.TXT__FILE_IN_ : EOPGPWin.Properties.Resources.TXT__FILES_IN_;
            sb.AppendLine(operation + outputPaths.Count + singular_plural + EOPGPWin.Properties.Resources.TXT__LOCATION_

                  );
            LinkAreasReport lar = new LinkAreasReport();
            foreach (var outputPath in outputPaths)
            {
                // The start offset is taken before AppendLine, so the link covers exactly the path
                // that follows. The length is the path's own length, not the length of the error
                // text used when the path is null; that text gets no link.
                var a = new Tuple<int, int>(sb.Length, outputPath?.Length ?? 0);
                lar.AddLinkArea(a);
                sb.AppendLine(outputPath ?? EOPGPWin.Properties.Resources.ERROR_MESSAGE);
            }

            lar.Text = sb.ToString();

            this.ShowReportWindow(lar, EOPGPWin.Properties.Resources.TXT_REPORT_TITLE_ENCRYPT_SING);
        }

        /// <summary>
        /// If the dialog is already visible it only gets the new text and title. Otherwise
        /// ShowDialog blocks here until it is closed or hidden.
        /// </summary>
        private void ShowReportWindow(LinkAreasReport reportText, string title)
        {
            reportDialog.LinkAreasReport = reportText;
            reportDialog.Title = title;
            reportDialog.TopMost = true;

            if (!reportDialog.Visible)
                reportDialog.ShowDialog(this);
            // Mono's ShowDialog leaves the owner disabled when the dialog hides instead of closing.
            this.Enabled = true;
        }

        private void btnFolderBrowserDialog_Click(object sender, EventArgs e)
        {
            if (openDestinationFolderDialog.ShowDialog(this) == DialogResult.OK)
                this.txtSelectedFolder.Text = openDestinationFolderDialog.SelectedPath;
        }

        /// <summary>
        /// A user close is turned into a hide, so the instance can be shown again. Other close
        /// reasons, such as application exit, close the form normally.
        /// </summary>
        private void SignEncryptParamsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            log.Debug($@"{sender == null}");
            log.Debug($@"{sender.GetType()}");
            log.Debug($@"{e.CloseReason}");
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

        public void RefreshKeyLists()
        {
            uctrlSignEncryptParams.RefreshKeyLists();
        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose(), not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The source file picker is set to multiple selection, and both
        /// text boxes are read-only.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignEncryptParamsForm));
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.pnlButtons = new Panel();
            this.openSourceFilesDialog = new OpenFileDialog();
            this.gbDestinationFolder = new GroupBox();
            this.btnFolderBrowserDialog = new Button();
            this.txtSelectedFolder = new TextBox();
            this.openDestinationFolderDialog = new FolderBrowserDialog();
            this.gbSelectedFiles = new GroupBox();
            this.txtSelectedFiles = new TextBox();
            this.saveFileDialog = new SaveFileDialog();
            this.uctrlSignEncryptParams = new UserControlSignEncryptParams();
            this.cbFilesInArchive = new CheckBox();
            this.pnlButtons.SuspendLayout();
            this.gbDestinationFolder.SuspendLayout();
            this.gbSelectedFiles.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(495, 16);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(576, 16);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnOk);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 308);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(662, 49);
            this.pnlButtons.TabIndex = 4;
            // 
            // openSourceFilesDialog
            // 
            this.openSourceFilesDialog.Multiselect = true;
            // 
            // gbDestinationFolder
            // 
            this.gbDestinationFolder.Controls.Add(this.btnFolderBrowserDialog);
            this.gbDestinationFolder.Controls.Add(this.txtSelectedFolder);
            this.gbDestinationFolder.Dock = DockStyle.Bottom;
            this.gbDestinationFolder.Location = new System.Drawing.Point(0, 258);
            this.gbDestinationFolder.Name = "gbDestinationFolder";
            this.gbDestinationFolder.Size = new System.Drawing.Size(662, 50);
            this.gbDestinationFolder.TabIndex = 6;
            this.gbDestinationFolder.TabStop = false;
            this.gbDestinationFolder.Text = "Destination folder";
            // 
            // btnFolderBrowserDialog
            // 
            this.btnFolderBrowserDialog.Location = new System.Drawing.Point(618, 17);
            this.btnFolderBrowserDialog.Name = "btnFolderBrowserDialog";
            this.btnFolderBrowserDialog.Size = new System.Drawing.Size(33, 23);
            this.btnFolderBrowserDialog.TabIndex = 1;
            this.btnFolderBrowserDialog.Text = "...";
            this.btnFolderBrowserDialog.UseVisualStyleBackColor = true;
            this.btnFolderBrowserDialog.Click += new EventHandler(this.btnFolderBrowserDialog_Click);
            // 
            // txtSelectedFolder
            // 
            this.txtSelectedFolder.Location = new System.Drawing.Point(12, 19);
            this.txtSelectedFolder.Name = "txtSelectedFolder";
            this.txtSelectedFolder.ReadOnly = true;
            this.txtSelectedFolder.Size = new System.Drawing.Size(602, 20);
            this.txtSelectedFolder.TabIndex = 0;
            // 
            // gbSelectedFiles
            // 
            this.gbSelectedFiles.Controls.Add(this.cbFilesInArchive);
            this.gbSelectedFiles.Controls.Add(this.txtSelectedFiles);
            this.gbSelectedFiles.Dock = DockStyle.Top;
            this.gbSelectedFiles.Location = new System.Drawing.Point(0, 0);
            this.gbSelectedFiles.Name = "gbSelectedFiles";
            this.gbSelectedFiles.Size = new System.Drawing.Size(662, 74);
            this.gbSelectedFiles.TabIndex = 7;
            this.gbSelectedFiles.TabStop = false;
            this.gbSelectedFiles.Text = "Selected files";
            // 
            // txtSelectedFiles
            // 
            this.txtSelectedFiles.Location = new System.Drawing.Point(12, 19);
            this.txtSelectedFiles.Name = "txtSelectedFiles";
            this.txtSelectedFiles.ReadOnly = true;
            this.txtSelectedFiles.Size = new System.Drawing.Size(639, 20);
            this.txtSelectedFiles.TabIndex = 0;
            // 
            // uctrlSignEncryptParams
            // 
            this.uctrlSignEncryptParams.Dock = DockStyle.Fill;
            this.uctrlSignEncryptParams.Encrypt = false;
            this.uctrlSignEncryptParams.Location = new System.Drawing.Point(0, 74);
            this.uctrlSignEncryptParams.Name = "uctrlSignEncryptParams";
            this.uctrlSignEncryptParams.Sign = false;
            this.uctrlSignEncryptParams.Size = new System.Drawing.Size(662, 234);
            this.uctrlSignEncryptParams.TabIndex = 8;
            // 
            // cbFilesInArchive
            // 
            this.cbFilesInArchive.AutoSize = true;
            this.cbFilesInArchive.Location = new System.Drawing.Point(9, 45);
            this.cbFilesInArchive.Name = "cbFilesInArchive";
            this.cbFilesInArchive.Size = new System.Drawing.Size(90, 17);
            this.cbFilesInArchive.TabIndex = 1;
            this.cbFilesInArchive.Text = "Files in archive";
            this.cbFilesInArchive.UseVisualStyleBackColor = true;
            // 
            // SignEncryptParamsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(662, 357);
            this.Controls.Add(this.gbDestinationFolder);
            this.Controls.Add(this.uctrlSignEncryptParams);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.gbSelectedFiles);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SignEncryptParamsForm";
            this.Text = "Sign / Encrypt";
            this.FormClosing += new FormClosingEventHandler(this.SignEncryptParamsForm_FormClosing);
            this.pnlButtons.ResumeLayout(false);
            this.gbDestinationFolder.ResumeLayout(false);
            this.gbDestinationFolder.PerformLayout();
            this.gbSelectedFiles.ResumeLayout(false);
            this.gbSelectedFiles.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Attributes are cleared first so that read-only copies can be deleted. A failure is shown
        /// and logged but not rethrown, so CleanUp carries on.
        /// </summary>
        private void deleteFile(string path)
        {
            try
            {
                File.SetAttributes(path, FileAttributes.Normal);
                new FileInfo(path).Delete();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, "Deletion of file '" + path + "' was not successful.");
                log.Error("Deletion of file '" + path + "' was not successful.", e);
            }
        }

        /// <summary>
        /// Uses the same test as isOfExtensionToBeChanged, so the files that trigger the prompt are
        /// exactly the files that get copied.
        /// </summary>
        private bool containsBadExtension(string x)
        {
            return isOfExtensionToBeChanged(x);
        }
    }
}
