using CorporateEmailFiling.Outlook;

namespace CorporateEmailFiling.Example
{
    /// <summary>
    /// Mail item as the Outlook add-in hands it in: the rule set writes Location and WebAppUrl on it.
    /// </summary>
    public class MailItem : IMailItem, IWorkflowRuleItem
    {
        public string To { get; set; } = string.Empty;
        public string ToSMTPAddresses { get; set; } = string.Empty;
        public string From { get; set; } = string.Empty;
        public string FromSMTPAddresses { get; set; } = string.Empty;
        public string CC { get; set; } = string.Empty;
        public string CCSMTPAddresses { get; set; } = string.Empty;
        public string BCC { get; set; } = string.Empty;
        public string BCCSMTPAddresses { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public string Location { get; set; }
        public string WebAppUrl { get; set; }
    }
}
