using System.Linq;
using CorporateEmailFiling.Example;
using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.OutlookRules.Model;
using CorporateEmailFiling.OutlookRules.Workflow;
using CorporateEmailFiling.Utilities;
using Xunit;

namespace CorporateEmailFiling.Tests
{
    public class CorporateWorkflowRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so rules edited inside one test never carry
        /// into another.
        /// </summary>
        private readonly IWorkflowRules _rules = EmailFilingUtilities.GetCorporateFilingRules(EmailFilingUtilitiesTests.RulesFile);

        private IMatchedRule Match(string subject)
        {
            return _rules.GetMatchedRuleLocation(_rules.GetWorkflowRuleset(), new MailItem { Subject = subject }, RuleScope.All);
        }

        [Fact]
        public void GetWorkflowRuleset_HoldsEnabledRulesInOrder()
        {
            // Archive is disabled, so only the second set, which keeps file order, holds it.
            Assert.Equal(new[] { "Invoices", "Matters" }, _rules.GetWorkflowRuleset().Rules.Select(r => r.Name));
            Assert.Equal(new[] { "Invoices", "Matters", "Archive" }, _rules.GetWorkflowRulesetIncludingDisabled().Rules.Select(r => r.Name));
        }

        /// <summary>
        /// INVOICE matches the keyword ignoring case, and the tag is lower-case invoice. 901_smith
        /// gives groups 1=901 and 2=smith, filling /Matters/&lt;1&gt;/&lt;1&gt;_&lt;2&gt; as
        /// /Matters/901/901_smith.
        /// </summary>
        [Theory]
        [InlineData("Your INVOICE for May", "Invoices", "/sites/corp/Finance/Invoices", "invoice")]
        [InlineData("Re: 901_smith update", "Matters", "/sites/corp/Matters/901/901_smith", "901_smith")]
        public void GetMatchedRuleLocation_KeywordIgnoringCaseOrRegexGroups_GivesSaveLocation(string subject, string ruleName, string savePath, string trackingTag)
        {
            IMatchedRule matched = Match(subject);

            Assert.Equal(ruleName, matched.RuleName);
            Assert.Equal(savePath, matched.SavePath);
            Assert.Equal(savePath, matched.UrlToSearch);
            Assert.Equal("https://corp.example.com", matched.SaveWebAppPath);
            Assert.Equal(trackingTag, matched.TrackingTag);
        }

        [Fact]
        public void GetMatchedRuleLocation_KeywordsWithUnnamedGroups_FillOnlyNamedGroupsInSavePath()
        {
            CorporateWorkflowRule rule = (CorporateWorkflowRule)_rules.Rules[1];
            // The unnamed groups (RE|FW) and (: ) take numbers in .NET too, so only named groups
            // fit this path; corp2 shows the edited SavePath is used.
            rule.SavePath = "/sites/corp2/Matters/<matter>/<matter>_<client>";
            ((WorkflowExpression)rule.Expressions[0]).Keywords = @"(RE|FW)?(: )?(?<matter>\d{3})_(?<client>\w+)";

            Assert.Equal("/sites/corp2/Matters/901/901_smith", Match("RE: 901_smith update").SavePath);
        }

        [Fact]
        public void GetMatchedRuleLocation_OnlyDisabledOrNoRuleMatches_ReturnsNull()
        {
            // The first subject matches only the disabled Archive rule, the second no rule at all.
            Assert.Null(Match("Please archive this"));
            Assert.Null(Match("Lunch on Friday"));
        }

        [Fact]
        public void GetMatchedRuleLocation_RuleSetIncludingDisabled_PairsEachRuleWithItsSettings()
        {
            IMatchedRule matched = _rules.GetMatchedRuleLocation(_rules.GetWorkflowRulesetIncludingDisabled(), new MailItem { Subject = "Please archive this" }, RuleScope.All);

            Assert.Equal("Archive", matched.RuleName);
            Assert.Equal("/sites/corp/Archive", matched.UrlToSearch);
        }

        [Fact]
        public void GetMatchedRuleLocation_CaseSensitiveKeyword_MatchesExactCaseOnly()
        {
            ((WorkflowExpression)_rules.Rules[0].Expressions[0]).CaseSensitive = true;

            Assert.Null(Match("Your INVOICE for May"));
            Assert.Equal("Invoices", Match("Your invoice for May").RuleName);
        }

        [Fact]
        public void GetMatchedRuleLocation_PropertyMissingOnMailItem_OnlyRegexRulesMatchByDisplayName()
        {
            // Each rule now reads Subject under the display name Topic; the keyword rule stops
            // matching while the regex rule still does.
            foreach (IWorkflowRule rule in _rules.Rules)
            {
                ((WorkflowExpression)rule.Expressions[0]).MailProperty = new ExpressionProperty("Subject", "Topic");
            }

            Assert.Null(Match("Your invoice for May"));
            Assert.Equal("/sites/corp/Matters/901/901_smith", Match("Re: 901_smith update").SavePath);
        }
    }
}
