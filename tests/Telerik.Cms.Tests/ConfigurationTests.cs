/*
 * Checks the cms configuration section. Load writes a temporary config file that declares the
 * section under telerik, opens it as a mapped exe configuration and returns the parsed section.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using Telerik.Cms.Configuration;
using Xunit;

namespace Telerik.Cms.Tests
{
	public class ConfigurationTests
	{
		static SectionHandler Load(string cms)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><configSections><sectionGroup name=\"telerik\">"
				+ "<section name=\"cms\" type=\"Telerik.Cms.Configuration.SectionHandler, Telerik.Cms\"/></sectionGroup></configSections>"
				+ "<telerik>" + cms + "</telerik></configuration>");
			try
			{
				var map = new ExeConfigurationFileMap { ExeConfigFilename = path };
				return (SectionHandler)ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection("telerik/cms");
			}
			finally
			{
				// The file is deleted in every case, after GetSection has returned the section.
				File.Delete(path);
			}
		}

		[Fact]
		public void MissingAttributesTakeTheirDefaults()
		{
			// Only defaultProvider is given, so every other value asserted below is the handler's
			// default.
			SectionHandler cms = Load("<cms defaultProvider=\"Store\"/>");
			Assert.Equal("Store", cms.DefaultProvider);
			Assert.Equal(".aspx", cms.PageExtension);
			Assert.Equal(".template.aspx", cms.TemplateExtension);
			Assert.Equal("~/Sitefinity/LicenseFile.xml", cms.LicenseFile);
			Assert.Equal("cmsentrypoint.aspx", cms.PublicEntryPoint);
			Assert.False(cms.Disabled);
			// Navigable is true even though the section has no pages element.
			Assert.True(cms.Pages.DefaultProperties.Navigable);
		}

		[Fact]
		public void ProvidersAndToolboxControlsAreRead()
		{
			SectionHandler cms = Load("<cms defaultProvider=\"Store\" pageExtension=\".html\"><providers>"
				+ "<add name=\"Store\" type=\"Telerik.Cms.Data.DefaultCmsProvider, Telerik.Cms\" dataFile=\"~/App_Data/Cms.xml\"/></providers>"
				+ "<toolboxControls><add name=\"Label\" section=\"Most popular\" type=\"System.Web.UI.WebControls.Label, System.Web\"/>"
				+ "<add name=\"My UC\" url=\"~/UserControls/My.ascx\" overrideToolboxItem=\"false\"/></toolboxControls></cms>");
			Assert.Equal(".html", cms.PageExtension);
			ProviderSettings store = cms.Providers["Store"];
			// Attributes that a provider entry adds beyond name and type, such as dataFile, land
			// in its Parameters.
			Assert.Equal("~/App_Data/Cms.xml", store.Parameters["dataFile"]);
			var items = cms.ToolboxControls.Cast<ToolboxControlElement>().ToList();
			Assert.Equal(new[] { "Label", "My UC" }, items.Select(i => i.Name));
			Assert.Equal("Most popular", items[0].Section);
			// The second item has no section attribute and reads as General; the first keeps the
			// section it was given.
			Assert.Equal("General", items[1].Section);
			Assert.Equal("~/UserControls/My.ascx", items[1].Url);
			Assert.False(items[1].OverrideToolboxItem);
		}
	}
}
