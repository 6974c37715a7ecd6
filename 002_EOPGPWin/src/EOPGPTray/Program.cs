/*
 * Makes the tray program run as a single instance. It first sets up log4net from an embedded
 * config and puts the product title and version into the armored-output heading. It then tries a
 * named mutex without waiting. The copy that gets the mutex hands its command-line arguments to
 * CommandParamProcessor. A later copy either asks the running copy to show itself or, given a file
 * path, sends that path over a loopback WCF call and exits.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using BRAVAVO.Logic;
using EOPGPWin;
using log4net;

namespace EOPGPTray
{
    static class AppEntry
    {
        /// <summary>
        /// Created already owned, so the first process holds it. A later process opens the existing
        /// mutex without ownership, and its zero-timeout wait below fails.
        /// </summary>
        static Mutex _mutex = new Mutex(true, EOPGPConsts.EOPGPWinAppMutex);
        private static readonly ILog _log = LogManager.GetLogger(typeof(AppEntry));

        [STAThread]
        static void Main(string[] args)
        {
            string productName;
            Version version;
            // configure log4net
            using (Stream configstream = typeof(BRAVAVO.AddinModule).Assembly.GetManifestResourceStream("EOPGPWin.log4net.config.xml"))
            {
                string logDir = EOPGPConsts.LogDir;
                // Set before Configure reads the config, so the config can refer to the LogDir
                // property.
                log4net.GlobalContext.Properties["LogDir"] = logDir;
                log4net.Config.XmlConfigurator.Configure(configstream);
                _log.Debug("****** EOPGPWin - LOG BEGIN ******");
            }

            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            productName = asm.GetCustomAttribute<System.Reflection.AssemblyTitleAttribute>().Title;
            version = asm.GetName().Version;
            BRAVAVO.Logic.PGP.ArmoredOutputStreamHelper.ChangeHeading(
                string.Format("{0} {1} - Elmetro", productName, version));

            if (_mutex.WaitOne(TimeSpan.Zero, true))
            {
                CommandParamProcessor.Instance.Process(args);
                _mutex.ReleaseMutex();
            }
            else
            {
                if (args.Length == 0)
                {
                    // With no file argument, a broadcast to all top-level windows asks the running
                    // copy to show itself. It is posted, so a window that doesn't answer can't hold
                    // this process.
                    EShared.NativeMethods.PostMessage((System.IntPtr)(0xffff), EShared.NativeMethods.WM_SHOWME, System.IntPtr.Zero, System.IntPtr.Zero);
                }
                else
                {
                    // Only the first argument is sent, and the proxy is built, used once and
                    // closed within this short-lived process.
                    ServiceClient.Instance.ConfigWCF();
                    ServiceClient.Instance.DecryptVerify(args[0]);
                    ServiceClient.Instance.ShutDownWCF();

                    Application.Exit();
                }
            }
        }
    }
}
