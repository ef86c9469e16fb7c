using System.Collections.Generic;
using System.Workflow.Activities.Rules;

namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Filing rules: read from their XML, turned into a rule set and matched against a mail item.
    /// </summary>
    public interface IWorkflowRules
    {
        IList<IWorkflowRule> Rules { get; set; }

        IWorkflowRules DeserializeWorkflowRules(string xmlString);

        RuleSet GetWorkflowRulesetIncludingDisabled();

        RuleSet GetWorkflowRuleset();

        string SerializeWorkflowRulesToString(IWorkflowRules rules);

        IMatchedRule GetMatchedRuleLocation(RuleSet rs, IMailItem mailItem, RuleScope scope);
    }
}
