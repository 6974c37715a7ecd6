/*
 * Runs after installation to gather a fixed list of named install options from the install context
 * and save each one that has a non-blank value as a "Name=value" line in a params file. The
 * constructor calls InitializeComponent, which subscribes the after-install handler, so the file
 * is written only once the base install has raised AfterInstall. The handler builds all the text
 * in memory first, then creates the data directory if needed and overwrites the file in one write.
 * A separate helper looks for a titled msiexec window.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace EPGPIC
{
    /// <summary>
    /// RunInstaller(true) lets install tooling such as installutil find this class and run it as
    /// part of the install.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class InstallerQLM : Installer
    {
        private System.ComponentModel.IContainer components;

        public InstallerQLM()
        {
            // Without this call the AfterInstall handler would never be attached and no params
            // file would be written.
            InitializeComponent();
        }

        void InstallerQLM_AfterInstall(object sender, InstallEventArgs e)
        {
            // Lines are added in the order of the checks below, so the file always lists the
            // options in that fixed order.
            System.Text.StringBuilder sb = new StringBuilder();
            // Mono's installutil gives no context: the options are its own "Name=value" arguments.
            if (Context == null)
                Context = new InstallContext(null, Environment.GetCommandLineArgs());
            // Each option is written only if the key is present and its value is not empty or
            // whitespace. For example, AlwaysEncrypt=true becomes the line
            // "AlwaysEncrypt=true\r\n", while AlwaysEncrypt="" adds nothing. Values are copied as
            // given, with no parsing or checking.
            if (Context.Parameters.ContainsKey("AlwaysEncrypt") && !string.IsNullOrWhiteSpace(Context.Parameters["AlwaysEncrypt"]))
            {
                sb.AppendFormat("AlwaysEncrypt={0}\r\n", Context.Parameters["AlwaysEncrypt"]);
            }
            if (Context.Parameters.ContainsKey("AlwaysSign") && !string.IsNullOrWhiteSpace(Context.Parameters["AlwaysSign"]))
            {
                sb.AppendFormat("AlwaysSign={0}\r\n", Context.Parameters["AlwaysSign"]);
            }
            if (Context.Parameters.ContainsKey("AutoImportKeysWhenReceived") && !string.IsNullOrWhiteSpace(Context.Parameters["AutoImportKeysWhenReceived"]))
            {
                sb.AppendFormat("AutoImportKeysWhenReceived={0}\r\n", Context.Parameters["AutoImportKeysWhenReceived"]);
            }
            if (Context.Parameters.ContainsKey("CheckForUpdatesOnStart") && !string.IsNullOrWhiteSpace(Context.Parameters["CheckForUpdatesOnStart"]))
            {
                sb.AppendFormat("CheckForUpdatesOnStart={0}\r\n", Context.Parameters["CheckForUpdatesOnStart"]);
            }
            if (Context.Parameters.ContainsKey("EncryptSentWithSendersKey") && !string.IsNullOrWhiteSpace(Context.Parameters["EncryptSentWithSendersKey"]))
            {
                sb.AppendFormat("EncryptSentWithSendersKey={0}\r\n", Context.Parameters["EncryptSentWithSendersKey"]);
            }
            if (Context.Parameters.ContainsKey("RefreshKeysOnStartup") && !string.IsNullOrWhiteSpace(Context.Parameters["RefreshKeysOnStartup"]))
            {
                sb.AppendFormat("RefreshKeysOnStartup={0}\r\n", Context.Parameters["RefreshKeysOnStartup"]);
            }
            if (Context.Parameters.ContainsKey("RememberPassphrase") && !string.IsNullOrWhiteSpace(Context.Parameters["RememberPassphrase"]))
            {
                sb.AppendFormat("RememberPassphrase={0}\r\n", Context.Parameters["RememberPassphrase"]);
            }
            if (Context.Parameters.ContainsKey("RememberPassphraseMinutes") && !string.IsNullOrWhiteSpace(Context.Parameters["RememberPassphraseMinutes"]))
            {
                sb.AppendFormat("RememberPassphraseMinutes={0}\r\n", Context.Parameters["RememberPassphraseMinutes"]);
            }
            if (Context.Parameters.ContainsKey("SendMultipartMessageAsAttachment") && !string.IsNullOrWhiteSpace(Context.Parameters["SendMultipartMessageAsAttachment"]))
            {
                sb.AppendFormat("SendMultipartMessageAsAttachment={0}\r\n", Context.Parameters["SendMultipartMessageAsAttachment"]);
            }
            if (Context.Parameters.ContainsKey("FirstUse") && !string.IsNullOrWhiteSpace(Context.Parameters["FirstUse"]))
            {
                sb.AppendFormat("FirstUse={0}\r\n", Context.Parameters["FirstUse"]);
            }
            // KeyServers is written as one value exactly as passed, so any list separators inside
            // it are kept unchanged.
            if (Context.Parameters.ContainsKey("KeyServers") && !string.IsNullOrWhiteSpace(Context.Parameters["KeyServers"]))
            {
                sb.AppendFormat("KeyServers={0}\r\n", Context.Parameters["KeyServers"]);
            }
            // Warning preference pass-throughs
            if (Context.Parameters.ContainsKey("WarnMDCFailure") && !string.IsNullOrWhiteSpace(Context.Parameters["WarnMDCFailure"]))
            {
                sb.AppendFormat("WarnMDCFailure={0}\r\n", Context.Parameters["WarnMDCFailure"]);
            }
            if (Context.Parameters.ContainsKey("WarnMissingMDC") && !string.IsNullOrWhiteSpace(Context.Parameters["WarnMissingMDC"]))
            {
                sb.AppendFormat("WarnMissingMDC={0}\r\n", Context.Parameters["WarnMissingMDC"]);
            }
            if (Context.Parameters.ContainsKey("WarnSigFailure") && !string.IsNullOrWhiteSpace(Context.Parameters["WarnSigFailure"]))
            {
                sb.AppendFormat("WarnSigFailure={0}\r\n", Context.Parameters["WarnSigFailure"]);
            }
            if (Context.Parameters.ContainsKey("WarnMissingSig") && !string.IsNullOrWhiteSpace(Context.Parameters["WarnMissingSig"]))
            {
                sb.AppendFormat("WarnMissingSig={0}\r\n", Context.Parameters["WarnMissingSig"]);
            }

            #region Write out params file for later reading by main product install
            // Creating the directory first keeps the FileStream below from failing when the
            // program data folder does not yet exist.
            DirectoryInfo bravavoProgramDataInfo = new DirectoryInfo(BRAVAVO.Logic.InstallTimeParams.BRAVAVOProgramDataDir);
            if (!bravavoProgramDataInfo.Exists)
            {
                bravavoProgramDataInfo.Create();
            }
            // FileMode.Create truncates any earlier file, so only this run's options remain. If no
            // option was given, the file is still written, with no content. FileShare.None blocks
            // other access while it is being written.
            using (FileStream fs = new FileStream(BRAVAVO.Logic.InstallTimeParams.PatchLocation, FileMode.Create, FileAccess.Write, FileShare.None)){
                // The writer uses the StreamWriter default encoding, UTF-8, and closing it also
                // closes fs before the using block ends.
                StreamWriter writer = new StreamWriter(fs);
                writer.Write(sb.ToString());
                writer.Flush();
                writer.Close();
            }


            #endregion

        }

        /// <summary>
        /// Returns the main window handle of the first msiexec process whose handle is non-zero and
        /// whose title is non-empty. Returns IntPtr.Zero when no such process is found.
        /// </summary>
        private static IntPtr InstallerWindow()
        {
            IntPtr ptr = IntPtr.Zero;
            Process[] processesByName = Process.GetProcessesByName("msiexec");
            foreach (Process p in processesByName)
            {
                if ((p.MainWindowHandle != IntPtr.Zero) && !string.IsNullOrEmpty(p.MainWindowTitle))
                {
                    ptr = p.MainWindowHandle;
                    break;
                }
            }
            return ptr;
        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose and the container is set,
        /// then lets the base installer release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.InstallerQLM_AfterInstall);
        }
    }
}
