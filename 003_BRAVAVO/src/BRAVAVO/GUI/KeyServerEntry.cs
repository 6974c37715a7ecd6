/*
 * Turns each key server address stored in the application options into an entry, marked Default
 * when it equals the configured default server. ToString adds " (default)" so that lists showing
 * these entries highlight that server.
 */
using System.Collections.Generic;

namespace BRAVAVO.GUI
{
    public class KeyServerEntry
    {
        private string _keyServerAddress = null;
        public string KeyServerAddress
        {
            get { return _keyServerAddress; }
            set { _keyServerAddress = value; }
        }

        private bool _default = false;
        public bool Default
        {
            get { return _default; }
            set { _default = value; }
        }

        public override string ToString()
        {
            return KeyServerAddress + (Default ? " (default)" : string.Empty);
        }

        public static List<KeyServerEntry> FromOptions()
        {
            List<KeyServerEntry> lst = new List<KeyServerEntry>();

            // The comparison is exact and case-sensitive. If the default address differs only in
            // case, no entry is marked, and if an address is listed twice, both copies are marked.
            foreach (string address in BRAVAVO.Options.Default.KeyServers)
            {
                lst.Add(
                    new KeyServerEntry()
                    {
                        Default = (address == BRAVAVO.Options.Default.DefaultKeyServer),
                        KeyServerAddress = address
                    });
            }

            return lst;
        }
    }
}
