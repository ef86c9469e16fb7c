using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CorporateEmailFiling.Outlook;
using CorporateEmailFiling.OutlookRules;
using CorporateEmailFiling.OutlookRules.Model;
using CorporateEmailFiling.OutlookRules.Workflow;
using CorporateEmailFiling.Utilities;
using Xunit;

namespace CorporateEmailFiling.Tests
{
    public class EmailFilingUtilitiesTests
    {
        /// <summary>The example's rules file: Invoices (keyword), Matters (regex, inserts tags) and Archive (disabled).</summary>
        internal static readonly string RulesFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CorporateRules.xml");

        [Fact]
        public void GetCorporateFilingRules_FromLocalFile_ReadsEveryField()
        {
            IWorkflowRules rules = EmailFilingUtilities.GetCorporateFilingRules(RulesFile);

            Assert.Equal(new[] { "Invoices", "Matters", "Archive" }, rules.Rules.Select(r => r.Name));
            CorporateWorkflowRule matters = (CorporateWorkflowRule)rules.Rules[1];
            Assert.True(matters.RuleEnabled);
            Assert.True(matters.AllowInsertingTag);
            Assert.Equal("All", matters.Scope);
            Assert.Equal("/sites/corp/Matters/<1>/<1>_<2>", matters.SavePath);
            Assert.Equal("https://corp.example.com", matters.SaveWebAppPath);
            WorkflowExpression expression = (WorkflowExpression)Assert.Single(matters.Expressions);
            Assert.Equal(RuleMatchType.Regex, expression.KeywordMatchType);
            Assert.Equal(@"(?<1>\d{3})_(?<2>\w+)", expression.Keywords);
            // Assert.Equal on a new instance passes only if ExpressionProperty compares by value.
            Assert.Equal(new ExpressionProperty("Subject", "Subject"), expression.MailProperty);
            Assert.Equal("Subject", expression.MailProperty.DisplayName);
            Assert.False(expression.CaseSensitive);

            Assert.False(rules.Rules[2].RuleEnabled);
            Assert.False(rules.Rules[2].AllowInsertingTag);
            Assert.True(((WorkflowExpression)rules.Rules[2].Expressions[0]).CaseSensitive);
            Assert.Equal(RuleMatchType.Contains, rules.Rules[2].Expressions[0].KeywordMatchType);
        }

        [Fact]
        public void GetCorporateFilingRules_EmptyPathOrFile_ReturnsNull()
        {
            // GetTempFileName creates a zero-byte file, so this checks a file that exists but is
            // empty.
            string emptyFile = Path.GetTempFileName();

            Assert.Null(EmailFilingUtilities.GetCorporateFilingRules(string.Empty));
            Assert.Null(EmailFilingUtilities.GetCorporateFilingRules(emptyFile));
        }

        [Fact]
        public void DeserializeWorkflowRules_MissingElements_TakeDefaults()
        {
            // Missing elements give defaults, not nulls: enabled, no tag inserting, Contains and
            // empty strings.
            IWorkflowRules rules = new CorporateWorkflowRules().DeserializeWorkflowRules(
                "<CorporateWorkflowRules><CorporateWorkflowRule><WorkflowExpression /></CorporateWorkflowRule></CorporateWorkflowRules>");

            IWorkflowRule rule = Assert.Single(rules.Rules);
            Assert.True(rule.RuleEnabled);
            Assert.False(rule.AllowInsertingTag);
            Assert.Equal(string.Empty, rule.SavePath);
            IWorkflowExpression expression = Assert.Single(rule.Expressions);
            Assert.Equal(RuleMatchType.Contains, expression.KeywordMatchType);
            Assert.Equal(string.Empty, expression.Keywords);
            Assert.Equal(string.Empty, expression.MailProperty.PropertyName);
        }

        [Fact]
        public void GetCorporateFilingRules_FromSharePointUrl_LoadsThroughTheSiteAndCaches()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(folder, "Shared Documents"));
            File.Copy(RulesFile, Path.Combine(folder, "Shared Documents", "CorporateRules.xml"));
            // Port 0 lets the system pick a free port, which is released so the server can listen
            // on it.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string site = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/sites/corp";
            freePort.Stop();
            // %20 stands for the space in Shared Documents; the server decodes it through
            // Uri.LocalPath.
            string url = site + "/Shared%20Documents/CorporateRules.xml";

            HttpListener server = SharePointServer.Program.Start(folder, site);
            try
            {
                // The stub's contextinfo answer has no trailing slash, and neither has site.
                Assert.Equal(site, EmailFilingUtilities.GetWebUrlFromUrl(url));
                // Rules are compared as text from Describe, since the two loads give different
                // objects.
                Assert.Equal(Describe(EmailFilingUtilities.GetCorporateFilingRules(RulesFile)), Describe(EmailFilingUtilities.GetCorporateFilingRules(url)));
                // A missing file on the site throws, unlike an empty local file, which gives null.
                Assert.Throws<WebException>(() => EmailFilingUtilities.GetCorporateFilingRules(site + "/Shared%20Documents/Missing.xml"));
            }
            finally
            {
                server.Stop();
            }

            // The server is gone: the rules now come from the cache.
            Assert.Equal(Describe(EmailFilingUtilities.GetCorporateFilingRules(RulesFile)), Describe(EmailFilingUtilities.GetCorporateFilingRules(url)));
        }

        /// <summary>
        /// Scope, AllowInsertingTag, CaseSensitive and MailProperty are left out, so the SharePoint
        /// load is not checked for them.
        /// </summary>
        private static string Describe(IWorkflowRules rules)
        {
            return string.Join("\n", rules.Rules.Select(r => string.Join("|", r.Name, r.RuleEnabled, r.SavePath, r.SaveWebAppPath,
                string.Join(",", r.Expressions.Select(e => e.KeywordMatchType + ":" + e.Keywords)))));
        }
    }
}
