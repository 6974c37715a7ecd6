/*
 * Re-downloads every key that KeysUtility.GetExistingKeyrings returns from the default key server
 * and imports each one, collecting one localized report line per key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EHKP;
using Support;

namespace BRAVAVO.Logic.PGP
{
    using Localization = global::Localization;

    public class KeyServerUtility
    {
        /// <summary>
        /// Пытается восстановить все ключи из пары, получая их с сервера и просроченные где будет новый срок
        /// </summary>
        /// <param name="reportStr"></param>
        /// <returns></returns>
        public static bool RefreshAllKeysFromServer(ref string reportStr)
        {
            StringBuilder report = new StringBuilder();
            List<KeyInfo> infos = KeysUtility.GetExistingKeyrings(true, false);
            // Only an exception during download or import clears this flag; an import that returns
            // false is reported but still leaves the result true.
            bool res = true;
            foreach (KeyInfo k in infos)
            {
                try
                {
                    // Each key is looked up by its full KeyId string.
                    string newKeyRingF = Client.GetKey(Options.Default.DefaultKeyServer, k.KeyId);
                    string result = null;
                    if (KeysUtility.ImportKeyRingFromString(newKeyRingF, ref result))
                    {
                        report.AppendLine(String.Format(StringResources.LocalizedText89() + Localization.ResourceStrings.Cm(), k.UserId, k.KeyId));
                    }
                    else
                    {
                        // The third format argument carries the import's own failure message from
                        // result.
                        report.AppendLine(String.Format(StringResources.LocalizedText35() + Localization.ResourceStrings.Cm(), k.UserId, k.KeyId, result));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is caught per key, so one failed key does not stop the
                    // remaining refreshes.
                    report.AppendLine(String.Format(StringResources.LocalizedText36() + Localization.ResourceStrings.Cm(), k.UserId, k.KeyId, ex.Message));
                    res = false;
                }
            }
            // Assigned only after the loop, so an exception from GetExistingKeyrings leaves the
            // caller's string unchanged.
            reportStr = report.ToString();
            return res;
        }




    }
}
