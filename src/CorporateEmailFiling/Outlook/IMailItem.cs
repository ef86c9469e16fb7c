namespace CorporateEmailFiling.Outlook
{
    /// <summary>
    /// Mail item handed in by the Outlook add-in.
    /// </summary>
    public interface IMailItem
    {
        string To { get; }

        string ToSMTPAddresses { get; }

        string From { get; }

        string FromSMTPAddresses { get; }

        string CC { get; }

        string CCSMTPAddresses { get; }

        string BCC { get; }

        string BCCSMTPAddresses { get; }

        string Subject { get; }

        string Body { get; }
    }
}
