using CorporateEmailFiling.Outlook;

namespace CorporateEmailFiling.OutlookRules.Model
{
    public class MatchedRule : IMatchedRule
    {
        public string SavePath { get; set; }

        public string UrlToSearch { get; set; }

        public string SaveWebAppPath { get; set; }

        public string RuleName { get; set; }

        public string TrackingTag { get; set; }
    }
}
