namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Mail property that an expression tests: its display name and the name of the mail item's property.
    /// </summary>
    public interface IExpressionProperty
    {
        string DisplayName { get; }

        string PropertyName { get; }
    }
}
