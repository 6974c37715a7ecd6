using System;
using System.IO;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]

namespace EOPGPWin
{
    public static class EOPGPConsts
    {
        public const string EOPGPWinAppMutex = "EOPGPWinAppMutex";

        public static readonly string LogDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EOPGPWin", "Logs");

        // The full address is the host's base and the context menu's endpoint; the service adds
        // nothing to it, so a client may use the base address as it is.
        public const string ReceiverLoopbackUri = "net.tcp://localhost:9182/EOPGP/DesktopService";
        public const string ServiceUri = "";
    }
}
