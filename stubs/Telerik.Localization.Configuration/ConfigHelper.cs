// Stand-in for the Telerik.Localization library: its web.config section "telerik/localization", e.g.
// <localization persistenceMode="QueryString" defaultCulture="en" autoSetClientLanguage="false"
//   allowSpecificCultures="false"><cultures><add culture="de" key="de"/></cultures></localization>.
// Without the section localization is off.
using System.Configuration;

namespace Telerik.Localization.Configuration
{
	/// <summary>
	/// The localization section, with its defaults when web.config has none.
	/// </summary>
	public static class ConfigHelper
	{
		private static readonly SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/localization") ?? new SectionHandler();

		public static SectionHandler Handler
		{
			get { return handler; }
		}
	}

	public class SectionHandler : ConfigurationSection
	{
		[ConfigurationProperty("persistenceMode", DefaultValue = PersistenceMode.None)]
		public PersistenceMode PersistenceMode
		{
			get { return (PersistenceMode)this["persistenceMode"]; }
		}

		/// <summary>
		/// The site's default culture; empty means the invariant culture.
		/// </summary>
		[ConfigurationProperty("defaultCulture", DefaultValue = "")]
		public string DefaultCulture
		{
			get { return (string)this["defaultCulture"]; }
		}

		/// <summary>
		/// Whether a request without a language takes the browser's.
		/// </summary>
		[ConfigurationProperty("autoSetClientLanguage", DefaultValue = false)]
		public bool AutoSetClientLanguage
		{
			get { return (bool)this["autoSetClientLanguage"]; }
		}

		/// <summary>
		/// Whether specific cultures (e.g. "en-US") are used as they are, not as their neutral parent.
		/// </summary>
		[ConfigurationProperty("allowSpecificCultures", DefaultValue = false)]
		public bool AllowSpecificCultures
		{
			get { return (bool)this["allowSpecificCultures"]; }
		}

		[ConfigurationProperty("cultures")]
		public CultureElementCollection Cultures
		{
			get { return (CultureElementCollection)this["cultures"]; }
		}
	}

	public class CultureElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new CultureElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((CultureElement)element).Culture;
		}
	}

	/// <summary>
	/// A culture the site offers, with the key that stands for it in URLs (domain, subdomain).
	/// </summary>
	public class CultureElement : ConfigurationElement
	{
		[ConfigurationProperty("culture", IsRequired = true, IsKey = true)]
		public string Culture
		{
			get { return (string)this["culture"]; }
		}

		[ConfigurationProperty("key", DefaultValue = "")]
		public string Key
		{
			get { return (string)this["key"]; }
		}
	}
}
