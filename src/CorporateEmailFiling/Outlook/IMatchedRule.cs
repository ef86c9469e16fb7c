namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Rule that matched a mail item, and where the item is filed.
    /// </summary>
    public interface IMatchedRule
    {
        string SavePath { get; set; }

        string UrlToSearch { get; set; }

        string SaveWebAppPath { get; }

        string RuleName { get; }

        string TrackingTag { get; }
    }
}
