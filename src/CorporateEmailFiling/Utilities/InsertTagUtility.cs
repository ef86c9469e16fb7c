using CorporateEmailFiling.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CorporateEmailFiling.Utilities
{
    /// <summary>
    /// Matches a folder path against rule save paths and builds a filing tag from the matching
    /// rule's Subject keyword regex.
    /// </summary>
    public static class InsertTagUtility
    {
        /// <summary>
        /// 1. Find rules with setting Allow Inserting Tag = true
        /// 2. For each rule,
        ///     a. Get current rule's save path and keywords
        ///     b. Make a copy and replace path-demarcators present in current rule's save path with unique token.
        ///     c. Split copied save path into path-segments using path-demarcators
        ///     d. Replace token in individual path-segments with "\/"
        ///     e. Find rule's path and selected path segment count is equal.
        ///     f. Create named group to regex mapping for rule's keywords (e.g. create mapping from <1> to [^/]* )
        ///     g. Create a copy of that mapping
        /// 3. If ALL path-segments match after replacing named groups in current rule's save path with corresponding regex from named-group-to-regex map, select the current rule.
        /// 4. Create filing tag from selected rule's keywords
        /// </summary>
        /// <param name="selectedPath">path selected in folder picker</param>
        /// <param name="workflowRules">rules</param>
        /// <param name="filingTag">filing tag created from matching rule's keywords</param>
        /// <param name="matchingRule">rule matching the selected path</param>
        public static bool IsSelectedPathValidForCorporateEmailFiling(string selectedPath, IWorkflowRules workflowRules, out string filingTag, out IWorkflowRule matchingRule)
        {
            filingTag = string.Empty;
            matchingRule = null;

            // Rules are tried in order and the first match wins; only enabled rules that allow tag
            // insertion are considered.
            foreach (IWorkflowRule rule in workflowRules.Rules.Where(r => r.RuleEnabled && r.AllowInsertingTag))
            {
                // A rule with no Subject expression, or with empty keywords on it, is skipped.
                string keywords = rule.Expressions.FirstOrDefault(x => x.MailProperty.PropertyName == "Subject")?.Keywords;

                if (!string.IsNullOrEmpty(keywords))
                {
                    // Empty segments are dropped, so "a//b/" splits to ["a","b"]; only the save
                    // path treats "\/" as an escaped slash that does not split.
                    string[] pathDelimiter = { "/" };
                    string[] savePathSegments = GetSavePathSegments(rule.SavePath, pathDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    string[] selectedPathSegments = selectedPath.Split(pathDelimiter, StringSplitOptions.RemoveEmptyEntries);

                    // Paths of different depth never match.
                    if (savePathSegments.Length == selectedPathSegments.Length)
                    {
                        var namedGroupToRegexMapping = CreateNamedGroupToRegexMappingForRuleKeywords(keywords);
                        if (DoesSelectedPathMatchCurrentRule(savePathSegments, selectedPathSegments, namedGroupToRegexMapping, out Dictionary<string, string> namedGroupToMatchedValueMap))
                        {
                            filingTag = CreateEmailFilingTag(keywords, namedGroupToMatchedValueMap);
                            matchingRule = rule;
                            return true;
                        }
                    }
                }
            }

            // With no match, the tag stays empty and the rule stays null.
            return false;
        }

        /// <summary>
        /// Splits save path using specified <paramref name="pathSegmentDelimiter"/>. 
        /// </summary>
        /// <returns>Array of string split using delimiter after replacing every occurrence of "\/" with unique id.</returns>
        internal static string[] GetSavePathSegments(string savePath, string[] pathSegmentDelimiter, StringSplitOptions stringSplitOptions)
        {
            string uniqueToken = GetUniqueIdentifier(savePath);

            // Example: @"A\/B/<1>" splits to ["A\/B", "<1>"], with the escape kept inside the
            // first segment.
            var segments = savePath.Replace(@"\/", uniqueToken)
                .Split(pathSegmentDelimiter, stringSplitOptions);

            for (int segmentIndex = 0; segmentIndex < segments.Length; segmentIndex++)
            {
                string currentSegment = segments[segmentIndex];

                if (currentSegment.Contains(uniqueToken))
                {
                    //Replace back unique token with "\/" in the savepath segments.
                    segments[segmentIndex] = currentSegment.Replace(uniqueToken, @"\/");
                }
            }

            return segments;
        }

        /// <summary>
        /// For each corresponding pair of path-segments, 
        ///     1. replace named groups present in current rule's save path (e.g. replace <1> with corresponding string from mapping, i.e. (?<1>[^/]*) ; '[^/]*' is regex)
        ///     2. Do matching against selected path segment.
        ///     3. If match is successful map named group to matched value e.g. 1 => 901
        ///     4. If there is no match against any path segment, return false.
        /// </summary>
        /// <param name="savePathSegments">Single rule's save path segments. e.g. 01-Consultancy <Mycustomattr1> <01>_<MattNoSt>_<MattName> <sender> <subject></param>
        /// <param name="selectedPathSegments">Path selected in picker. e.g. 01-Consultancy 901 901_test_test1 <sender> <subject></param>
        /// <param name="namedGroupToRegexMapping">e.g. <key, value> => (<1>, [^/]*) ; "[^/]*" is regex.</param>
        /// <param name="namedGroupToMatchedValueMapping">named group to matched value mapping</param>
        private static bool DoesSelectedPathMatchCurrentRule(string[] savePathSegments, string[] selectedPathSegments, Dictionary<string, string> namedGroupToRegexMapping, out Dictionary<string, string> namedGroupToMatchedValueMapping)
        {
            // The result map starts as a copy of the regex map, so a group still holding its regex
            // at the end was never captured.
            namedGroupToMatchedValueMapping = new Dictionary<string, string>(namedGroupToRegexMapping);

            try
            {
                for (int segmentIndex = 0; segmentIndex < savePathSegments.Length; segmentIndex++)
                {
                    //If saved and selected path segments are same, then skip.
                    if (savePathSegments[segmentIndex].Equals(selectedPathSegments[segmentIndex]))
                    {
                        continue;
                    }

                    //Replace named-group from rule's save path with specific regex related to that named group. 
                    string currentSavePathSegment = ReplaceNamedGroupInSavePathWithCorrespondingRegex(savePathSegments[segmentIndex], namedGroupToMatchedValueMapping);

                    //Do matching for each - named-group-replaced-selected path segment and selected path segment.
                    Match match = Regex.Match(selectedPathSegments[segmentIndex], currentSavePathSegment);

                    // Regex.Match finds the pattern anywhere in the segment, so the matched text
                    // must equal the whole segment.
                    if (!match.Success || match.Value != selectedPathSegments[segmentIndex])
                    {
                        return false;
                    }

                    MapNamedGroupToMatchedValue(namedGroupToRegexMapping, namedGroupToMatchedValueMapping, match);
                }

                /*
                 * If any value in namedGroupToMatchedValueMapping is still one of the regexes
                 * from namedGroupToRegexMapping, the selected path does not match the rule.
                 */
                bool hasUnmatchedNamedGroup = namedGroupToRegexMapping.Values.Intersect(namedGroupToMatchedValueMapping.Values).Any();
                // A captured value that happens to equal any group's regex text is also treated as
                // unmatched.
                if (hasUnmatchedNamedGroup)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // An invalid pattern built from the save path, or any other failure, rejects the
                // rule rather than throwing.
                return false;
            }
        }

        /// <summary>
        /// Maps every named group to corresponding matched value in match.
        /// </summary>
        /// <param name="namedGroupToRegexMapping"></param>
        /// <param name="namedGroupToMatchedValueMapping"></param>
        /// <param name="match"></param>
        private static void MapNamedGroupToMatchedValue(Dictionary<string, string> namedGroupToRegexMapping, IDictionary<string, string> namedGroupToMatchedValueMapping, Match match)
        {
            foreach (string namedGroup in namedGroupToRegexMapping.Keys)
            {
                // A group absent from this segment's pattern yields an empty value and keeps its
                // earlier entry; an empty capture leaves the regex in place, which later rejects
                // the path.
                string matchedValue = match.Groups[namedGroup].Value;

                //If matchedValue is empty or equal to regex in mapping, skip.
                if (!string.IsNullOrEmpty(matchedValue) && namedGroupToRegexMapping[namedGroup] != matchedValue && namedGroupToMatchedValueMapping.ContainsKey(namedGroup))
                {
                    namedGroupToMatchedValueMapping[namedGroup] = matchedValue;
                }
            }
        }

        /// <summary>
        /// Replaces every occurrence of named group in save path segment with its corresponding regex.
        /// </summary>
        /// <param name="savePathSegment"></param>
        /// <param name="namedGroupToRegexMapping">Key has groupname i.e. group, & value is regex. Given named group with angled braces is replaced with regex i.e. <group> with RegexOfGroup.</param>
        private static string ReplaceNamedGroupInSavePathWithCorrespondingRegex(string savePathSegment, Dictionary<string, string> namedGroupToRegexMapping)
        {
            string replacedStr = savePathSegment;

            foreach (string namedGroup in namedGroupToRegexMapping.Keys)
            {
                // Example: "<1>" with 1 → "[^/]*" becomes "(?<1>[^/]*)". Text around the
                // placeholders is not escaped and acts as regex.
                replacedStr = replacedStr
                    .Replace("<" + namedGroup + ">", "(?<" + namedGroup + ">" + namedGroupToRegexMapping[namedGroup] + ")");
            }

            return replacedStr;
        }

        /// <summary>
        /// Create key value mapping for every named group from entered keywords for current rule. i.e. <groupname><regex>
        /// E.g. 
        /// For, regex = (?<1>[^/]*)_(?<2>\d+)
        /// Returns dictionary of { {“1”, “[^/]*”}, {“2”, “\d+”} }.
        /// </summary>
        /// <param name="keywords"></param>
        private static Dictionary<string, string> CreateNamedGroupToRegexMappingForRuleKeywords(string keywords)
        {
            // Matches "(?<name>body)" whose body has no parentheses; the angle brackets are part
            // of groupName.
            Regex eachNamedGroupWithItsRegex = new Regex("\\(\\?(?<groupName><\\w*>)(?<groupRegex>[^()]*)\\)");

            Dictionary<string, string> result = new Dictionary<string, string>();

            string modifiedPattern = keywords;
            // An invalid keywords pattern throws here, and the public caller in this class does
            // not catch it.
            Regex regex = new Regex(keywords);
            // Group "0" is the whole match; the remaining group names set the maximum number of
            // passes.
            IEnumerable<string> groups = regex.GetGroupNames().Reverse().Where(r => !r.Equals("0"));

            foreach (string groupNameFromPath in groups)
            {
                Match match = eachNamedGroupWithItsRegex.Match(modifiedPattern);
                if (!match.Success)
                {
                    break;
                }

                string groupName = match.Groups["groupName"].Value;
                string groupRegex = match.Groups["groupRegex"].Value;

                // Duplicate group names make Add throw.
                result.Add(groupName.Replace("<", "").Replace(">", ""), groupRegex);

                //Replacement should contain unescaped characters, e.g. brackets.
                string replacement = "(?" + groupName + groupRegex + ")";
                // Flattening the innermost group to its bare body lets an enclosing group match on
                // a later pass, e.g. "(?<a>x(?<b>y))" gives b → "y", then "(?<a>xy)" gives a →
                // "xy".
                modifiedPattern = modifiedPattern.Replace(replacement, groupRegex);
            }

            return result;
        }

        /// <summary>
        /// Creates filing tag by replacement occurrences of named group with corresponding value from namedGroupToMatchedValueMapping collection.
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="namedGroupToMatchedValueMapping"></param>
        private static string CreateEmailFilingTag(string keywords, Dictionary<string, string> namedGroupToMatchedValueMapping)
        {
            string tag = keywords;

            foreach (string key in namedGroupToMatchedValueMapping.Keys)
            {
                // The group body ends at the first ")"; matched values act as regex replacement
                // strings, so "$" sequences in them are read as substitutions.
                tag = Regex.Replace(tag, @"\(\?<" + key + @">(?<groupRegex>[^\)]*)\)", namedGroupToMatchedValueMapping[key]);
                // Backslashes are stripped after each replacement, including any in matched
                // values. Example: "(?<1>[^/]*)_(?<2>\d+)" with 1 → "901" and 2 → "42" gives
                // "901_42".
                tag = tag.Replace(@"\", "");
            }

            return tag;
        }

        /// <summary>
        /// Generates unique string that does not occur in path.
        /// </summary>
        /// <param name="path"></param>
        private static string GetUniqueIdentifier(string path)
        {
            // Hex tick count, regenerated until it does not occur in the path; the loop relies on
            // the clock advancing.
            string token = DateTime.Now.Ticks.ToString("x");
            while (path.Contains(token))
            {
                token = DateTime.Now.Ticks.ToString("x");
            }
            return token;
        }
    }
}
