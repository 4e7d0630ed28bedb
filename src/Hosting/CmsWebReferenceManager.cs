namespace Telerik.Cms.Hosting
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Web.Configuration;
	using System.Web.UI.Design;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Maps tag prefixes to control namespaces for the designers: "asp", the registrations in the
	/// pages section of web.config, and prefixes registered at design time.
	/// </summary>
	public class CmsWebReferenceManager : WebFormsReferenceManager
	{
		private List<TagNamespaceRegisterEntry> entries = new List<TagNamespaceRegisterEntry>();
		private PagesSection pages;

		public CmsWebReferenceManager()
		{
			this.entries.Add(new TagNamespaceRegisterEntry("asp", typeof(WebControl).Namespace, typeof(WebControl).Assembly.FullName));
			this.pages = WebConfigurationManager.GetSection("system.web/pages") as PagesSection;
			if (this.pages != null)
			{
				foreach (TagPrefixInfo info in this.pages.Controls)
				{
					if (!string.IsNullOrEmpty(info.Namespace))
						this.entries.Add(new TagNamespaceRegisterEntry(info.TagPrefix, info.Namespace, info.Assembly));
				}
			}
		}

		public override ICollection GetRegisterDirectives()
		{
			List<string> directives = new List<string>();
			foreach (TagNamespaceRegisterEntry entry in this.entries)
			{
				string assembly = string.IsNullOrEmpty(entry.AssemblyName) ? string.Empty : " Assembly=\"" + entry.AssemblyName + "\"";
				directives.Add("<%@ Register TagPrefix=\"" + entry.TagPrefix + "\" Namespace=\"" + entry.TagNamespace + "\"" + assembly + " %>");
			}
			return directives;
		}

		/// <summary>
		/// The prefix registered for the namespace and assembly of the type, or null.
		/// </summary>
		public override string GetTagPrefix(Type objectType)
		{
			foreach (TagNamespaceRegisterEntry entry in this.entries)
			{
				if (entry.TagNamespace == objectType.Namespace
					&& (string.IsNullOrEmpty(entry.AssemblyName) || entry.AssemblyName.Split(',')[0].Trim() == objectType.Assembly.GetName().Name))
					return entry.TagPrefix;
			}
			return null;
		}

		public override Type GetType(string tagPrefix, string tagName)
		{
			foreach (TagNamespaceRegisterEntry entry in this.entries)
			{
				if (!string.Equals(entry.TagPrefix, tagPrefix, StringComparison.OrdinalIgnoreCase))
					continue;
				string typeName = entry.TagNamespace + "." + tagName;
				if (!string.IsNullOrEmpty(entry.AssemblyName))
					typeName += ", " + entry.AssemblyName;
				Type type = Type.GetType(typeName, false, true);
				if (type != null)
					return type;
			}
			return null;
		}

		/// <summary>
		/// The source of a user control registered in web.config under the prefix and name, or null.
		/// </summary>
		public override string GetUserControlPath(string tagPrefix, string tagName)
		{
			if (this.pages != null)
			{
				foreach (TagPrefixInfo info in this.pages.Controls)
				{
					if (string.Equals(info.TagPrefix, tagPrefix, StringComparison.OrdinalIgnoreCase)
						&& string.Equals(info.TagName, tagName, StringComparison.OrdinalIgnoreCase))
						return info.Source;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the prefix of the type's namespace, registering a new "cc" prefix if it has none.
		/// </summary>
		public override string RegisterTagPrefix(Type objectType)
		{
			string prefix = this.GetTagPrefix(objectType);
			if (prefix == null)
			{
				prefix = "cc" + this.entries.Count.ToString();
				this.entries.Add(new TagNamespaceRegisterEntry(prefix, objectType.Namespace, objectType.Assembly.FullName));
			}
			return prefix;
		}
	}
}
