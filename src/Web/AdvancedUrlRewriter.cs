/*
 * Rewrites URLs with regular-expression rules read from the telerik/urlrewrites configuration
 * section. The configuration system calls Create, which reads the optional ignoreCase flag and
 * then builds one RewriteRule for each rule element, in document order. Rewriter loads that
 * section once and keeps the handler instance. GetRewritedURL and GetSubstitution try the rules in
 * order, apply the first one that matches, and otherwise return the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using Telerik.Cms;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Configuration;
using Telerik.Security;
using Telerik.Web.Caching;
using System.Web.UI.Design;
using Telerik.Web;

namespace Telerik.Cms.Web
{	
	#region AdvancedUrlRewriter

	/// <summary>
	/// Advanced Rewriter
	/// </summary>
	public class AdvancedUrlRewriter : IConfigurationSectionHandler
	{

		/// <summary>
		/// Guards the one-time load of the shared rewriter instance in Rewriter.
		/// </summary>
		private static readonly object statlock = new object();

		public interface IRewriteRule
		{
			RewriteMode Mode { get; }

			bool IsMatch( string url );

			string Execute( string url );
		}

		public enum RewriteMode
		{
			Rewrite = 0,

			PermanentRedirect = 1,

			TemporaryRedirect = 2
		}

		public class RewriteRule : IRewriteRule
		{

			private RewriteMode mode = RewriteMode.Rewrite;
			/// <summary>
			/// Compiled is always set. The constructor adds IgnoreCase from the owning rewriter, so
			/// Create must set ignoreCase before any rule is built.
			/// </summary>
			private RegexOptions regexOptions = RegexOptions.Compiled;
			private string replacement; // the replacement text
			private string pattern; // original regex pattern
			private Regex regEx; // the actual regex object
			AdvancedUrlRewriter rewriter;

			public RewriteRule( AdvancedUrlRewriter rewriter, string replacement, string pattern )
				: this( rewriter, replacement, pattern, RewriteMode.Rewrite )
			{
			}

			public RewriteRule( AdvancedUrlRewriter rewriter, string replacement, string pattern, RewriteMode mode )
			{
				this.rewriter = rewriter;

				this.replacement = replacement;
				this.pattern = pattern;
				this.mode = mode;

				if ( rewriter.IgnoreCase )
					regexOptions |= RegexOptions.IgnoreCase;
			}

			

			public string Replacement
			{
				get { return replacement; }
			}

			/// <summary>
			/// The regex is built on first use with the options collected in the constructor, then
			/// reused by IsMatch and Execute.
			/// </summary>
			public Regex RegEx
			{
				get
				{
					if ( regEx == null )
					{
						regEx = new Regex( this.pattern, regexOptions );
					}
					return regEx;
				}
			}

			public RewriteMode Mode
			{
				get { return this.mode; }
			}

			/// <summary>
			/// test whether this rule matches the given url.
			/// </summary>
			/// <param name="url"></param>
			/// <returns></returns>
			public virtual bool IsMatch( string url )
			{
				Match m = RegEx.Match( url );
				return m.Success;
			}

			/// <summary>
			/// Replaces every match and supports group references; e.g. pattern /site/old/(.*) with
			/// replacement /site/new/$1 turns /site/old/a.aspx into /site/new/a.aspx.
			/// </summary>
			public virtual string Execute( string url )
			{
				return RegEx.Replace( url, replacement );
			}
		}

		private List<IRewriteRule> rules;
		bool ignoreCase;

		public bool IgnoreCase
		{
			get { return ignoreCase; }
		}

		public AdvancedUrlRewriter()
		{

		}


		/// <summary>
		/// found is false and the url comes back as is when no rule matches.
		/// </summary>
		public string GetSubstitution( string url, out bool found )
		{
			IRewriteRule rule = FindMatch( url );
			if ( rule != null )
			{
				found = true;
				return rule.Execute( url );
			}
			found = false;
			return url;
		}

		public IRewriteRule FindMatch( string url )
		{
			// Rules are checked in configuration order, and the first match wins, so a broad
			// pattern placed early hides later rules.
			foreach ( IRewriteRule rule in rules )
			{
				if ( rule.IsMatch( url ) )
					return rule;
			}
			return null;
		}



		private static AdvancedUrlRewriter rewriter;

		public static string GetRewritedURL(string url, out bool changed)
		{
			return Rewriter.GetSubstitution(url, out changed);
		}

		public static AdvancedUrlRewriter Rewriter
		{
			get
			{
				if ( rewriter == null )
				{
					lock ( statlock )
					{
						if ( rewriter == null )
						{
							// The first GetSection call runs Create on a new handler; a missing
							// section throws rather than leaving a null rewriter.
							rewriter = (AdvancedUrlRewriter)ConfigurationManager.GetSection( "telerik/urlrewrites" );
							if ( rewriter == null )
								throw new ApplicationException( "The configuration section 'telerik/urlrewrites' is missing in the web.config" );
						}
					}
				}
				return rewriter;
			}
		}


		public object Create( object parent, object configContext, XmlNode section )
		{
			string ignoreCaseAttr = section.Attributes["ignoreCase"] != null ? section.Attributes["ignoreCase"].Value : null;
			if ( ignoreCaseAttr != null )
			{
				bool ignoreCase = false;
				// A present but non-boolean value fails configuration loading; an absent attribute
				// leaves case-sensitive matching.
				if ( !Boolean.TryParse( ignoreCaseAttr, out ignoreCase ) )
					throw new ConfigurationErrorsException( "Value must be boolean: ignoreCase" );
				this.ignoreCase = ignoreCase;
			}

			string appPath = System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath;

			// Add trailing /
			if (!appPath.EndsWith("/"))
				appPath += "/";

			rules = new List<IRewriteRule>();

			foreach ( XmlNode node in section.SelectNodes( "rule" ) )
			{
				rules.Add( CreateRule( node, appPath ) );
			}

			return this;
		}

		protected virtual IRewriteRule CreateRule( XmlNode node, string appPath )
		{
			RewriteMode mode = RewriteMode.Rewrite;
			if ( node.Attributes["mode"] != null )
			{
				// The value may be a member name such as PermanentRedirect or its number, and it
				// must match a RewriteMode member exactly.
				mode = (RewriteMode)Enum.Parse( typeof( RewriteMode ), node.Attributes["mode"].Value );
			}

			string url = node.SelectSingleNode( "url/text()" ).Value;
			// Replace swaps every occurrence of "~/", not just the leading one.
			if ( url.StartsWith( "~/" ) )
				url = url.Replace( "~/", appPath );

			string rewrite = node.SelectSingleNode( "rewrite/text()" ).Value;
			if ( rewrite.StartsWith( "~/" ) )
				rewrite = rewrite.Replace( "~/", appPath );


			return new RewriteRule( this, rewrite, url, mode);
		}

	}

	#endregion
}
