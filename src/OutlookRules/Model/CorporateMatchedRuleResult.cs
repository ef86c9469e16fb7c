namespace CorporateEmailFiling.OutlookRules.Model
{
    /// <summary>
    /// Result of matching one regex group of a rule's keywords against a mail item.
    /// </summary>
    public class CorporateMatchedRuleResult
    {
        public bool IsValid { get; set; }

        public string FullKeywordMatchValue { get; set; }

        public string FirstAvailableRegexKeywordMatch { get; set; }

        public string FirstAvailableRegexKeywordMatchValue { get; set; }

        public string FirstAvailableNamedGroupMatch { get; set; }

        public string FirstAvailableNamedGroupMatchValue { get; set; }

        public string FirstAvailableNamedGroupLabel { get; set; }
    }
}
