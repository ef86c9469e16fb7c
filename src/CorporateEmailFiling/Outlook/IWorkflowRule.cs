using System.Collections.Generic;
using System.Workflow.Activities.Rules;

namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// One filing rule: where mail is saved when all of its expressions hold.
    /// </summary>
    public interface IWorkflowRule
    {
        string Name { get; }

        bool RuleEnabled { get; }

        bool AllowInsertingTag { get; }

        string SavePath { get; }

        string SaveWebAppPath { get; }

        IList<IWorkflowExpression> Expressions { get; }

        /// <summary>
        /// Returns this rule as a Windows Workflow rule that sets the mail item's Location and WebAppUrl.
        /// </summary>
        Rule GetWorkflowRule();
    }
}
