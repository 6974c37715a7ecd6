/*
 * Stores per-recipient sign and encrypt rules, each keyed by a domain or email address, and saves
 * the whole list as one XML file in a folder under the user's roaming application data.
 * SaveRuleSettings replaces that file with the list it is given, and LoadRuleSettings reads it
 * back. Both find the folder through RulesStorageDir, which creates it if it is missing.
 * MatchedRuleSetting copies a rule's three values and adds the recipient address that matched it.
 */
using BRAVAVO.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BRAVAVO.GUI
{
    [Serializable]
    public class RuleSettings
    {
        /// <summary>
        /// The recipient's email address / Domain
        /// </summary>
        private string _domainOrEmailAddress;
        public string DomainOrEmailAddress
        {
            get { return _domainOrEmailAddress; }
            set { _domainOrEmailAddress = value; }
        }

        private bool _sign = false;
        public bool Sign
        {
            get { return _sign; }
            set { _sign = value; }
        }

        private bool _encrypt = false;
        public bool Encrypt
        {
            get { return _encrypt; }
            set { _encrypt = value; }
        }

        public RuleSettings(string domainOrEmailAddress, bool sign, bool encrypt)
        {
            DomainOrEmailAddress = domainOrEmailAddress;
            Sign = sign;
            Encrypt = encrypt;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild each rule when
        /// LoadRuleSettings deserializes the list.
        /// </summary>
        public RuleSettings()
        {
        }

        /// <summary>
        /// Returns the rule Storage folder in %appdata%
        /// </summary>
        public static DirectoryInfo RulesStorageDir
        {
            get
            {
                // string.Format with no arguments returns its text unchanged, so the folder is the
                // Rules subfolder of BRAVAVO under ApplicationData.
                DirectoryInfo retVal =
                    new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                   string.Format("BRAVAVO\\Rules")));

                // The folder is checked on every access and created when missing, so Save and Load
                // can build file paths without checking first.
                if (!retVal.Exists)
                {
                    retVal.Create();
                }

                return retVal;
            }
        }

        public static void SaveRuleSettings(List<RuleSettings> lst)
        {
            XmlSerializer xs = new XmlSerializer(typeof(List<RuleSettings>));
            // FileMode.Create truncates any existing file, so each save replaces every stored rule
            // with exactly the list passed in; an empty list leaves no rules.
            using (FileStream xw = new FileStream(
                Path.Combine(RulesStorageDir.FullName, "RuleSettings.xml"),
                FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xs.Serialize(xw, lst);
            }
        }

        public static List<RuleSettings> LoadRuleSettings()
        {
            List<RuleSettings> lst = null;
            XmlSerializer xs = new XmlSerializer(typeof(List<RuleSettings>));
            // FileMode.Open throws if no rules were ever saved, so callers must handle a missing
            // file; FileShare.None makes a concurrent open of the same file fail.
            using (FileStream xw = new FileStream(
                Path.Combine(RulesStorageDir.FullName, "RuleSettings.xml"),
                FileMode.Open, FileAccess.Read, FileShare.None))
            {
                lst = xs.Deserialize(xw) as List<RuleSettings>;
            }
            return lst;
        }
    }

    [Serializable]
    public class MatchedRuleSetting : RuleSettings
    {
        /// <summary>
        /// The recipient's email address that matched the Rule
        /// </summary>
        private string _matchedRecipientEmail;
        public string MatchedRecipientEmail
        {
            get { return _matchedRecipientEmail; }
            set { _matchedRecipientEmail = value; }
        }

        /// <summary>
        /// The base parameterless constructor runs first, then the rule's values are copied, so
        /// later changes to the source rule do not affect this object.
        /// </summary>
        public MatchedRuleSetting(RuleSettings ruleSettings, string matchedRecipientEmail)
        {
            DomainOrEmailAddress = ruleSettings.DomainOrEmailAddress;
            Encrypt = ruleSettings.Encrypt;
            Sign = ruleSettings.Sign;
            MatchedRecipientEmail = matchedRecipientEmail;
        }
    }
}
