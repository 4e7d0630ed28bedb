/*
 * Legacy regex URL rewriter loaded from the telerik/urlrewrites configuration section. Create
 * turns each rule element into a replacement string paired with a compiled regex. The static
 * GetRewritedURL lazily loads that section once and applies the first matching rule to a URL.
 * Rules are tried in document order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Xml;

namespace Telerik.Cms.Web.OldUrlRewriting
{
    [Obsolete]
    public class AdvancedUrlRewriter : IConfigurationSectionHandler
    {
        /// <summary>
        /// Filled by Create; GetSubstitution relies on Create having run.
        /// </summary>
        private List<RewriteRule> rules;
        #region Static Members
        private static AdvancedUrlRewriter rewriter;
        private static readonly object statlock = new object();
        #endregion

        public AdvancedUrlRewriter()
        {
        }

        /// <summary>
        /// Regex.Replace rewrites every match of the winning rule's pattern in the URL, not only
        /// the first. With no match the URL comes back as given and found is false.
        /// </summary>
        public string GetSubstitution(string url, out bool found)
        {
            foreach (RewriteRule rule in rules)
            {
                System.Text.RegularExpressions.Match m = rule.RegEx.Match(url);
                if (m.Success)
                {
                    found = true;
                    return rule.RegEx.Replace(url, rule.Replacement);
                }
            }

            found = false;
            return url;
        }

        public static string GetRewritedURL(string url, out bool changed)
        {
            return Rewriter.GetSubstitution(url, out changed);
        }

        /// <summary>
        /// Double-checked lazy load: the section is read under the lock only while the cached
        /// instance is null, and that instance is then reused for every call.
        /// </summary>
        private static AdvancedUrlRewriter Rewriter
        {
            get
            {
                if (rewriter == null)
                {
                    lock (statlock)
                    {
                        if (rewriter == null)
                        {
                            rewriter = (AdvancedUrlRewriter)ConfigurationManager.GetSection("telerik/urlrewrites");
                            if (rewriter == null)
                            {
                                throw new ApplicationException("The configuration section 'telerik/urlrewrites' is missing in the web.config");
                            }
                        }
                    }
                }

                return rewriter;
            }
        }

        #region IConfigurationSectionHandler Members

        public object Create(object parent, object configContext, XmlNode section)
        {
            RegexOptions regOptions = RegexOptions.Compiled;

            // Optional attribute that must parse as a boolean ("true" or "false", case ignored),
            // or configuration fails. Without it, matching is case-sensitive.
            string matchOption = section.Attributes["ignoreCase"] != null ? section.Attributes["ignoreCase"].Value : null;
            if (matchOption != null)
            {
                bool IgnoreCase = false;
                if (!bool.TryParse(matchOption, out IgnoreCase))
                {
                    throw new ConfigurationErrorsException("Value must be boolean: ignoreCase");
                }

                if (IgnoreCase)
                {
                    regOptions |= RegexOptions.IgnoreCase;
                }
            }

            this.rules = new List<RewriteRule>();

            // Each rule element needs both a url and a rewrite child with text. A missing one
            // makes SelectSingleNode return null, and the Value access then throws.
            XmlNodeList rulelist = section.SelectNodes("rule");

            foreach (XmlNode node in rulelist)
            {
                // A "~/" target starts at the application path, as in the current rewriter.
                string rewrite = node.SelectSingleNode("rewrite/text()").Value;
                if (rewrite.StartsWith("~/"))
                    rewrite = Telerik.Web.UrlPath.ResolveUrl(rewrite);
                // The url text is the pattern and the rewrite text is the replacement, so $1-style
                // group references in the replacement are expanded.
                this.rules.Add(new RewriteRule(rewrite,
                    new Regex(node.SelectSingleNode("url/text()").Value, regOptions)));
            }

            return this;
        }

        #endregion

        /// <summary>
        /// Defines url rewrite rule.
        /// </summary>
        private class RewriteRule
        {
            private string replacement;
            private Regex regEx;

            public RewriteRule(string replacement, Regex regEx)
            {
                this.replacement = replacement;
                this.regEx = regEx;
            }

            public string Replacement
            {
                get { return replacement; }
            }

            public Regex RegEx
            {
                get { return regEx; }
            }
        }
    }
}
