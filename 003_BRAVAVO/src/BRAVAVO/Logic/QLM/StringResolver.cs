using System;

namespace BRAVAVO.Logic.QLM
{
    internal static class StringResolver
    {
        /// <summary>
        /// Replaces %NAME% placeholders with the environment variables of that name.
        /// </summary>
        internal static string Resolve(string value)
        {
            return Environment.ExpandEnvironmentVariables(value);
        }
    }
}
