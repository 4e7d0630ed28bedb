/*
 * Maps the "telerik/cms" configuration section onto typed classes. ConfigHelper loads the section
 * once and hands out that one instance; SectionHandler exposes the section's attributes, each with
 * a default used when the attribute is absent, plus the nested providers, toolboxControls, pages
 * and urlMappings elements. The pages element carries default page properties, and urlMappings is
 * a keyed collection of UrlMappingElement entries whose undeclared attributes are kept as
 * free-form parameters instead of being rejected. All values go through the ConfigurationElement
 * indexer, so each key string must match the name in its ConfigurationProperty attribute.
 */
using System;
using System.Configuration;
using System.Web.Configuration;
using System.Collections.Specialized;
using Telerik.Cms.Web;
using Telerik.Security;

namespace Telerik.Cms.Configuration
{
	/// <summary>
	/// Static holder for the section: the lookup runs once, when the type is first used, and every
	/// later read of Handler returns that same object.
	/// </summary>
	public class ConfigHelper
	{
		/// <summary>
		/// GetSection returns null when the section is not declared, so Handler can be null; a
		/// section of another type makes the cast fail inside the type initializer.
		/// </summary>
		private static SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/cms");
		public static SectionHandler Handler
		{
			get
			{
				return handler;
			}
		}
	}

	/// <summary>
	/// One url mapping entry: a required key that identifies it in its collection, a required value
	/// and an optional shared flag that defaults to false.
	/// </summary>
	public class UrlMappingElement : ConfigurationElement
	{
		[ConfigurationProperty("key", DefaultValue = "", IsRequired = true, IsKey = true)]
		public string Key
		{
			get
			{
				return (string)this["key"];
			}
		}

		[ConfigurationProperty("value", DefaultValue = "", IsRequired = true, IsKey = false)]
		public string Value
		{
			get
			{
				return (string)this["value"];
			}
		}

		[ConfigurationProperty("shared", DefaultValue = false, IsRequired = false, IsKey = false)]
		public bool Shared
		{
			get
			{
				return (bool)this["shared"];
			}
		}

		/// <summary>
		/// Returning true marks the attribute as handled, so an attribute not declared on this
		/// element does not fail loading; it is stored by name instead, e.g. foo="1" gives
		/// Parameters["foo"] == "1".
		/// </summary>
		protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
		{
			// Setting through the indexer replaces any earlier value under the same name rather
			// than adding a second one.
			this.Parameters[name] = value;
			return true;
		}

		private NameValueCollection parameters;

		/// <summary>
		/// Created on first access; the second null check under the lock keeps two threads from
		/// each creating a collection and one losing its entries.
		/// </summary>
		public NameValueCollection Parameters
		{
			get
			{
				if (parameters == null)
				{
					lock (this)
					{
						if (parameters == null)
						{
							// The ordinal comparer makes parameter names case-sensitive, so "Foo"
							// and "foo" are separate entries.
							parameters = new NameValueCollection(StringComparer.Ordinal);
						}
					}
				}
				return parameters;
			}
		}

	}

	/// <summary>
	/// Holds the url mapping entries, keyed by each entry's Key, and carries its own type and
	/// customService attributes on the collection element.
	/// </summary>
	public class UrlMappingElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new UrlMappingElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// The key attribute is what identifies an entry when the collection adds, removes or
			// looks up elements.
			return ((UrlMappingElement)element).Key;
		}

		/// <summary>
		/// Declared on the collection element itself; when absent the mapping type is Domain.
		/// </summary>
		[ConfigurationProperty("type", DefaultValue = UrlMappingTypes.Domain, IsRequired = false, IsKey = false)]
		public UrlMappingTypes Type
		{
			get
			{
				return (UrlMappingTypes)base["type"];
			}
			set
			{
				base["type"] = value;
			}
		}

		/// <summary>
		/// Empty by default and returned exactly as written.
		/// </summary>
		[ConfigurationProperty("customService", DefaultValue = "", IsRequired = false)]
		public string CustomService
		{
			get
			{
				return (string)base["customService"];
			}
			set
			{
				base["customService"] = value;
			}
		}


	}

	/// <summary>
	/// Default settings for pages: navigable defaults to true, while requireCaching,
	/// disableViewState and requireSSL default to false.
	/// </summary>
	public class PagePropertiesElement : ConfigurationElement
	{
		[ConfigurationProperty("navigable", DefaultValue = true, IsRequired = false, IsKey = false)]
		public bool Navigable
		{
			get
			{
				return (bool)base["navigable"];
			}
			set
			{
				base["navigable"] = value;
			}
		}

		[ConfigurationProperty("requireCaching", DefaultValue = false, IsRequired = false, IsKey = false)]
		public bool RequireCaching
		{
			get
			{
				return (bool)base["requireCaching"];
			}
			set
			{
				base["requireCaching"] = value;
			}
		}

		[ConfigurationProperty("disableViewState", DefaultValue = false, IsRequired = false, IsKey = false)]
		public bool DisableViewState
		{
			get
			{
				return (bool)base["disableViewState"];
			}
			set
			{
				base["disableViewState"] = value;
			}
		}

		[ConfigurationProperty("requireSSL", DefaultValue = false, IsRequired = false, IsKey = false)]
		public bool RequireSSL
		{
			get
			{
				return (bool)base["requireSSL"];
			}
			set
			{
				base["requireSSL"] = value;
			}
		}

	}

	public class PagesElement : ConfigurationElement
	{
		/// <summary>
		/// When defaultProperties is absent from the file, the configuration system still supplies
		/// an element, holding the defaults above.
		/// </summary>
		[ConfigurationProperty("defaultProperties", IsRequired = false)]
		public PagePropertiesElement DefaultProperties
		{
			get
			{
				return (PagePropertiesElement)base["defaultProperties"];
			}
		}
	}

    /// <summary>
    /// Root of the "telerik/cms" section, as loaded by ConfigHelper.
    /// </summary>
    public class SectionHandler : ConfigurationSection
    {


        public SectionHandler() {}

        [ConfigurationProperty("defaultProvider")]
        [StringValidator]
        public string DefaultProvider
        {
            get
            {
                return (string)base["defaultProvider"];
            }
            set
            {
                base["defaultProvider"] = value;
            }
        }

        /// <summary>
        /// Provider entries are read as standard ProviderSettings, each with a name, a type and any
        /// other attributes as parameters.
        /// </summary>
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)base["providers"];
            }
        }
		
		/// <summary>
		/// Defaults to a single slash.
		/// </summary>
		[ConfigurationProperty("pathSeparator", DefaultValue = "/", IsRequired = false)]
		[StringValidator()]
		public string PathSeparator
		{
			get
			{
				return (string)base["pathSeparator"];
			}
			set
			{
				base["pathSeparator"] = value;
			}
		}

        /// <summary>
        /// Off by default; read through this[] where its neighbours use base[], and both reach the
        /// same indexer here.
        /// </summary>
        [ConfigurationProperty("useStrictLanguageVersions", DefaultValue = false, IsRequired = false)]
        public bool UseStrictLanguageVersions
        {
            get
            {
                return (bool)this["useStrictLanguageVersions"];
            }
            set
            {
                this["useStrictLanguageVersions"] = value;
            }
        }
		
		/// <summary>
		/// Page files default to ".aspx" and templates, below, to ".template.aspx".
		/// </summary>
		[ConfigurationProperty("pageExtension", DefaultValue = ".aspx", IsRequired = false)]
		[StringValidator()]
		public string PageExtension
		{
			get
			{
				return (string)base["pageExtension"];
			}
			set
			{
				base["pageExtension"] = value;
			}
		}
		
		[ConfigurationProperty("templateExtension", DefaultValue = ".template.aspx", IsRequired = false)]
		[StringValidator()]
		public string TemplateExtension
		{
			get
			{
				return (string)base["templateExtension"];
			}
			set
			{
				base["templateExtension"] = value;
			}
		}

		/// <summary>
		/// Empty by default and returned exactly as written.
		/// </summary>
		[ConfigurationProperty("additionalExtensions", DefaultValue = "", IsRequired = false)]
		[StringValidator()]
		public string AdditionalExtensions
		{
			get
			{
				return (string)base["additionalExtensions"];
			}
			set
			{
				base["additionalExtensions"] = value;
			}
		}
		
		/// <summary>
		/// The default lists three extensions separated by commas, returned as one unsplit string.
		/// </summary>
		[ConfigurationProperty("webServicesExtensions", DefaultValue = ".asmx,.svc,.aspx", IsRequired = false)]
		[StringValidator()]
		public string WebServicesExtensions
		{
			get
			{
				return (string)base["webServicesExtensions"];
			}
			set
			{
				base["webServicesExtensions"] = value;
			}
		}
		
		/// <summary>
		/// Extensionless URLs are allowed by default, while handling every extension is off by
		/// default.
		/// </summary>
		[ConfigurationProperty("allowExtensionless", DefaultValue = true, IsRequired = false)]
		public bool AllowExtensionless
		{
			get
			{
				return (bool)base["allowExtensionless"];
			}
			set
			{
				base["allowExtensionless"] = value;
			}
		}
		
		[ConfigurationProperty("handleAllExtensions", DefaultValue = false, IsRequired = false)]
		public bool HandleAllExtensions
		{
			get
			{
				return (bool)base["handleAllExtensions"];
			}
			set
			{
				base["handleAllExtensions"] = value;
			}
		}

        /// <summary>
        /// App-relative path, starting with "~", to the license file.
        /// </summary>
        [ConfigurationProperty("licenseFile", DefaultValue = "~/Sitefinity/LicenseFile.xml", IsRequired = false)]
        [StringValidator()]
        public string LicenseFile
        {
            get
            {
                return (string)base["licenseFile"];
            }
            set
            {
                base["licenseFile"] = value;
            }
        }

		/// <summary>
		/// On by default.
		/// </summary>
		[ConfigurationProperty("redirectToHomePage", DefaultValue = true, IsRequired = false)]
		public bool RedirectToHomePage
		{
			get
			{
				return (bool)base["redirectToHomePage"];
			}
			set
			{
				base["redirectToHomePage"] = value;
			}
		}

		/// <summary>
		/// Defaults to SslRedirection.Both.
		/// </summary>
		[ConfigurationProperty("sslRedirection", DefaultValue = SslRedirection.Both, IsRequired = false)]
		public SslRedirection SslRedirection
		{
			get
			{
				return (SslRedirection)base["sslRedirection"];
			}
			set
			{
				base["sslRedirection"] = value;
			}
		}
		
		/// <summary>
		/// This and the following template settings hold app-relative paths to user control files,
		/// each defaulting to a file under the admin ControlTemplates folder.
		/// </summary>
		[ConfigurationProperty("siteMapPanelTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/SiteMapPanel.ascx")]
		[StringValidator()]
		public string SiteMapPanelTemplate
		{
			get
			{
				return (string)base["siteMapPanelTemplate"];
			}
			set
			{
				base["siteMapPanelTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("allPagesListTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/AllPagesList.ascx")]
		[StringValidator()]
		public string AllPagesListTemplate
		{
			get
			{
				return (string)base["allPagesListTemplate"];
			}
			set
			{
				base["allPagesListTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("pageHistoryTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/PageHistory.ascx")]
		[StringValidator()]
		public string PageHistoryTemplate
		{
			get
			{
				return (string)base["pageHistoryTemplate"];
			}
			set
			{
				base["pageHistoryTemplate"] = value;
			}
		}

		[ConfigurationProperty("pagePropertiesEditTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/PagePropertiesEdit.ascx")]
		[StringValidator()]
		public string PagePropertiesEditTemplate
		{
			get
			{
				return (string)base["pagePropertiesEditTemplate"];
			}
			set
			{
				base["pagePropertiesEditTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("pagePropertiesInsertTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/PagePropertiesInsert.ascx")]
		[StringValidator()]
		public string PagePropertiesInsertTemplate
		{
			get
			{
				return (string)base["pagePropertiesInsertTemplate"];
			}
			set
			{
				base["pagePropertiesInsertTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("pagePropertiesAddLangTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/PagePropertiesAddLang.ascx")]
		[StringValidator()]
		public string PagePropertiesAddLangTemplate
		{
			get
			{
				return (string)base["pagePropertiesAddLangTemplate"];
			}
			set
			{
				base["pagePropertiesAddLangTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("pagePermissionsTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/PagePermissions.ascx")]
		[StringValidator()]
		public string PagePermissionsTemplate
		{
			get
			{
				return (string)base["pagePermissionsTemplate"];
			}
			set
			{
				base["pagePermissionsTemplate"] = value;
			}
		}

		[ConfigurationProperty("pageViewerTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/Pages/PageViewer.ascx")]
		[StringValidator()]
		public string PageViewerTemplate
		{
			get
			{
				return (string)base["pageViewerTemplate"];
			}
			set
			{
				base["pageViewerTemplate"] = value;
			}
		}

		/// <summary>
		/// The template-related controls default to the PageTemplates folder rather than Pages.
		/// </summary>
		[ConfigurationProperty("templateViewerTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplateViewer.ascx")]
		[StringValidator()]
		public string TemplateViewerTemplate
		{
			get
			{
				return (string)base["templateViewerTemplate"];
			}
			set
			{
				base["templateViewerTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("templatePropertiesTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/TemplateProperties.ascx")]
		[StringValidator()]
		public string TemplatePropertiesTemplate
		{
			get
			{
				return (string)base["templatePropertiesTemplate"];
			}
			set
			{
				base["templatePropertiesTemplate"] = value;
			}
		}
		
		[ConfigurationProperty("masterPageUploaderTemplate", DefaultValue = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/MasterPageUploader.ascx")]
		[StringValidator()]
		public string MasterPageUploaderTemplate
		{
			get
			{
				return (string)base["masterPageUploaderTemplate"];
			}
			set
			{
				base["masterPageUploaderTemplate"] = value;
			}
		}

        /// <summary>
        /// Default document name, "default.aspx" unless set.
        /// </summary>
        [ConfigurationProperty("defaultDocument", DefaultValue = "default.aspx", IsRequired = false)]
        [StringValidator()]
        public string DefaultDocument
        {
            get
            {
                return (string)base["defaultDocument"];
            }
            set
            {
                base["defaultDocument"] = value;
            }
        }
		
		[ConfigurationProperty("sitefinityRoot", DefaultValue = "Sitefinity", IsRequired = false)]
		[StringValidator()]
		public string SitefinityRoot
		{
			get
			{
				return (string)base["sitefinityRoot"];
			}
			set
			{
				base["sitefinityRoot"] = value;
			}
		}

        /// <summary>
        /// The public, edit and preview entry points and the login page each default to a bare
        /// .aspx file name, not a path.
        /// </summary>
        [ConfigurationProperty("publicEntryPoint", DefaultValue = "cmsentrypoint.aspx", IsRequired = false)]
        [StringValidator()]
        public string PublicEntryPoint
        {
            get
            {
                return (string)base["publicEntryPoint"];
            }
            set
            {
                base["publicEntryPoint"] = value;
            }
        }
		
		[ConfigurationProperty("editEntryPoint", DefaultValue = "editpage.aspx", IsRequired = false)]
		[StringValidator()]
		public string EditEntryPoint
		{
			get
			{
				return (string)base["editEntryPoint"];
			}
			set
			{
				base["editEntryPoint"] = value;
			}
		}
		
		[ConfigurationProperty("previewEntryPoint", DefaultValue = "previewpage.aspx", IsRequired = false)]
		[StringValidator()]
		public string PreviewEntryPoint
		{
			get
			{
				return (string)base["previewEntryPoint"];
			}
			set
			{
				base["previewEntryPoint"] = value;
			}
		}
		
		[ConfigurationProperty("loginPage", DefaultValue = "login.aspx", IsRequired = false)]
		[StringValidator()]
		public string LoginPage
		{
			get
			{
				return (string)base["loginPage"];
			}
			set
			{
				base["loginPage"] = value;
			}
		}
        
        /// <summary>
        /// Controls offered in the toolbox, read from the toolboxControls child element.
        /// </summary>
        [ConfigurationProperty("toolboxControls")]
        public ToolBoxControlCollection ToolboxControls
        {
            get
            {
				return (ToolBoxControlCollection)base["toolboxControls"];
            }
        }

        /// <summary>
        /// defaultTheme, siteTemplate and projectName declare no default value.
        /// </summary>
        [ConfigurationProperty("defaultTheme")]
        [StringValidator()]
        public string DefaultTheme
        {
            get
            {
                return (string)base["defaultTheme"];
            }
            set
            {
                base["defaultTheme"] = value;
            }
        }

        [ConfigurationProperty("siteTemplate")]
        [StringValidator()]
        public string SiteTemplate
        {
            get
            {
                return (string)base["siteTemplate"];
            }
            set
            {
                base["siteTemplate"] = value;
            }
        }

        [ConfigurationProperty("projectName")]
        [StringValidator()]
        public string ProjectName
        {
            get
            {
                return (string)base["projectName"];
            }
            set
            {
                base["projectName"] = value;
            }
        }

        /// <summary>
        /// The getter treats a missing stored value as disabled: null gives true, otherwise the
        /// stored bool is returned; with the declared default false, an absent attribute reads
        /// false.
        /// </summary>
        [ConfigurationProperty("disabled", DefaultValue = false, IsRequired = false)]
        public bool Disabled
        {
            get
            {
                object value = base["disabled"];
                return value == null || (bool)value;
            }
            set
            {
                base["disabled"] = value;
            }
        }

        /// <summary>
        /// Falls back to Overlay when no value is stored, the same as the declared default.
        /// </summary>
        [ConfigurationProperty("pageEditorUIMode", DefaultValue = EditPageUIMode.Overlay, IsRequired = false)]
        public EditPageUIMode PageEditorUIMode
        {
            get
            {
                object value = base["pageEditorUIMode"];
                return value == null
                    ? EditPageUIMode.Overlay
                    : (EditPageUIMode)value;
            }
            set
            {
                base["pageEditorUIMode"] = value;
            }
        }

		/// <summary>
		/// Child element whose defaultProperties holds the page defaults.
		/// </summary>
		[ConfigurationProperty("pages", IsRequired = false)]
		public PagesElement Pages
		{
			get
			{
				return (PagesElement)base["pages"];
			}
		}
		
		/// <summary>
		/// Url mappings collection; its type and customService attributes sit on the urlMappings
		/// element itself.
		/// </summary>
		[ConfigurationProperty("urlMappings", IsRequired = false)]
		public UrlMappingElementCollection UrlMappings
		{
			get
			{
				return (UrlMappingElementCollection)base["urlMappings"];
			}
		}
    }
}
