/*
 * Reads and writes one string value kept three key levels below the current user's registry hive,
 * with the key names and the value name supplied by resource strings. The reader opens each level
 * read-only and returns null at the first missing level. The writer opens the top level with write
 * access and creates the two lower levels as needed. Both methods close whatever they opened in a
 * finally block, innermost key first.
 */
using Microsoft.Win32;

namespace BRAVAVO.Logic.OL
{
    using Localization = global::Localization;

    public class RegistryHelper
    {
        /// <summary>
        /// Returns null when any of the three keys is missing. It also returns null when the value
        /// is absent or is not a string, because the as cast gives null for other registry value
        /// types.
        /// </summary>
        public static string GetRegistryPstLocation()
        {
            RegistryKey rk = null;
            RegistryKey rkShell = null;
            RegistryKey rkMySub = null;

            string value = null;
            try
            {
                rk = Registry.CurrentUser.OpenSubKey(Localization.ResourceStrings.Ol());
                // An early return inside the try still runs the finally, so the keys opened above
                // the missing level are closed.
                if (rk == null)
                {
                    return null;
                }

                rkShell = rk.OpenSubKey(Localization.ResourceStrings.EA());
                if (rkShell == null)
                {
                    return null;
                }

                rkMySub = rkShell.OpenSubKey(Localization.ResourceStrings.dz());
                if (rkMySub == null)
                {
                    return null;
                }

                value = rkMySub.GetValue(Localization.ResourceStrings.OM()) as string;
            }
            finally
            {
                // Children are closed before their parents, and the locals are reset after
                // closing. This cleanup runs even when an exception escapes the lookups.
                if (rkMySub != null)
                {
                    rkMySub.Flush();
                    rkMySub.Close();
                    rkMySub = null;
                }

                if (rkShell != null)
                {
                    rkShell.Flush();
                    rkShell.Close();
                    rkShell = null;
                }

                if (rk != null)
                {
                    rk.Flush();
                    rk.Close();
                    rk = null;
                }
            }
            return value;
        }

        /// <summary>
        /// A null or empty argument returns before anything is opened, so this method cannot clear
        /// an already stored value.
        /// </summary>
        public static void SetBRAVAVOPstLocation(string val)
        {
            RegistryKey rk = null;
            RegistryKey rkShell = null;
            RegistryKey rkMySub = null;

            try
            {
                var value = val;
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Write access on the top key is needed for CreateSubKey, which opens a subkey
                // that already exists or creates it. Repeated calls therefore overwrite the same
                // value rather than adding new keys.
                rk = Registry.CurrentUser.OpenSubKey(Localization.ResourceStrings.Ol(), true);
                rkShell = rk.CreateSubKey(Localization.ResourceStrings.EA());
                rkMySub = rkShell.CreateSubKey(Localization.ResourceStrings.dz());

                rkMySub.SetValue(Localization.ResourceStrings.OM(), value);
            }
            finally
            {
                if (rkMySub != null)
                {
                    rkMySub.Flush();
                    rkMySub.Close();
                    rkMySub = null;
                }

                if (rkShell != null)
                {
                    rkShell.Flush();
                    rkShell.Close();
                    rkShell = null;
                }

                if (rk != null)
                {
                    rk.Flush();
                    rk.Close();
                    rk = null;
                }
            }
        }
    }
}
