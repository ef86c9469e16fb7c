namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Item that the rule set writes its result on: the save location and web application url of the matching rule.
    /// </summary>
    public interface IWorkflowRuleItem
    {
        string Location { get; set; }

        string WebAppUrl { get; set; }
    }
}
