using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BRAVAVO.GUI;
using BRAVAVO.Logic;

namespace EOPGPWin
{
    /// <summary>
    /// The file and clipboard forms' answers to EncDecLogic's questions. A user's close only hides
    /// the form, which is shown again for the next operation.
    /// </summary>
    public class BaseEncryptionSigningFormEx : Form
    {
        public BaseEncryptionSigningFormEx()
        {
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    Hide();
                }
            };
        }

        protected void _encDecLogic_OnPassphraseRequired(object sender, PassphraseRequiredEventArgs e)
        {
            using (PassphrasePromptDialog dialog = new PassphrasePromptDialog())
            {
                dialog.KeyInfo = e.Key;
                dialog.Operation = e.Operation;
                e.Resume = dialog.ShowDialog(this) == DialogResult.OK;
                if (!e.Resume)
                    return;
                if (e.Passphrases == null)
                    e.Passphrases = new Dictionary<long, char[]>();
                e.Passphrases[e.KeyIds[0]] = dialog.Passphrase.ToCharArray();
            }
        }

        /// <summary>
        /// Yes overwrites, No asks for another name, Cancel stops.
        /// </summary>
        protected void _encDecLogic_FileAlreadyExists(object sender, FileAlreadyExistsEventArgs e)
        {
            DialogResult answer = MessageBox.Show(this, "The file " + e.FullPath + " already exists. Overwrite it?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.No)
            {
                using (SaveFileDialog dialog = new SaveFileDialog { InitialDirectory = Path.GetDirectoryName(e.FullPath), FileName = Path.GetFileName(e.FullPath) })
                {
                    answer = dialog.ShowDialog(this);
                    e.FinalPath = dialog.FileName;
                }
            }
            e.Cancel = answer == DialogResult.Cancel;
        }

        /// <summary>
        /// Yes extracts over the existing folder, No asks for another place, Cancel stops.
        /// </summary>
        protected void _encDecLogic_FolderAlreadyExists(object sender, FolderAlreadyExistsEventArgs e)
        {
            e.FinalPath = Path.GetDirectoryName(e.FullPath);
            DialogResult answer = MessageBox.Show(this, "The folder " + e.FullPath + " already exists. Extract into it?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.No)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = e.FinalPath })
                {
                    answer = dialog.ShowDialog(this);
                    e.FinalPath = dialog.SelectedPath;
                }
            }
            e.Cancel = answer == DialogResult.Cancel;
        }

        protected void _encDecLogic_OnWrongPassphraseProvided(object sender, WrongPassphraseProvidedEventArgs e)
        {
            e.TryAgain = MessageBox.Show(this, "The passphrase is wrong.", Text, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry;
        }
    }
}
