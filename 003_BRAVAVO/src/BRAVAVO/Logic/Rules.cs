using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRAVAVO.GUI;
using BRAVAVO.Logic.OL;
using Microsoft.Office.Interop.Outlook;

namespace BRAVAVO.Logic
{
    /// <summary>
    /// Applies the recipient rules (an address or a whole domain, with sign and encrypt) to a mail.
    /// </summary>
    public static class Rules
    {
        /// <summary>
        /// encrypt and sign are the mail's own flags; the rules can only add to them.
        /// </summary>
        public static RuleResult ProcessRules(MailItem item, bool encrypt, bool sign)
        {
            List<RuleSettings> rules;
            try
            {
                rules = RuleSettings.LoadRuleSettings() ?? new List<RuleSettings>();
            }
            catch (FileNotFoundException)
            {
                rules = new List<RuleSettings>();
            }
            RuleResult result = new RuleResult { AlwaysEncrypt = Options.Default.AlwaysEncrypt, AlwaysSign = Options.Default.AlwaysSign };
            if (rules.Count > 0)
                foreach (string address in OutlookUtility.GetRecipentsSMTPAddresses(item))
                {
                    string domain = address.Substring(address.IndexOf('@') + 1);
                    foreach (RuleSettings rule in rules.Where(r => string.Equals(r.DomainOrEmailAddress, address, System.StringComparison.OrdinalIgnoreCase) || string.Equals(r.DomainOrEmailAddress?.TrimStart('@'), domain, System.StringComparison.OrdinalIgnoreCase)))
                        result.MatchedRuleSettings.Add(new MatchedRuleSetting(rule, address));
                }
            List<MatchedRuleSetting> m = result.MatchedRuleSettings;
            result.UserActionRequired = m.Any(r => r.Sign != m[0].Sign || r.Encrypt != m[0].Encrypt);
            result.Sign = sign || m.Any(r => r.Sign);
            result.Encrypt = encrypt || m.Any(r => r.Encrypt);
            result.GlobalSettingsMatchRules = m.All(r => (r.Sign || !result.AlwaysSign) && (r.Encrypt || !result.AlwaysEncrypt));
            return result;
        }
    }

    public class RuleResult
    {
        public List<MatchedRuleSetting> MatchedRuleSettings { get; } = new List<MatchedRuleSetting>();
        public bool Any => MatchedRuleSettings.Count > 0;
        /// <summary>
        /// The matched rules disagree, so the user has to choose.
        /// </summary>
        public bool UserActionRequired { get; set; }
        /// <summary>
        /// No matched rule turns off what the global settings always do.
        /// </summary>
        public bool GlobalSettingsMatchRules { get; set; }
        public bool Sign { get; set; }
        public bool Encrypt { get; set; }
        public bool AlwaysSign { get; set; }
        public bool AlwaysEncrypt { get; set; }
    }
}
