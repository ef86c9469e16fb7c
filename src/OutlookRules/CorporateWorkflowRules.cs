/*
 * Loads mail-filing rules from XML, turns them into Windows Workflow Foundation rule sets, and
 * finds where a given mail item should be saved. DeserializeWorkflowRules builds
 * CorporateWorkflowRule objects with their expressions, and GetWorkflowRuleset or
 * GetWorkflowRulesetIncludingDisabled converts them into a RuleSet. GetMatchedRuleLocation then
 * runs each rule against the mail item in order. For rules with Regex expressions, each match and
 * capture group becomes a CorporateMatchedRuleResult, and these rewrite the rule's SavePath and a
 * search URL by substituting group values into placeholders. One MatchedRule object is filled in
 * by these helpers and returned for the first rule that matches, or null if none does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Workflow.Activities.Rules;
using System.Xml.Linq;
using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.OutlookRules.Model;
using CorporateEmailFiling.OutlookRules.Workflow;
using CorporateEmailFiling.Utilities;

namespace CorporateEmailFiling.OutlookRules
{
    /// <summary>
    /// Holds the rule list and raises PropertyChanged when the list reference is replaced.
    /// </summary>
    public class CorporateWorkflowRules : IWorkflowRules, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty list so Add works on a freshly constructed instance.
        /// </summary>
        private IList<IWorkflowRule> _rules;
        /// <summary>
        /// The field: target puts the attribute on the compiler-generated delegate field, so
        /// subscribers are left out when the object is binary-serialized.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public CorporateWorkflowRules()
        {
            _rules = new List<IWorkflowRule>();
        }

        [DataMember]
        public IList<IWorkflowRule> Rules
        {
            get { return _rules; }
            // Only assigning a whole new list raises PropertyChanged; adding or removing items
            // through the getter raises nothing.
            set
            {
                _rules = value;
                NotifyPropertyChanged("Rules");
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns a new instance built from the XML and leaves this instance's Rules untouched;
        /// parse errors from XDocument.Parse propagate to the caller.
        /// </summary>
        public IWorkflowRules DeserializeWorkflowRules(string xmlString)
        {
            CorporateWorkflowRules rules = new CorporateWorkflowRules();

            // Descendants searches at any depth, so rule elements nested inside other elements are
            // also picked up, in document order.
            XDocument.Parse(xmlString).Descendants("CorporateWorkflowRule").ToList().ForEach(r =>
            {
                List<IWorkflowExpression> expressions = new List<IWorkflowExpression>();
                // Same depth-agnostic search inside each rule element; a rule with no expression
                // elements gets an empty list.
                r.Descendants("WorkflowExpression").ToList().ForEach(f =>
                {
                    // A missing CaseSensitive gives false because Convert.ToBoolean(null) returns
                    // false. A missing KeywordMatchType defaults to Contains; a present one is
                    // parsed ignoring case and throws for unknown names. A present MailProperty
                    // element must contain DisplayName and PropertyName children, or reading Value
                    // throws.
                    WorkflowExpression expression = new WorkflowExpression()
                    {
                        CaseSensitive = Convert.ToBoolean(f.Element("CaseSensitive")?.Value),
                        KeywordMatchType = f.Element("KeywordMatchType") != null ? (RuleMatchType)Enum.Parse(typeof(RuleMatchType), f.Element("KeywordMatchType").Value, true) : RuleMatchType.Contains,
                        Keywords = f.Element("Keywords") != null ? f.Element("Keywords").Value : string.Empty,
                        MailProperty = f.Element("MailProperty") != null ? new ExpressionProperty(f.Descendants("MailProperty").First().Element("DisplayName").Value, f.Descendants("MailProperty").First().Element("PropertyName").Value) : new ExpressionProperty(string.Empty, string.Empty)
                    };
                    expressions.Add(expression);

                });
                CorporateWorkflowRule rule = CreateAndInitializeCorporateWorkflowRule(expressions, r);
                rules.Rules.Add(rule);
            });

            return rules;
        }

        /// <summary>
        /// A missing RuleEnabled means the rule is enabled, missing text settings become empty
        /// strings, and a missing AllowInsertingTag becomes false.
        /// </summary>
        private static CorporateWorkflowRule CreateAndInitializeCorporateWorkflowRule(List<IWorkflowExpression> expressions, XElement xElement)
        {
            return new CorporateWorkflowRule()
            {
                Expressions = expressions,
                RuleEnabled = xElement.Element("RuleEnabled") != null ? Convert.ToBoolean(xElement.Element("RuleEnabled").Value) : true,
                Name = xElement.Element("Name") != null ? xElement.Element("Name").Value : string.Empty,
                SaveWebAppPath = xElement.Element("SaveWebAppPath") != null ? xElement.Element("SaveWebAppPath").Value : string.Empty,
                SavePath = xElement.Element("SavePath") != null ? xElement.Element("SavePath").Value : string.Empty,
                Scope = xElement.Element("Scope") != null ? xElement.Element("Scope").Value : string.Empty,
                AllowInsertingTag = Convert.ToBoolean(xElement.Element("AllowInsertingTag")?.Value),
            };
        }

        /// <summary>
        /// Includes every rule regardless of RuleEnabled; an exception from any GetWorkflowRule
        /// call propagates to the caller.
        /// </summary>
        public RuleSet GetWorkflowRulesetIncludingDisabled()
        {
            RuleSet rs = new RuleSet("MailRules");
            foreach (IWorkflowRule r in Rules)
            {
                rs.Rules.Add(r.GetWorkflowRule());
            }

            return rs;
        }

        public RuleSet GetWorkflowRuleset()
        {
            RuleSet rs = new RuleSet("MailRules");
            foreach (IWorkflowRule r in Rules)
            {
                // An exception while building one rule is swallowed and that rule is left out, so
                // the remaining rules still load.
                try
                {
                    if (r.RuleEnabled)
                    {
                        rs.Rules.Add(r.GetWorkflowRule());
                    }
                }
                catch
                {

                }

            }

            return rs;
        }

        public string SerializeWorkflowRulesToString(IWorkflowRules rules)
        {
            throw new NotImplementedException("Serializing corporate rules is not yet supported");
        }

        /// <summary>
        /// Tries the rules in rs order and returns the first that matches. A rule that validates
        /// against the mail item's runtime type is executed; one that fails validation can still
        /// match through its Regex expressions alone. The same matchedRule instance is reused on
        /// every pass, so values written while trying a rule that did not match remain when later
        /// rules are tried.
        /// </summary>
        public IMatchedRule GetMatchedRuleLocation(RuleSet rs, IMailItem mailItem, RuleScope scope)
        {
            // Return null if nothing so we can fail gracefully when called

            MatchedRule matchedRule = new MatchedRule();

            // A null RuleSet, a null rule collection or an empty one goes straight to returning
            // null.
            if (rs?.Rules != null && rs.Rules.Any())
            {
                foreach (Rule r in rs.Rules)
                {
                    // Each rule runs in its own one-rule RuleSet, so a rule that fails validation
                    // does not stop the others from running.
                    RuleSet tmpRS = new RuleSet();
                    tmpRS.Rules.Add(r);

                    // Validation binds the rule's expressions to the concrete mail item type.
                    RuleValidation validation = new RuleValidation(mailItem.GetType(), null);
                    tmpRS.Validate(validation);

                    if (validation.Errors.Count == 0)
                    {
                        RuleExecution re = new RuleExecution(validation, mailItem);
                        tmpRS.Execute(re);

                        // After execution the mail item is read back as IWorkflowRuleItem; its
                        // Location and WebAppUrl become the candidate paths, and an empty Location
                        // means this rule gives no destination.
                        matchedRule.SavePath = ((IWorkflowRuleItem)re.ThisObject).Location;
                        matchedRule.SaveWebAppPath = ((IWorkflowRuleItem)re.ThisObject).WebAppUrl;

                        if (!string.IsNullOrEmpty(matchedRule.SavePath))
                        {
                            // Throws if no rule in Rules has this name; with duplicate names the
                            // first one is used.
                            IWorkflowRule workflowRule = Rules.First(rule => rule.Name == r.Name);
                            // A rule with any Regex expression returns only when the regex step
                            // succeeds; otherwise the loop moves on to the next rule.
                            if (workflowRule.Expressions.Any(e => e.KeywordMatchType == RuleMatchType.Regex))
                            {
                                if (GetRegexMatchedRule(mailItem, matchedRule, workflowRule))
                                {
                                    return matchedRule;
                                }
                            }
                            else
                            {
                                // Non-regex rules search at the save path itself and take the
                                // first expression's Keywords as the tag, or null when the rule
                                // has no expressions.
                                matchedRule.UrlToSearch = matchedRule.SavePath;
                                matchedRule.RuleName = workflowRule.Name;
                                matchedRule.TrackingTag = workflowRule.Expressions?.FirstOrDefault()?.Keywords;
                                return matchedRule;
                            }
                        }
                    }
                    else
                    {
                        // Same name lookup; a rule that failed validation counts only if it has a
                        // Regex expression and the regex step succeeds.
                        IWorkflowRule workflowRule = Rules.First(rule => rule.Name == r.Name);
                        if (workflowRule.Expressions.Any(e => e.KeywordMatchType == RuleMatchType.Regex) &&
                            GetRegexMatchedRule(mailItem, matchedRule, workflowRule))
                        {
                            return matchedRule;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when at least one result exists and every result is valid. Valid
        /// results are applied to matchedRule even when another result is invalid, so matchedRule
        /// can be partly updated when false is returned.
        /// </summary>
        private bool GetRegexMatchedRule(IMailItem mailItem, MatchedRule matchedRule, IWorkflowRule regexRule)
        {
            bool retValue = true;
            List<CorporateMatchedRuleResult> corporateMatchedRuleResults = GetRegexMatchResults(regexRule, mailItem);
            if (corporateMatchedRuleResults.Any())
            {
                // Results arrive grouped per expression, each expression's matches last-first.
                // Reversing puts the last expression's results first, the earliest match of each
                // expression before later ones, and later groups of a match before earlier groups.
                // With matches "INV-1" then "INV-2", "INV-1" is handled first and becomes the
                // tracking tag.
                corporateMatchedRuleResults.Reverse();
                corporateMatchedRuleResults.ForEach(corporateMatchedRuleResult =>
                {
                    if (corporateMatchedRuleResult.IsValid)
                    {
                        HandleValidMatch(matchedRule, regexRule, corporateMatchedRuleResult);
                    }
                    else
                    {
                        retValue = false;
                    }
                });
            }
            else
            {
                retValue = false;
            }

            if (retValue)
            {
                // Backslash-escaped parentheses, kept literal during substitution and URL cutting,
                // are unescaped here, so "Docs \(A\)" becomes "Docs (A)". SavePath takes its
                // unescaped form only when it equals the unescaped UrlToSearch, that is, when the
                // URL was not cut short.
                matchedRule.UrlToSearch = matchedRule.UrlToSearch.Replace("\\(", "(").Replace("\\)", ")");
                var savePath = matchedRule.SavePath.Replace("\\(", "(").Replace("\\)", ")");
                if (savePath == matchedRule.UrlToSearch)
                {
                    matchedRule.SavePath = savePath;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Picks one way to put the result into the rule's SavePath. It tries, in order, the full
        /// group text such as "(?&lt;num&gt;\d+)", the placeholder "&lt;num&gt;", the bare group
        /// name, then the whole pattern. For SavePath "/Invoices/&lt;num&gt;" with num = "77", the
        /// first test fails, the second finds "&lt;num&gt;", and SavePath becomes "/Invoices/77".
        /// </summary>
        private static void HandleValidMatch(MatchedRule matchedRule, IWorkflowRule regexRule, CorporateMatchedRuleResult corporateMatchedRuleResult)
        {       
            if (!string.IsNullOrEmpty(corporateMatchedRuleResult.FirstAvailableNamedGroupMatch)
                && regexRule.SavePath.IndexOf(corporateMatchedRuleResult.FirstAvailableNamedGroupMatch, StringComparison.Ordinal) != -1)
            {
                SetSavePathAndUrlToSearchValues(matchedRule, regexRule, corporateMatchedRuleResult.FirstAvailableNamedGroupMatch, corporateMatchedRuleResult.FirstAvailableNamedGroupMatchValue);
            }
            else if (!string.IsNullOrEmpty(corporateMatchedRuleResult.FirstAvailableNamedGroupLabel)
                     && regexRule.SavePath.IndexOf("<" + corporateMatchedRuleResult.FirstAvailableNamedGroupLabel + ">",
                         StringComparison.Ordinal) != -1)
            {
                SetSavePathAndUrlToSearchValues(matchedRule, regexRule, "<" + corporateMatchedRuleResult.FirstAvailableNamedGroupLabel + ">", corporateMatchedRuleResult.FirstAvailableNamedGroupMatchValue);
            }
            else if (!string.IsNullOrEmpty(corporateMatchedRuleResult.FirstAvailableNamedGroupLabel)
                     && !int.TryParse(corporateMatchedRuleResult.FirstAvailableNamedGroupLabel, out _)
                     && regexRule.SavePath.IndexOf(corporateMatchedRuleResult.FirstAvailableNamedGroupLabel,
                         StringComparison.Ordinal) != -1)
            {
                // Reached only for non-numeric labels; unnamed groups have labels such as "1", and
                // replacing those bare would rewrite any matching digits in the path.
                SetSavePathAndUrlToSearchValues(matchedRule, regexRule, corporateMatchedRuleResult.FirstAvailableNamedGroupLabel, corporateMatchedRuleResult.FirstAvailableNamedGroupMatchValue);
            }
            else if (!string.IsNullOrEmpty(corporateMatchedRuleResult.FirstAvailableRegexKeywordMatch)
                     && regexRule.SavePath.IndexOf(corporateMatchedRuleResult.FirstAvailableRegexKeywordMatch,
                         StringComparison.Ordinal) != -1)
            {
                SetSavePathAndUrlToSearchValues(matchedRule, regexRule, corporateMatchedRuleResult.FirstAvailableRegexKeywordMatch, corporateMatchedRuleResult.FirstAvailableRegexKeywordMatchValue);
            }
            else if (string.IsNullOrEmpty(corporateMatchedRuleResult.FirstAvailableNamedGroupLabel)
                      && !string.IsNullOrEmpty(corporateMatchedRuleResult.FirstAvailableRegexKeywordMatchValue))
            {
                // A result with no group label whose pattern is not in the path leaves both values
                // as the rule's SavePath unchanged.
                matchedRule.UrlToSearch = regexRule.SavePath;
                matchedRule.SavePath = regexRule.SavePath;
            }
            else
            {
                // Only fills values still empty, so substitutions made by earlier results survive;
                // note that UrlToSearch falls back to SaveWebAppPath here, not SavePath.
                EnsureUrlToSearchAndSavePathAreSet(matchedRule, regexRule);
            }
            // The first processed result with a full match sets the tag; later results do not
            // overwrite it.
            if (!string.IsNullOrEmpty(corporateMatchedRuleResult.FullKeywordMatchValue) && string.IsNullOrEmpty(matchedRule.TrackingTag))
            {
                matchedRule.TrackingTag = corporateMatchedRuleResult.FullKeywordMatchValue;
            }

            matchedRule.RuleName = regexRule.Name;
            matchedRule.SaveWebAppPath = regexRule.SaveWebAppPath;
        }

        /// <summary>
        /// Leaves any non-empty value in place and copies in the rule's SaveWebAppPath or SavePath
        /// only for empty ones.
        /// </summary>
        private static void EnsureUrlToSearchAndSavePathAreSet(MatchedRule matchedRule, IWorkflowRule regexRule)
        {
            if (string.IsNullOrEmpty(matchedRule.UrlToSearch))
            {
                matchedRule.UrlToSearch = regexRule.SaveWebAppPath;
            }
            if (string.IsNullOrEmpty(matchedRule.SavePath))
            {
                matchedRule.SavePath = regexRule.SavePath;
            }
        }

        /// <summary>
        /// Builds on values already in matchedRule, so substitutions from several results
        /// accumulate; on first use both start from the rule's SavePath. SavePath gets a plain
        /// replace of every occurrence, while UrlToSearch is also cut at the first unresolved
        /// group.
        /// </summary>
        private static void SetSavePathAndUrlToSearchValues(IMatchedRule matchedRule, IWorkflowRule regexRule, string keyToReplace, string replacementString)
        {
            string matchedRuleSavePathValue = string.IsNullOrEmpty(matchedRule.SavePath)
                ? regexRule.SavePath
                : matchedRule.SavePath;
            string valueToSetPath = string.IsNullOrEmpty(matchedRule.UrlToSearch) ? matchedRuleSavePathValue : matchedRule.UrlToSearch;
            matchedRule.UrlToSearch = BuildUrlToSearch(valueToSetPath, keyToReplace, replacementString);
            matchedRule.SavePath = matchedRuleSavePathValue.Replace(keyToReplace, replacementString);
        }

        /// <summary>
        /// Replaces keyToReplace segment by segment and stops at the first segment holding an
        /// unescaped "(", keeping only the text before it. For segments "sites", "Cases",
        /// "(?&lt;id&gt;\d+)", "Docs" the result is "sites/Cases/", so the search URL ends at the
        /// deepest folder whose name is already known.
        /// </summary>
        private static string BuildUrlToSearch(string url, string keyToReplace, string replacementString)
        {
            string[] urlToSearchSegments = InsertTagUtility.GetSavePathSegments(url, new[] { "/" }, StringSplitOptions.None);
            for (int i = 0; i < urlToSearchSegments.Length; i++)
            {
                var item = urlToSearchSegments[i];
                if (item.Contains("("))
                {
                    for (int j = 0; j < item.Length; j++)
                    {
                        if (item[j] != '(') continue;
                        // A backslash before "(" marks a literal parenthesis, so that segment is
                        // not cut.
                        if (j > 0 && item[j - 1] == '\\') continue;
                        urlToSearchSegments[i] = item.Substring(0, j).Replace(keyToReplace, replacementString);
                        return string.Join("/", urlToSearchSegments.Take(i + 1));
                    }
                }
                urlToSearchSegments[i] = item.Replace(keyToReplace, replacementString);
            }
            // No unescaped "(" in any segment: the whole URL is rejoined with every occurrence
            // replaced.
            return string.Join("/", urlToSearchSegments);
        }

        /// <summary>
        /// A null rule gives an empty list, which the caller treats as no match; only Regex-type
        /// expressions are applied, in stored order, all adding into one list.
        /// </summary>
        private List<CorporateMatchedRuleResult> GetRegexMatchResults(IWorkflowRule regexRule, IMailItem mailItem)
        {
            List<CorporateMatchedRuleResult> results = new List<CorporateMatchedRuleResult>();
            if (regexRule == null) return results;
            List<IWorkflowExpression> filteredExpressions = regexRule.Expressions.Where(e => e.KeywordMatchType == RuleMatchType.Regex).ToList();
            if (filteredExpressions.Any())
            {
                foreach (var ex in filteredExpressions)
                {
                    ProcessRegexRules(mailItem, ex, results);
                }
            }

            return results;
        }

        private void ProcessRegexRules(IMailItem mailItem, IWorkflowExpression ex, List<CorporateMatchedRuleResult> results)
        {
            // The mail field is chosen by MailProperty's DisplayName, not its PropertyName.
            string stringToMatch = GetStringToMatch(mailItem, ex.MailProperty);
            // Empty Keywords counts as one valid match carrying empty strings; HandleValidMatch
            // then finds nothing to substitute and falls back to the rule's own paths.
            if (string.IsNullOrEmpty(ex.Keywords))
            {
                CorporateMatchedRuleResult tmpResult = new CorporateMatchedRuleResult()
                {
                    FirstAvailableRegexKeywordMatch = ex.Keywords,
                    FullKeywordMatchValue = ex.Keywords,
                    IsValid = true
                };
                results.Add(tmpResult);
                return;
            }

            // keywords could be a regex
            Regex regularExpression = new Regex(ex.Keywords, RegexOptions.Multiline);
            // Multiline makes ^ and $ match at every line of the field. Matches are listed
            // last-first here, and GetRegexMatchedRule reverses the combined list again.
            var matches = regularExpression.Matches(stringToMatch).Cast<Match>().Reverse().ToList();
            if (matches.Any())
            {
                ProcessMatches(matches, regularExpression, ex, results);
                return;
            }

            // No match adds a single invalid result, which makes the whole regex step fail for
            // this rule.
            var result = new CorporateMatchedRuleResult
            {
                IsValid = false
            };
            results.Add(result);
        }

        /// <summary>
        /// Compares the lowercased DisplayName; "body" and "message body" both read Body, and any
        /// other name leaves the empty string, which only patterns able to match empty text will
        /// match.
        /// </summary>
        private string GetStringToMatch(IMailItem mailItem, IExpressionProperty mailProperty)
        {
            string retValue = string.Empty;
            switch (mailProperty.DisplayName.ToLower())
            {
                case "to":
                    retValue = mailItem.To;
                    break;
                case "tosmtpaddresses":
                    retValue = mailItem.ToSMTPAddresses;
                    break;
                case "from":
                    retValue = mailItem.From;
                    break;
                case "fromsmtpaddresses":
                    retValue = mailItem.FromSMTPAddresses;
                    break;
                case "cc":
                    retValue = mailItem.CC;
                    break;
                case "ccsmtpaddresses":
                    retValue = mailItem.CCSMTPAddresses;
                    break;
                case "bcc":
                    retValue = mailItem.BCC;
                    break;
                case "bccsmtpaddresses":
                    retValue = mailItem.BCCSMTPAddresses;
                    break;
                case "subject":
                    retValue = mailItem.Subject;
                    break;
                case "body":
                    retValue = mailItem.Body;
                    break;
                case "message body":
                    retValue = mailItem.Body;
                    break;
            }

            return retValue;
        }

        private static void ProcessMatches(IEnumerable<Match> matches, Regex regularExpression, IWorkflowExpression ex, List<CorporateMatchedRuleResult> results)
        {
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    var groupings = CreateGroupingsDictionary(regularExpression, match);
                    ProcessGroupings(ex, results, groupings);
                }
                else
                {
                    CorporateMatchedRuleResult corporateMatchedRuleResult = new CorporateMatchedRuleResult
                    {
                        IsValid = false
                    };
                    results.Add(corporateMatchedRuleResult);
                }
            }
        }

        /// <summary>
        /// Keys come from the regex: unnamed groups get their number as text ("0", "1"), named
        /// groups get their name, so "0" holds the whole match.
        /// </summary>
        private static Dictionary<string, Group> CreateGroupingsDictionary(Regex regularExpression, Match match)
        {
            Dictionary<string, Group> retValue = new Dictionary<string, Group>();
            for (int i = 0; i < match.Groups.Count; i++)
            {
                retValue.Add(regularExpression.GroupNameFromNumber(i), match.Groups[i]);
            }

            return retValue;
        }

        /// <summary>
        /// One result per capture group, each holding the pattern, that group's value and the whole
        /// match. "INV-\d+" on "INV-77" yields a single group-0 result with value "INV-77", while
        /// "INV-(?&lt;num&gt;\d+)" yields only the num result, value "77" and full match "INV-77".
        /// </summary>
        private static void ProcessGroupings(IWorkflowExpression ex, List<CorporateMatchedRuleResult> results, Dictionary<string, Group> groupings)
        {
            // Process the full matched string (Group 0)
            string fullKeywordMatchValue = string.Empty;
            if (groupings.TryGetValue("0", out var group))
                fullKeywordMatchValue = group.Value;

            foreach (var gp in groupings)
            {
                CorporateMatchedRuleResult result = new CorporateMatchedRuleResult
                {
                    FirstAvailableRegexKeywordMatch = ex.Keywords,
                    FirstAvailableRegexKeywordMatchValue = gp.Value.Value,
                    FullKeywordMatchValue = fullKeywordMatchValue
                };
                // Every non-zero group, named or numbered, is recorded as a group match.
                if (gp.Key != "0")
                {
                    ProcessNamedGroupMatches(ex, results, result, gp);
                    continue;
                }

                // Only one grouping was found so we can be sure that it must be true. Otherwise, we will get to it when we process the other groupings
                if (groupings.Count == 1)
                {
                    result.IsValid = true;
                    results.Add(result);
                }
            }
        }

        /// <summary>
        /// Marks the result valid and records the group's pattern text, value and name. If the
        /// pattern does not contain "&lt;" plus the name, as with unnamed groups, or the text
        /// search throws, the whole pattern is recorded as the group text.
        /// </summary>
        private static void ProcessNamedGroupMatches(IWorkflowExpression ex, List<CorporateMatchedRuleResult> results, CorporateMatchedRuleResult result, KeyValuePair<string, Group> group)
        {
            try
            {
                result.IsValid = true;
                if (ex.Keywords.IndexOf("<" + group.Key, StringComparison.Ordinal) != -1)
                {
                    if (ex.Keywords.IndexOf("<" + group.Key, StringComparison.Ordinal) == -1)
                    {
                        result.FirstAvailableNamedGroupMatch = group.Key;
                        result.FirstAvailableNamedGroupMatchValue = group.Value.Value;
                        result.FirstAvailableNamedGroupLabel = group.Key;
                    }
                    else
                    {
                        // The recorded text runs from "(?<name" up to and including the next ")",
                        // so "INV-(?<num>\d+)" gives "(?<num>\d+)"; if "(?<name" is absent,
                        // Substring throws and the catch records the whole pattern.
                        int startIndex = result.FirstAvailableRegexKeywordMatch.IndexOf("(?<" + group.Key, StringComparison.Ordinal);
                        string choppedValue = result.FirstAvailableRegexKeywordMatch.Substring(startIndex);
                        result.FirstAvailableNamedGroupMatch = choppedValue.Substring(0, choppedValue.IndexOf(')') + 1);
                        result.FirstAvailableNamedGroupMatchValue = group.Value.Value;
                        result.FirstAvailableNamedGroupLabel = group.Key;
                    }
                }
                else
                {
                    result.FirstAvailableNamedGroupMatch = ex.Keywords;
                    result.FirstAvailableNamedGroupMatchValue = group.Value.Value;
                    result.FirstAvailableNamedGroupLabel = group.Key;
                }
            }
            catch
            {
                result.FirstAvailableNamedGroupMatch = ex.Keywords;
                result.FirstAvailableNamedGroupMatchValue = group.Value.Value;
                result.FirstAvailableNamedGroupLabel = group.Key;
            }

            // Added whether or not the group took part in the match; a group that did not take
            // part carries an empty value.
            results.Add(result);
        }

        /// <summary>
        /// The PropertyChanged event uses the System.ComponentModel handler type, not this nested
        /// delegate.
        /// </summary>
        public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
    }
}
