using BRAVAVO.Logic;
using BRAVAVO.Logic.PGP;
using log4net;

namespace BRAVAVO.Logic.PGP
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using BRAVAVO.GUI;
    using Options = BRAVAVO.Options;

    /// <summary>
    /// A class what is storing password in the memory for the duration of the "Options.Default.RememberPassphraseMinutes" property
    /// </summary>
    public class PassphraseManager
    {
        // Public static instance of PassphraseManager
        private static volatile PassphraseManager instance;
        /// <summary>
        /// Lock object for the double-checked creation of the singleton below.
        /// </summary>
        private static object syncRoot = new Object();

        // Dictionary with kyes and passwords
        private Dictionary<long, PassphraseManagerEntry> passphraseEntries;

        /// <summary>
        /// Private so that Instance is the only way to obtain the shared cache.
        /// </summary>
        private PassphraseManager()
        {
            passphraseEntries = new Dictionary<long, PassphraseManagerEntry>();
        }

        public static PassphraseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (instance == null)
                            instance = new PassphraseManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Adds or obtains the passpharase for the specified key IDs
        /// </summary>
        /// <param name="keyIDs">Array of key IDs for which to obtain the spassphrase - use this when encrypting or signing to multiple recipients</param>
        /// <param name="cancel">If process was cancelled</param>
        /// <returns></returns>
        public Dictionary<long, char[]> ObtainPassphrases(KeyInfo keyInfo, long[] keyIDs, ref bool cancel, string operation)
        {
            // Expired entries are purged first so a stale passphrase is never handed out and the
            // dictionary does not keep growing.
            RemoveOldEntries();
           
            var keyPassphrases = new Dictionary<long, char[]>();

            // A duplicate key ID in keyIDs makes Add throw, because each ID is added to
            // keyPassphrases once per occurrence.
            foreach (var keyId in keyIDs)
            {
                // Try to find an entry
                // If does not exist, prompt for passphrase by calling the UI event method
                if (Options.Default.RememberPassphrase && passphraseEntries.ContainsKey(keyId) && !passphraseEntries[keyId].Expired)
                {
                    keyPassphrases.Add(keyId, passphraseEntries[keyId].Passphrase);
                }
                else
                {
                    string passphrase = null;
                    // Any dialog result other than OK counts as cancellation.
                    cancel = AddinModule.CurrentInstance.PromptForPassphrase(ref passphrase, null, keyInfo, operation) != DialogResult.OK;

                    if (!cancel)
                    {
                        // If configured, remember the passphrase
                        if (Options.Default.RememberPassphrase)
                        {
                            PassphraseManagerEntry passphraseEntry;

                            // Overwrites any expired entry still present for this key, so the
                            // entry time restarts from now.
                            if (passphraseEntries.TryGetValue(keyId, out passphraseEntry))
                                passphraseEntries[keyId] = new PassphraseManagerEntry(passphrase.ToCharArray(), DateTime.Now, keyId);
                            else
                                passphraseEntries.Add(keyId, new PassphraseManagerEntry(passphrase.ToCharArray(), DateTime.Now, keyId));
                        }

                        // The caller gets its own array, separate from the one kept in the cache.
                        keyPassphrases.Add(keyId, passphrase.ToCharArray());
                    }
                    else
                    {
                        // Cancelled
                        return keyPassphrases;
                    }
                }
            }

            // Reached only when every key got a passphrase.
            cancel = false;
            return keyPassphrases;
        }

        /// <summary>
        /// Removes passwords for the specified key Ids
        /// </summary>
        /// <param name="keyIDs"></param>
        public void RemovePassphrases(long[] keyIDs)
        {
            foreach (long keyID in keyIDs)
            {
                // Key IDs that are not cached are ignored.
                if(passphraseEntries.ContainsKey(keyID))
                    passphraseEntries.Remove(keyID);
            }
        }
        /// <summary>
        /// Removes entries with expired passwords
        /// </summary>
        private void RemoveOldEntries()
        {
            // Keys are gathered first and removed afterwards, because changing a Dictionary while
            // enumerating it throws.
            List<long> keysToRemove = new List<long>();
            if (passphraseEntries != null && passphraseEntries.Count > 0)
            {
                foreach (long key in passphraseEntries.Keys)
                {
                    if (passphraseEntries[key].Expired)
                    {
                        keysToRemove.Add(key);
                    }
                }
            }

            foreach (long key in keysToRemove)
            {
                passphraseEntries.Remove(key);
            }
        }


    }

    /// <summary>
    /// An entry with passphrase, time when it was entered and when it expires
    /// Besides the last two, there is also an Expired property 
    /// </summary>
    public class PassphraseManagerEntry
    {
        char[] passphrase;

        public char[] Passphrase
        {
            get { return passphrase; }
            set { passphrase = value; }
        }

        DateTime enteredAtTime;

        public DateTime EnteredAtTime
        {
            get { return enteredAtTime; }
            set { enteredAtTime = value; }
        }

        public bool Expired
        {
            get
            {
                // Measured against the current option value, so changing RememberPassphraseMinutes
                // affects entries that are already stored. With 10 minutes, an entry made at 12:00
                // expires just after 12:10.
                return EnteredAtTime.AddMinutes(Options.Default.RememberPassphraseMinutes) < DateTime.Now;
            }
        }

        long keyID;

        public long KeyID
        {
            get { return keyID; }
            set { keyID = value; }
        }

        public PassphraseManagerEntry(char[] passphrase, DateTime enteredAtTime, long keyID)
        {
            Passphrase = passphrase;
            EnteredAtTime = enteredAtTime;
            KeyID = keyID;
        }
    }
}
