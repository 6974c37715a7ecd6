using System;
using System.Windows.Forms;
using BRAVAVO.Logic.PGP;
using EOPGPTray;

namespace WcfServiceLibraryEOPGP
{
    /// <summary>
    /// Each operation is posted to the running tray's UI thread and returns at once, so the caller
    /// never waits on a dialog.
    /// </summary>
    public class DesktopService : IDesktopService
    {
        static void Post(Action<TrayApplicationContext> action)
        {
            TrayApplicationContext tray = TrayApplicationContext.Instance;
            tray.HiddenForm.BeginInvoke(action, tray);
        }

        public void DisplayKeyManagementWindow()
        {
            Post(t => t.OnShowMe(this, EventArgs.Empty));
        }

        public void SignEncrypt(string[] listOfFiles)
        {
            Post(t => t.SignEncryptForm.EncryptAndSign(listOfFiles));
        }

        public void Encrypt(string[] listOfFiles)
        {
            Post(t => t.SignEncryptForm.DoEncrypt(listOfFiles));
        }

        public void Sign(string[] listOfFiles)
        {
            Post(t => t.SignEncryptForm.DoSign(listOfFiles));
        }

        public void Decrypt(string[] listOfFiles)
        {
            Post(t => t.SignEncryptForm.DoDecryptVerify(listOfFiles));
        }

        public void Verify(string[] listOfFiles)
        {
            Post(t => t.SignEncryptForm.DoVerify(listOfFiles));
        }

        public void ImportKeys(string[] listOfFiles)
        {
            // The key-store watcher refreshes the key lists once the rings are saved.
            Post(t =>
            {
                foreach (string file in listOfFiles)
                {
                    try
                    {
                        KeysUtility.ImportKeyRingFromFile(file);
                    }
                    catch (ApplicationException e)
                    {
                        MessageBox.Show(e.Message + "\r\n" + file);
                    }
                }
            });
        }
    }
}
