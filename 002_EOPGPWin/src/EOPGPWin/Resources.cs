using System.Resources;
using System.Runtime.CompilerServices;

namespace EOPGPWin
{
    /// <summary>
    /// Strings of Resources.resx, which also holds the images ImageResources reads.
    /// </summary>
    internal static class Resources
    {
        static readonly ResourceManager _rm = new ResourceManager("EOPGPWin.Resources", typeof(Resources).Assembly);

        static string S([CallerMemberName] string name = null) { return _rm.GetString(name); }

        internal static string DecVerReport_VerifiedSignatureLine => S();
        internal static string DecVerReport_SuccessfulDecryption => S();
        internal static string ClipVec_FlowHasNotBeenEncyphOrSigned => S();
        internal static string DecVerReportRESULT => S();
        internal static string Error => S();
        internal static string ClipSec => S();
    }
}
