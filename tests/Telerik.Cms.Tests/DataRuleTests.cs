/*
 * Checks the rule objects consulted before a change. Sibling names are compared ignoring case, and
 * a move is refused when the target is the page itself or lies under it. The last test drives the
 * all-pages grid query with LIKE and equality conditions, paging, sort direction and the total
 * count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Nolics.ORMapper.Base;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataRuleTests
	{
		[Fact]
		public void SiblingNamesMustDifferIgnoringCase()
		{
			CmsManager manager = As("alice");
			ICmsPage parent = NewPage(manager, Name("names"), Guid.Empty);
			ICmsPage school = NewPage(manager, "School", parent.ID);
			// The name clashes with School in another case; the overload given school.ID passes
			// because the clash is that page itself, and under school the name is free.
			Assert.False(new PageNameConstraint(parent.ID, "school", manager).Eval());
			Assert.True(new PageNameConstraint(parent.ID, "SCHOOL", school.ID).Eval());
			Assert.True(new PageNameConstraint(school.ID, "school", manager).Eval());
		}

		[Fact]
		public void APageCannotMoveUnderItsOwnChild()
		{
			CmsManager manager = As("alice");
			ICmsPage a = NewPage(manager, Name("a"), Guid.Empty);
			ICmsPage b = NewPage(manager, "b", a.ID);
			ICmsPage c = NewPage(manager, "c", b.ID);
			ICmsPage other = NewPage(manager, Name("other"), Guid.Empty);
			// As the site map panel asks: the target first, then the page moved.
			Assert.False(new PageParentConstraint(c.ID, a.ID, manager).Eval());
			// A page can't be its own parent.
			Assert.False(new PageParentConstraint(a.ID, a.ID, manager).Eval());
			Assert.True(new PageParentConstraint(other.ID, a.ID, manager).Eval());
			// Moving c under a, its grandparent, is allowed; this overload takes no manager.
			Assert.True(new PageParentConstraint(a.ID, c.ID).Eval());
		}

		[Fact]
		public void TheAllPagesGridFiltersAndSorts()
		{
			CmsManager manager = As("alice");
			string tag = Name("grid");
			ICmsPage folder = NewPage(manager, Name("folder"), Guid.Empty);
			foreach (string menu in new[] { "Beta 1000", "alpha", "Gamma 100%" })
			{
				// Page names are the lowercased first word, so the asserts read gamma, beta and
				// alpha.
				ICmsPage page = NewPage(manager, menu.Split(' ')[0].ToLower(), folder.ID);
				page.MenuName = tag + menu;
				manager.SavePage(page);
			}
			int total;
			// The per-run tag keeps other tests' pages out of the match.
			var like = new List<CmsQueryCondition> { new CmsQueryCondition("MenuName", QueryCondition.Like, "%" + tag + "%") };
			// Descending by MenuName the order is gamma, beta, alpha; rows 0-1 give gamma and
			// beta, row 2 onward only alpha, and total counts all three.
			var pages = manager.GetPages(0, 2, "MenuName", ListSortDirection.Descending, like, out total).Cast<CmsPageInfo>().ToList();
			Assert.Equal(3, total);
			Assert.Equal(new[] { "gamma", "beta" }, pages.Select(p => p.CmsPage.Name));
			pages = manager.GetPages(2, 2, "MenuName", ListSortDirection.Descending, like, out total).Cast<CmsPageInfo>().ToList();
			Assert.Equal(new[] { "alpha" }, pages.Select(p => p.CmsPage.Name));

			// Single requires that Beta 1000, which also contains 100, not match this pattern.
			like[0].Value = "%100%%";
			Assert.Equal("gamma", manager.GetPages(0, 10, null, ListSortDirection.Ascending, like, out total).Cast<CmsPageInfo>().Single().CmsPage.Name);
			// ConditionOr joins the second condition with OR, so both pages come back, sorted
			// ascending.
			var equal = new List<CmsQueryCondition> { new CmsQueryCondition("MenuName", QueryCondition.Equal, tag + "alpha"),
				new CmsQueryCondition("MenuName", QueryCondition.Equal, tag + "Beta 1000") { ConditionOr = true } };
			pages = manager.GetPages(0, 10, "MenuName", ListSortDirection.Ascending, equal, out total).Cast<CmsPageInfo>().ToList();
			Assert.Equal(new[] { "alpha", "beta" }, pages.Select(p => p.CmsPage.Name));
			equal = new List<CmsQueryCondition> { new CmsQueryCondition("LastModifier", QueryCondition.Equal, "nobody") };
			// With no match the list is empty and total is 0.
			Assert.Empty(manager.GetPages(0, 10, "Name", ListSortDirection.Ascending, equal, out total));
			Assert.Equal(0, total);
		}
	}
}
