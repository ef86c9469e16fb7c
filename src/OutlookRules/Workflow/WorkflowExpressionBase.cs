/*
 * Turns one keyword test, serialized as a data contract, into a CodeDom boolean expression that
 * CorporateWorkflowRule ANDs into its rule condition; the expression is evaluated later against
 * the object the rule set runs on.
 */
using System.CodeDom;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using CorporateEmailFiling.Outlook;

namespace CorporateEmailFiling.OutlookRules.Workflow
{
    [DataContract]
    public class WorkflowExpressionBase : IWorkflowExpression
    {
        [DataMember]
        public IExpressionProperty MailProperty { get; set; }

        [DataMember]
        public string Keywords { get; set; }

        [DataMember]
        public RuleMatchType KeywordMatchType { get; set; }

        [DataMember]
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Returns the test of the mail item's property named by MailProperty.PropertyName against Keywords:
        /// Contains (ignoring case unless CaseSensitive), or Regex.IsMatch matching multi-line as ProcessRegexRules does.
        /// </summary>
        public CodeExpression GetCodeExpression()
        {
            CodeExpression property = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), MailProperty.PropertyName);

            if (KeywordMatchType == RuleMatchType.Regex)
            {
                // (?m) makes ^ and $ match at every line break, so Keywords "^Invoice" matches a
                // body whose second line starts with Invoice.
                return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(Regex)), "IsMatch", property, new CodePrimitiveExpression("(?m)" + Keywords));
            }

            if (CaseSensitive)
            {
                return new CodeMethodInvokeExpression(property, "Contains", new CodePrimitiveExpression(Keywords));
            }

            // Keywords are lowered now and the property value only at run time, so "Invoice"
            // matches a subject "INVOICE 42".
            return new CodeMethodInvokeExpression(new CodeMethodInvokeExpression(property, "ToLower"), "Contains", new CodePrimitiveExpression(Keywords.ToLower()));
        }
    }
}
