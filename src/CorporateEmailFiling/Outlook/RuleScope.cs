namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Mail that a rule is matched against.
    /// </summary>
    public enum RuleScope
    {
        All
    }
}
