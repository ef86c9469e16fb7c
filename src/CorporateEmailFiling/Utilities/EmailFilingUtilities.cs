/*
 * Loads the corporate filing rules text from a local file path or an http/https address and
 * deserializes it into workflow rules, returning null when the path or the loaded text is empty.
 * For remote addresses, GetWebUrlFromUrl first asks the server's contextinfo endpoint for the
 * owning web URL. DownloadString then opens an authenticated client context on that web and reads
 * the file. Every loaded text is stored in MemoryCache.Default under "CorporateRules-" plus the
 * path, but only remote addresses are looked up there before loading.
 */
using CorporateEmailFiling.Helper;
using CorporateEmailFiling.Json;
using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.OutlookRules;
using MacroView.DMF.Interop;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Runtime.Caching;

namespace CorporateEmailFiling.Utilities
{
    /// <summary>
    /// All members are static, and the only state they share is the process-wide
    /// MemoryCache.Default.
    /// </summary>
    public class EmailFilingUtilities
    {
        /// <summary>
        /// Returns CorporateFiling rules.
        /// </summary>
        /// <param name="corpRulesFilePath">Path to file from where want to get rules</param>
        public static IWorkflowRules GetCorporateFilingRules(string corpRulesFilePath)
        {
            string corporateRules = string.Empty;

            // Null or empty paths return null before any file or network access.
            if (string.IsNullOrEmpty(corpRulesFilePath))
                return null;

            corporateRules = GetCorporateRules(corpRulesFilePath);
            if (string.IsNullOrEmpty(corporateRules))
                return null;

            CorporateWorkflowRules cwr = new CorporateWorkflowRules();
            return cwr.DeserializeWorkflowRules(corporateRules);
        }

        /// <summary>
        /// Gets Corporate Workflow rules from file specified by <paramref name="corporateRulesFilePath"/>
        /// </summary>
        /// <param name="corporateRulesFilePath">Path to file from where want to get rules</param>
        /// <returns>Corporate rules serialized as string. </returns>
        private static string GetCorporateRules(string corporateRulesFilePath)
        {
            try
            {
                string corporateRules = string.Empty;
                Uri filePath;
                ObjectCache cache = MemoryCache.Default;
                // Both checks are needed: an absolute file path such as C:\rules.json also parses
                // as an absolute Uri, so only the http:/https: prefix sends it down the remote
                // branch.
                if (Uri.TryCreate(corporateRulesFilePath, UriKind.Absolute, out filePath) &&
                    (corporateRulesFilePath.StartsWith("http:") || corporateRulesFilePath.StartsWith("https:")))
                {   //Url is valid and remote.
                    corporateRulesFilePath = Uri.UnescapeDataString(corporateRulesFilePath.ToLower().Trim());

                    // A remote hit skips the download entirely, and with infinite expiration a
                    // changed remote file is not reloaded while the entry stays cached.
                    if (cache.Contains(string.Format("CorporateRules-{0}", corporateRulesFilePath)))
                    {
                        return (string)cache.Get(string.Format("CorporateRules-{0}", corporateRulesFilePath));
                    }
                    corporateRules = DownloadString(corporateRulesFilePath);
                }
                else
                {
                    corporateRules = System.IO.File.ReadAllText(corporateRulesFilePath);
                }

                CacheItemPolicy policy = new CacheItemPolicy();
                policy.AbsoluteExpiration = ObjectCache.InfiniteAbsoluteExpiration;

                // Add returns false when the key already exists, so the old entry is removed and
                // the new text re-added, leaving the latest content cached.
                if (!cache.Add(string.Format("CorporateRules-{0}", corporateRulesFilePath), corporateRules, policy))
                {
                    cache.Remove(string.Format("CorporateRules-{0}", corporateRulesFilePath));
                    cache.Add(string.Format("CorporateRules-{0}", corporateRulesFilePath), corporateRules, policy);
                }

                return corporateRules;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Downloads string from file specified by <paramref name="corpRulesPath"/>
        /// </summary>
        /// <param name="corpRulesPath">Path to file from where want to download string</param>
        /// <returns>File contents as string. </returns>
        private static string DownloadString(string corpRulesPath)
        {
            string corporateRules = string.Empty;
            string serverRelativeCorpRulesUrl = new Uri(corpRulesPath).LocalPath;
            try
            {
                string siteurl = GetWebUrlFromUrl(corpRulesPath);

                // An empty web URL skips the download and returns an empty string, which the
                // caller turns into a null result.
                if (!string.IsNullOrEmpty(siteurl))
                {
                    using (var ctx = AsyncHelper.RunSync(() => MacroView.DMF.Interop.AuthenticationManager.GetAuthenticatedContextAsync(siteurl)))
                    {
                        Web web = ctx.Web;
                        // The web is loaded before the file request, so an authentication or site
                        // error surfaces here.
                        ctx.ExecuteQuery();

                        Microsoft.SharePoint.Client.File corpRulesFile = web.GetFileByServerRelativeUrl(serverRelativeCorpRulesUrl);
                        ctx.Load(corpRulesFile, f => f.ListItemAllFields);
                        ctx.ExecuteQuery();

                        Stream rulesStream = null;

                        // Hosts containing "sharepoint.com" read through OpenBinaryStream, whose
                        // result Value is only filled after the following ExecuteQuery. Other
                        // hosts use OpenBinaryDirect, which fetches the file immediately.
                        if (siteurl.Contains("sharepoint.com"))
                        {
                            ClientResult<Stream> result = corpRulesFile.OpenBinaryStream();
                            ctx.Load(corpRulesFile);
                            ctx.ExecuteQuery();
                            rulesStream = result.Value;
                        }
                        else
                        {
                            rulesStream = Microsoft.SharePoint.Client.File.OpenBinaryDirect(ctx, Uri.UnescapeDataString(serverRelativeCorpRulesUrl)).Stream;
                        }

                        using (StreamReader sr = new StreamReader(rulesStream))
                        {
                            corporateRules = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return corporateRules;
        }

        /// <summary>
        /// Returns site url from file url specified by <paramref name="corpRulesPath"/>
        /// </summary>
        /// <param name="corpRulesPath">Path of file from where you want to extract site url</param>
        public static string GetWebUrlFromUrl(string corpRulesPath)
        {
            string result = string.Empty;
            try
            {
                string abs = corpRulesPath.Replace(new Uri(corpRulesPath).LocalPath, "");
                mvWebRequest req = new mvWebRequest(corpRulesPath.Substring(0, corpRulesPath.LastIndexOf('/')) + "/_api/contextinfo", abs);
                // The verbose OData format wraps the payload in a "d" object, which is the shape
                // the JSON wrapper on the next lines expects.
                req.Accept = "application/json; odata=verbose";
                req.Method = "POST";
                // The request is a bodiless POST, so content length is set to zero.
                req.ContentLength = 0;

                using (HttpWebResponse httpResponse = req.GetResponse() as HttpWebResponse)
                {
                    if (httpResponse != null)
                    {
                        using (Stream responseStream = httpResponse.GetResponseStream())
                        {
                            if (responseStream != null)
                            {
                                using (StreamReader r = new StreamReader(responseStream))
                                {
                                    // A null response or stream leaves the result empty rather
                                    // than throwing.
                                    result = JsonConvert.DeserializeObject<JsonRequestNonRecursiveWrapper>(r.ReadToEnd()).d.getContextWebInformation.WebFullUrl;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }
    }
}
