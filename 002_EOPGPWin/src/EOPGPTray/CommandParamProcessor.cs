using System;
using System.Linq;
using System.Windows.Forms;
using EOPGPWin;
using WcfServiceLibraryEOPGP;

namespace EOPGPTray
{
    /// <summary>
    /// Runs the first instance: the tray, the desktop service, and the command line's operation,
    /// given as `Op "path1" "path2"` or as a lone path to decrypt and verify.
    /// </summary>
    class CommandParamProcessor
    {
        public static CommandParamProcessor Instance { get; } = new CommandParamProcessor();

        public void Process(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            TrayApplicationContext tray = TrayApplicationContext.Instance;
            // With its handle made, the hidden form queues operations until the loop runs.
            IntPtr handle = tray.HiddenForm.Handle;
            ServiceController.Instance.InitService();
            if (args.Length > 0)
                Dispatch(args);
            Application.Run(tray);
            ServiceController.Instance.ShutDownService();
        }

        void Dispatch(string[] args)
        {
            DesktopService service = new DesktopService();
            string[] paths = args.Length > 1 ? args.Skip(1).ToArray() : args;
            switch (args[0])
            {
                case "SignEncrypt": service.SignEncrypt(paths); break;
                case "Sign": service.Sign(paths); break;
                case "Encrypt": service.Encrypt(paths); break;
                case "Decrypt": service.Decrypt(paths); break;
                case "Verify": service.Verify(paths); break;
                case "ImportKeys": service.ImportKeys(paths); break;
                case "DisplayKeyManagementWindow": service.DisplayKeyManagementWindow(); break;
                default: service.Decrypt(args); break;
            }
        }
    }
}
