/*
 * Converts one filing rule into a Windows Workflow Rule built from CodeDom trees over `this`, the
 * object the rule set later runs on. Each expression's test from GetCodeExpression is chained with
 * BooleanAnd, and both action lists assign to properties of that object, so it must expose
 * settable Location and WebAppUrl strings.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Workflow.Activities.Rules;
using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.OutlookRules.Workflow;

namespace CorporateEmailFiling.OutlookRules.Model
{
    public class CorporateWorkflowRule : IWorkflowRule
    {
        public string Name { get; set; }

        public bool RuleEnabled { get; set; }

        public bool AllowInsertingTag { get; set; }

        public string SavePath { get; set; }

        public string SaveWebAppPath { get; set; }

        public string Scope { get; set; }

        public IList<IWorkflowExpression> Expressions { get; set; }

        /// <summary>
        /// Builds the rule named after this rule: when all its expressions hold, the mail item's Location and WebAppUrl
        /// are set to SavePath and SaveWebAppPath, otherwise both are set to string.Empty.
        /// </summary>
        public Rule GetWorkflowRule()
        {
            // The true seed makes a rule with no expressions always match; two expressions give
            // ((true && e1) && e2).
            CodeExpression condition = new CodePrimitiveExpression(true);
            // The explicit element type casts each entry, so an expression of another class throws
            // InvalidCastException here, and a null list throws too.
            foreach (WorkflowExpressionBase expression in Expressions)
            {
                condition = new CodeBinaryOperatorExpression(condition, CodeBinaryOperatorType.BooleanAnd, expression.GetCodeExpression());
            }

            return new Rule(Name, new RuleExpressionCondition(condition),
                new List<RuleAction> { SetItemProperty("Location", SavePath), SetItemProperty("WebAppUrl", SaveWebAppPath) },
                new List<RuleAction> { SetItemProperty("Location", string.Empty), SetItemProperty("WebAppUrl", string.Empty) });
        }

        private static RuleAction SetItemProperty(string propertyName, string value)
        {
            return new RuleStatementAction(new CodeAssignStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), propertyName),
                new CodePrimitiveExpression(value)));
        }
    }
}
