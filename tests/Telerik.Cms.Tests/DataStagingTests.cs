/*
 * Covers the staged-page workflow. Check-out locks the page for its user, and changes stay out of
 * the published page until check-in publishes a new version. Another user's check-out is refused
 * with the holder's name. Undo restores the checked-in content. History can be paged, and a past
 * version can be checked in again or rolled back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Telerik.Cms.Exceptions;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataStagingTests
	{
		[Fact]
		public void CheckInStoresANewVersionAndPublishesIt()
		{
			CmsManager manager = As("alice");
			IPageTemplate template = manager.CreateTemplate(Name("tpl"));
			manager.SaveTemplate(template);
			ICmsPage page = NewPage(manager, Name("staged"), Guid.Empty);
			// A page never checked in has status New.
			Assert.Equal(PageStatus.New, page.Status);

			IStagedPage staged = ((ICmsPage)manager.GetPage(page.ID, true)).Staged.CheckOut();
			Assert.True(staged.Locked);
			Assert.Equal("alice", staged.Modifier);
			staged.SetTemplate(template.ID, "Dark");
			staged.AddControl("Main", typeof(Label), "label");
			// While checked out, the added control isn't visible on the published page.
			Assert.Empty(((ICmsPage)manager.GetPage(page.ID)).Controls);
			staged.CheckIn();

			page = (ICmsPage)new CmsManager().GetPage(page.ID);
			Assert.Equal(PageStatus.Published, page.Status);
			Assert.Equal(template.ID, page.Template.ID);
			Assert.Equal("Dark", page.Theme);
			Assert.Equal("label", page.Controls.Single().Name);
			Assert.False(page.Staged.Locked);
			// The published version is the newest in the history.
			Assert.Equal(page.Version, page.GetAllHistory().Max(v => v.Version));
		}

		[Fact]
		public void ALockHeldByAnotherUserIsRefused()
		{
			ICmsPage page = NewPage(As("alice"), Name("locked"), Guid.Empty);
			page.Staged.CheckOut();

			IStagedPage staged = ((ICmsPage)As("bob").GetPage(page.ID, true)).Staged;
			Assert.True(staged.Locked);
			Assert.Equal("alice", staged.Modifier);
			// The exception carries the lock holder's name.
			Assert.Equal("alice", Assert.Throws<PageLockedException>(() => staged.CheckOut()).LockedBy);

			// The same user named with another case gets through the lock.
			Assert.True(((ICmsPage)As("Alice").GetPage(page.ID, true)).Staged.CheckOut().Locked);
		}

		[Fact]
		public void UndoCheckOutPutsBackTheCheckedInContent()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("undo"), Guid.Empty);
			IStagedPage staged = page.Staged.CheckOut();
			staged.AddControl("Main", typeof(Label), "kept");
			staged.CheckIn();
			staged = ((ICmsPage)manager.GetPage(page.ID, true)).Staged.CheckOut();
			staged.AddControl("Main", typeof(Label), "dropped");
			staged.SetTemplate(Guid.Empty, "Other");

			((ICmsPage)manager.GetPage(page.ID, true)).Staged.UndoCheckOut();
			staged = ((ICmsPage)manager.GetPage(page.ID, true)).Staged;
			Assert.False(staged.Locked);
			Assert.Equal(new[] { "kept" }, staged.Controls.Select(c => c.Name));
			// Theme is back to empty, since only the undone check-out had set one.
			Assert.Equal(string.Empty, staged.Theme);
		}

		[Fact]
		public void HistoryIsPagedAndAVersionIsRestoredOrRolledBackTo()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("history"), Guid.Empty);
			// Each pass checks in one version with its own theme, newest last.
			foreach (string theme in new[] { "one", "two", "three" })
			{
				IStagedPage staged = ((ICmsPage)manager.GetPage(page.ID, true)).Staged.CheckOut();
				staged.SetTemplate(Guid.Empty, theme);
				staged.CheckIn();
			}
			page = (ICmsPage)manager.GetPage(page.ID);
			int total;
			IList<IStagedPage> newest = page.GetHistory(0, 2, out total);
			IList<IStagedPage> rest = page.GetHistory(2, 2, out total);
			Assert.Equal(page.GetAllHistory().Count, total);
			// A history grid that does not page asks for MaximumRows 0, which means all rows.
			Assert.Equal(total, page.GetHistory(0, 0, out total).Count);
			Assert.Equal(new[] { "three", "two" }, newest.Select(v => v.Theme));
			// rest holds every version past the first two, and since it asks for at most two rows,
			// total is at most four here.
			Assert.Equal(total - 2, rest.Count);
			Assert.True(newest[0].Version > newest[1].Version && newest[1].Version > rest[0].Version);
			int two = newest[1].Version;
			Assert.Equal("two", page.GetVersion(two).Theme);

			// Checking version two out and in again publishes it as a new version, so history
			// grows by one and the theme is two.
			page.GetVersion(two).CheckOut().CheckIn();
			page = (ICmsPage)manager.GetPage(page.ID);
			Assert.Equal("two", page.Theme);
			Assert.Equal(total + 1, page.GetAllHistory().Count);

			// Rollback leaves rest[0]'s version number as the highest in history, so no newer
			// version remains, and the staged copy takes its theme too.
			page.GetVersion(rest[0].Version).Rollback();
			page = (ICmsPage)manager.GetPage(page.ID);
			Assert.Equal(rest[0].Theme, page.Theme);
			Assert.Equal(rest[0].Version, page.GetAllHistory().Max(v => v.Version));
			Assert.Equal(rest[0].Theme, page.Staged.Theme);
		}
	}
}
