// Stand-in for the Telerik.Personalization library: its web.config section "telerik/personalization"
// (attribute dataFile; <dashboardVisibilitySettings><add key="..." visible="false"/></dashboardVisibilitySettings>;
// <panels><add name="..." type="..." templatePath="..."/></panels>, the panels of the settings screen).
using System.Configuration;

namespace Telerik.Personalization.Configuration
{
	/// <summary>
	/// The personalization section, with its defaults when web.config has none.
	/// </summary>
	public static class ConfigHelper
	{
		private static readonly SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/personalization") ?? new SectionHandler();

		public static SectionHandler Handler
		{
			get { return handler; }
		}
	}

	public class SectionHandler : ConfigurationSection
	{
		/// <summary>
		/// The file that keeps users' personalized values.
		/// </summary>
		[ConfigurationProperty("dataFile", DefaultValue = "~/App_Data/Personalization.xml")]
		public string DataFile
		{
			get { return (string)this["dataFile"]; }
		}

		/// <summary>
		/// Whether each dashboard item is shown to a user who has not chosen.
		/// </summary>
		[ConfigurationProperty("dashboardVisibilitySettings")]
		public DashboardVisibilitySettings DashboardVisibilitySettings
		{
			get { return (DashboardVisibilitySettings)this["dashboardVisibilitySettings"]; }
		}

		/// <summary>
		/// The panels of the user's settings screen, in the order listed.
		/// </summary>
		[ConfigurationProperty("panels")]
		public SettingPanelCollection Panels
		{
			get { return (SettingPanelCollection)this["panels"]; }
		}
	}

	[ConfigurationCollection(typeof(SettingPanelElement))]
	public class SettingPanelCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new SettingPanelElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((SettingPanelElement)element).Name;
		}
	}

	/// <summary>
	/// A PersonalizationSettingPanel type and the .ascx of its layout.
	/// </summary>
	public class SettingPanelElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
		}

		[ConfigurationProperty("type", IsRequired = true)]
		public string Type
		{
			get { return (string)this["type"]; }
		}

		[ConfigurationProperty("templatePath")]
		public string TemplatePath
		{
			get { return (string)this["templatePath"]; }
		}
	}

	[ConfigurationCollection(typeof(DashboardVisibilityElement))]
	public class DashboardVisibilitySettings : ConfigurationElementCollection
	{
		/// <summary>
		/// The configured visibility of the item; items not listed are visible.
		/// </summary>
		public bool IsVisible(string key)
		{
			DashboardVisibilityElement element = (DashboardVisibilityElement)this.BaseGet(key);
			return element == null || element.Visible;
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new DashboardVisibilityElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((DashboardVisibilityElement)element).Key;
		}
	}

	public class DashboardVisibilityElement : ConfigurationElement
	{
		[ConfigurationProperty("key", IsRequired = true, IsKey = true)]
		public string Key
		{
			get { return (string)this["key"]; }
		}

		[ConfigurationProperty("visible", DefaultValue = true)]
		public bool Visible
		{
			get { return (bool)this["visible"]; }
		}
	}
}
