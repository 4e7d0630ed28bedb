/*
 * Checks language versions of one page: a manager built for "de" reads the English fields until it
 * saves its own version. That version then carries its own status and its own controls. Deleting
 * it leaves only the original key, and the provider then returns null for it.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataLanguageTests
	{
		[Fact]
		public void LanguageVersionsAreAddedReadAndDeleted()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("lang"), Guid.Empty);
			page.MenuName = "Hello";
			manager.SavePage(page);

			manager = As("alice", "de");
			ICmsPage german = (ICmsPage)manager.GetPage(page.ID);
			// Before its first save the German page falls back to the English MenuName.
			Assert.False(german.HasCurrentLanguageVersion);
			Assert.Equal("Hello", german.MenuName);
			german.MenuName = "Hallo";
			manager.SavePage(german);
			german = (ICmsPage)manager.GetPage(page.ID);
			Assert.True(german.HasCurrentLanguageVersion);
			// The new language version starts as New even though the English page already exists.
			Assert.Equal(PageStatus.New, german.Status);
			IStagedPage staged = german.Staged.CheckOut();
			staged.AddControl("Main", typeof(Label), "label");
			staged.CheckIn();

			Assert.Equal(new[] { 7, 127 }, german.LanguageVersions.Keys.OrderBy(k => k));
			Assert.Equal("Hallo", manager.Provider.GetPageLanguageVersion(page.ID, 7).MenuName);
			Assert.Single(((ICmsPage)manager.GetPage(page.ID)).Controls);
			manager = As("alice");
			ICmsPage english = (ICmsPage)manager.GetPage(page.ID);
			Assert.Equal(127, english.LangID);
			Assert.Equal("Hello", english.MenuName);
			// The control checked in under "de" is not seen by the English page.
			Assert.Empty(english.Controls);

			english.DeleteLanguageVersion(english.LanguageVersions[7]);
			Assert.Equal(new[] { 127 }, ((ICmsPage)manager.GetPage(page.ID)).LanguageVersions.Keys);
			Assert.Null(manager.Provider.GetPageLanguageVersion(page.ID, 7));
		}
	}
}
