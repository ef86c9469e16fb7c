namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Test of one mail property against the keywords.
    /// </summary>
    public interface IWorkflowExpression
    {
        IExpressionProperty MailProperty { get; }

        string Keywords { get; }

        RuleMatchType KeywordMatchType { get; }
    }
}
