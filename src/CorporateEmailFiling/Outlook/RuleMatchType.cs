namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// How an expression's keywords are matched.
    /// </summary>
    public enum RuleMatchType
    {
        Contains,
        Regex
    }
}
