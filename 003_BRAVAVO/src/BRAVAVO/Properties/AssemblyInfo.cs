using System.Reflection;
using System.Runtime.CompilerServices;

// The settings provider names its settings file's root element after the product.
[assembly: AssemblyProduct("BRAVAVO")]

// The desktop app encrypts files with the OpenPGP helpers of BRAVAVO.Logic.PGP.Utility.
[assembly: InternalsVisibleTo("EOPGPWin")]
[assembly: InternalsVisibleTo("Security.Tests")]
