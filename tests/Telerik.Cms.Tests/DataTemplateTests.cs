/*
 * Drives template storage through the manager directly, with no web requests. One test creates,
 * duplicates, renames and deletes a template. The other checks that a saved template gives back
 * its controls and lists only the pages set to use it. Both tests run in the shared store
 * collection, so they use the unique-name helper instead of fixed names.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataTemplateTests
	{
		[Fact]
		public void TemplatesAreCreatedDuplicatedFoundAndDeleted()
		{
			CmsManager manager = As("alice");
			string name = Name("tpl");
			IPageTemplate template = manager.CreateTemplate(name);
			template.MasterPage = "Site.master";
			manager.SaveTemplate(template);

			IPageTemplate copy = manager.DuplicateTemplate(manager.GetTemplate(template.ID));
			// A duplicate keeps the source's name, so saving it before the rename clashes with the
			// stored template and throws; after the rename below, it can be saved.
			Assert.Throws<ArgumentException>(() => manager.SaveTemplate(copy));
			copy.Name = "Copy(1) of " + name;
			manager.SaveTemplate(copy);

			Assert.Equal(template.ID, manager.GetTemplate(name).ID);
			copy = manager.GetTemplate(copy.ID);
			Assert.Equal("Site.master", copy.MasterPage);
			Assert.NotEqual(template.ID, copy.ID);
			Assert.Contains(copy.Name, manager.GetTemplates().Cast<IPageTemplate>().Select(t => t.Name));

			copy.Name = "Renamed " + name;
			manager.SaveTemplate(copy);
			// Renaming frees the old name: a lookup by it finds nothing, while the source template
			// can still be found by its own name.
			Assert.Null(manager.GetTemplate("Copy(1) of " + name));
			manager.DeleteTemplate(copy.ID);
			Assert.Null(manager.GetTemplate(copy.ID));
			Assert.DoesNotContain(copy.ID, manager.GetTemplates().Cast<IPageTemplate>().Select(t => t.ID));
			Assert.NotNull(manager.GetTemplate(name));
		}

		[Fact]
		public void TemplateKeepsItsControlsAndKnowsThePagesUsingIt()
		{
			CmsManager manager = As("alice");
			IPageTemplate template = manager.CreateTemplate(Name("tpl"));
			template.MasterPage = "Site.master";
			template.Staged.AddControl("Header", new Label { ID = "logo", Text = "Logo" });
			manager.SaveTemplate(template);

			template = manager.GetTemplate(template.ID);
			Assert.Equal("Logo", ((Label)template.Controls.Single().LoadControl()).Text);
			ICmsPage page = NewPage(manager, Name("uses"), Guid.Empty);
			// A second page that never gets the template shows that the template's page list holds
			// only the page checked in with it.
			NewPage(manager, Name("other"), Guid.Empty);
			IStagedPage staged = page.Staged.CheckOut();
			staged.SetTemplate(template.ID, string.Empty);
			staged.CheckIn();
			Assert.Equal(new[] { page.ID }, template.Pages.Cast<IPage>().Select(p => p.ID));
		}
	}
}
