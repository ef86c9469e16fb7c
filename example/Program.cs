using System;
using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.Utilities;

namespace CorporateEmailFiling.Example
{
    /// <summary>
    /// The add-in's part: loads the corporate rules, checks a folder picked in the folder picker and finds where a mail is filed.
    /// Usage: Example.exe &lt;rules file path or url&gt; [--folder &lt;path&gt;] [--subject &lt;subject&gt;]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // args[0], the rules file path or url, is required; the options after it are optional.
            IWorkflowRules rules = EmailFilingUtilities.GetCorporateFilingRules(args[0]);
            // Null comes back for an empty path or an empty file, as the tests show.
            if (rules == null)
            {
                Console.WriteLine("No rules in {0}", args[0]);
                return;
            }

            Console.WriteLine("{0} rules:", rules.Rules.Count);
            foreach (IWorkflowRule rule in rules.Rules)
            {
                Console.WriteLine("  {0} ({1}): {2}", rule.Name, rule.RuleEnabled ? "enabled" : "disabled", rule.SavePath);
            }

            string folder = Option(args, "--folder");
            if (folder != null)
            {
                // When the folder is not valid, filingTag is empty and matchingRule null, hence
                // the ?. below.
                bool valid = InsertTagUtility.IsSelectedPathValidForCorporateEmailFiling(folder, rules, out string filingTag, out IWorkflowRule matchingRule);
                Console.WriteLine("Folder {0}: {1}, tag '{2}', rule '{3}'", folder, valid ? "valid" : "not valid", filingTag, matchingRule?.Name);
            }

            string subject = Option(args, "--subject");
            if (subject != null)
            {
                MailItem mail = new MailItem { Subject = subject };
                // Only enabled rules take part here, so a mail matching only a disabled rule gives
                // null.
                IMatchedRule matched = rules.GetMatchedRuleLocation(rules.GetWorkflowRuleset(), mail, RuleScope.All);
                Console.WriteLine(matched == null ? "Mail '" + subject + "': no rule matches"
                    : string.Format("Mail '{0}': RuleName '{1}', SavePath '{2}', UrlToSearch '{3}', SaveWebAppPath '{4}', TrackingTag '{5}'",
                        subject, matched.RuleName, matched.SavePath, matched.UrlToSearch, matched.SaveWebAppPath, matched.TrackingTag));
            }
        }

        private static string Option(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            // Index 0 is the rules path, never an option; a name given last, with no value after
            // it, gives null.
            return index > 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
