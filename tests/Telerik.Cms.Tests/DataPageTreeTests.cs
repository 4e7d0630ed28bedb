/*
 * Covers the page tree: the root created on demand, sibling ordinals, lookups by name, moves
 * between parents, copying a subtree, deleting with children and storing the home page. Each test
 * builds its own pages in the shared store. The first test swaps the whole store out with Export
 * and Import and restores it in a finally block, so the other tests keep their data.
 */
using System;
using System.Data;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataPageTreeTests
	{
		[Fact]
		public void RootIsCreatedOnFirstUseAndHoldsTheTopLevelPages()
		{
			CmsManager manager = As("alice");
			// The snapshot is restored in finally; importing an empty DataSet leaves no root, as
			// the next assert shows.
			DataSet saved = manager.Provider.Export();
			try
			{
				manager.Provider.Import(new DataSet());
				// The provider returns null, but the manager's GetRootPage creates the root, and a
				// second call returns the same one.
				Assert.Null(manager.Provider.GetRootPage());
				IRootPage root = manager.GetRootPage();
				Assert.Equal(root.ID, manager.GetRootPage().ID);
				ICmsPage top = NewPage(manager, Name("top"), Guid.Empty);
				Assert.Equal(new[] { top.Name }, Names(manager.GetRootPage().Pages));
				// A top-level page lists under the root yet has no Parent.
				Assert.Null(top.Parent);
			}
			finally
			{
				manager.Provider.Import(saved);
			}
		}

		[Fact]
		public void PagesAreCreatedFoundAndListedInOrdinalOrder()
		{
			CmsManager manager = As("alice");
			ICmsPage parent = NewPage(manager, Name("parent"), Guid.Empty);
			ICmsPage x = NewPage(manager, "x", parent.ID);
			NewPage(manager, "y", parent.ID);
			// CreatePage alone doesn't store the page; it is found only after SavePage.
			ICmsPage first = manager.CreatePage("w", parent.ID);
			Assert.Null(manager.GetPage(first.ID));
			// Saving w at ordinal 0 shifts the others: x 0, y 1 becomes w 0, x 1, y 2.
			first.Ordinal = 0;
			manager.SavePage(first);

			Assert.Equal(new[] { "w", "x", "y" }, Names(manager.GetPages(parent.ID)));
			Assert.Equal(new[] { 0, 1, 2 }, Array.ConvertAll(new System.Collections.ArrayList(parent.Pages).ToArray(), p => ((ICmsPage)p).Ordinal));
			ICmsPage found = (ICmsPage)manager.GetPage(x.ID);
			Assert.Equal(parent.ID, found.Parent.ID);
			Assert.Equal(x.ID, manager.GetChildPageByName(parent.ID, "x").ID);
			// The name lookup is scoped to the given parent, so x isn't found at the top level.
			Assert.Null(manager.GetChildPageByName(Guid.Empty, "x"));

			found.Name = "x2";
			manager.SavePage(found);
			// Renaming frees the old name for lookups.
			Assert.Null(manager.GetChildPageByName(parent.ID, "x"));
			Assert.Equal(x.ID, manager.GetChildPageByName(parent.ID, "x2").ID);
		}

		[Fact]
		public void OrdinalsAndParentsChangeAsTheSiteMapPanelMovesPages()
		{
			CmsManager manager = As("alice");
			ICmsPage a = NewPage(manager, Name("a"), Guid.Empty), b = NewPage(manager, Name("b"), Guid.Empty);
			foreach (string name in new[] { "p", "q", "r" })
				NewPage(manager, name, a.ID);
			NewPage(manager, "s", b.ID);

			ICmsPage r = (ICmsPage)manager.GetChildPageByName(a.ID, "r");
			// Giving r the ordinal of p, 0, inserts it first and shifts the rest: p, q, r becomes
			// r, p, q.
			manager.SetPageOrdinal(r, ((ICmsPage)manager.GetChildPageByName(a.ID, "p")).Ordinal);
			Assert.Equal(new[] { "r", "p", "q" }, Names(manager.GetPages(a.ID)));

			ICmsPage p = (ICmsPage)manager.GetChildPageByName(a.ID, "p");
			// Moving p into b at 0 puts it before s and closes the gap in a: r stays 0, q goes
			// from 2 to 1.
			manager.SetParent(p, (ICmsPage)manager.GetPage(b.ID), 0);
			Assert.Equal(new[] { "p", "s" }, Names(manager.GetPages(b.ID)));
			Assert.Equal(new[] { "r", "q" }, Names(manager.GetPages(a.ID)));
			Assert.Equal(1, ((ICmsPage)manager.GetChildPageByName(a.ID, "q")).Ordinal);
			Assert.Equal(b.ID, ((ICmsPage)manager.GetPage(p.ID)).ParentID);

			// The overload without an ordinal appends p after r and q.
			manager.SetParent(p.ID, a.ID);
			Assert.Equal(new[] { "r", "q", "p" }, Names(manager.GetPages(a.ID)));
		}

		[Fact]
		public void DuplicateCopiesThePageWithItsChildrenAndContent()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("orig"), Guid.Empty);
			ICmsPage child = NewPage(manager, "child", page.ID);
			NewPage(manager, "grandchild", child.ID);
			IStagedPage staged = page.Staged.CheckOut();
			staged.AddControl("Main", typeof(System.Web.UI.WebControls.Label), "label");
			staged.CheckIn();

			page = (ICmsPage)manager.GetPage(page.ID);
			// With true the child and grandchild are copied as well. The copy's ordinal is set to
			// the root's page count, placing it after the existing top-level pages.
			ICmsPage copy = manager.DuplicatePage(page, page.Name + "_copy1", true);
			copy.Ordinal = manager.GetRootPage().Pages.Count;
			copy.MenuName = page.MenuName;
			manager.SavePage(copy);

			copy = (ICmsPage)manager.GetPage(copy.ID);
			Assert.Equal(page.MenuName, copy.MenuName);
			Assert.Equal("label", copy.Controls[0].Name);
			// The copied control gets a new ID, and the original keeps only its own child.
			Assert.NotEqual(page.Controls[0].ID, copy.Controls[0].ID);
			IPage childCopy = manager.GetChildPageByName(copy.ID, "child");
			Assert.NotEqual(child.ID, childCopy.ID);
			Assert.NotNull(manager.GetChildPageByName(childCopy.ID, "grandchild"));
			Assert.Equal(new[] { "child" }, Names(manager.GetPages(page.ID)));
		}

		[Fact]
		public void DeleteRemovesTheChildrenAndClosesTheGap()
		{
			CmsManager manager = As("alice");
			ICmsPage parent = NewPage(manager, Name("del"), Guid.Empty);
			ICmsPage gone = NewPage(manager, "gone", parent.ID);
			ICmsPage below = NewPage(manager, "below", gone.ID);
			NewPage(manager, "kept", parent.ID);

			// Deleting gone also removes below, and kept moves from ordinal 1 to 0.
			manager.DeletePage(gone);
			Assert.Null(manager.GetPage(gone.ID));
			Assert.Null(manager.GetPage(below.ID));
			Assert.Equal(0, ((ICmsPage)manager.GetChildPageByName(parent.ID, "kept")).Ordinal);

			// The ID overload deletes the subtree as well, taking kept with it.
			manager.DeletePage(parent.ID);
			Assert.Null(manager.GetChildPageByName(parent.ID, "kept"));
		}

		[Fact]
		public void HomePageIsKeptInTheHomePageIDVariable()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("home"), Guid.Empty);
			manager.SetHomePage(page.ID);
			// The home page is kept as the page ID string, which a fresh manager reads back.
			Assert.Equal(page.ID.ToString(), new CmsManager().GetVariable(Variables.HomePageID));
		}
	}
}
