using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.OutlookRules.Model;
using CorporateEmailFiling.OutlookRules.Workflow;
using CorporateEmailFiling.Utilities;
using Xunit;

namespace CorporateEmailFiling.Tests
{
    public class InsertTagUtilityTests
    {
        private readonly IWorkflowRules _rules = EmailFilingUtilities.GetCorporateFilingRules(EmailFilingUtilitiesTests.RulesFile);

        [Fact]
        public void IsSelectedPathValidForCorporateEmailFiling_PathOfRegexRule_GivesTagAndRule()
        {
            // The path fits the Matters SavePath /Matters/<1>/<1>_<2> with 901 and smith; the tag
            // is 901_smith, as TrackingTag is for a matching mail.
            bool valid = InsertTagUtility.IsSelectedPathValidForCorporateEmailFiling("/sites/corp/Matters/901/901_smith", _rules, out string filingTag, out IWorkflowRule matchingRule);

            Assert.True(valid);
            Assert.Equal("901_smith", filingTag);
            Assert.Same(_rules.Rules[1], matchingRule);
        }

        [Fact]
        public void IsSelectedPathValidForCorporateEmailFiling_KeywordsWithUnnamedGroups_MatchByNamedGroups()
        {
            CorporateWorkflowRule rule = (CorporateWorkflowRule)_rules.Rules[1];
            rule.SavePath = "/sites/corp/Matters/<matter>/<matter>_<client>";
            ((WorkflowExpression)rule.Expressions[0]).Keywords = @"(RE|FW)?(: )?(?<matter>\d{3})_(?<client>\w+)";

            bool valid = InsertTagUtility.IsSelectedPathValidForCorporateEmailFiling("/sites/corp/Matters/901/901_smith", _rules, out string filingTag, out IWorkflowRule matchingRule);

            Assert.True(valid);
            Assert.Same(rule, matchingRule);
        }

        /// <summary>
        /// In the first path &lt;1&gt; would be 901 in one place and 902 in the other; the second
        /// lacks the last segment.
        /// </summary>
        [Theory]
        [InlineData("/sites/corp/Matters/901/902_smith")]
        [InlineData("/sites/corp/Matters/901")]
        public void IsSelectedPathValidForCorporateEmailFiling_OtherPaths_AreNotValid(string selectedPath)
        {
            bool valid = InsertTagUtility.IsSelectedPathValidForCorporateEmailFiling(selectedPath, _rules, out string filingTag, out IWorkflowRule matchingRule);

            Assert.False(valid);
            // A path that is not valid gives an empty tag, not null, and no rule.
            Assert.Equal(string.Empty, filingTag);
            Assert.Null(matchingRule);
        }
    }
}
