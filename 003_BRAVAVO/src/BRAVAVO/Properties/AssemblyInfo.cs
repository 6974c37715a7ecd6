using System.Runtime.CompilerServices;

// The desktop app encrypts files with the OpenPGP helpers of BRAVAVO.Logic.PGP.Utility.
[assembly: InternalsVisibleTo("EOPGPWin")]
