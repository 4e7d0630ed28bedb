/*
 * Checks how a page's staged copy holds its controls: added by type, by user-control path and at a
 * given ordinal, moved between containers and removed, then read back through a fresh CmsManager.
 * The second test stores a live Label with its properties and loads it back as a control. It then
 * edits the copy fetched with true and checks that the plain copy keeps the checked-in text. Both
 * classes share the "Store" xUnit collection, so they never run in parallel with the other store
 * tests.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataControlTests
	{
		[Fact]
		public void ControlsAreAddedAtAnOrdinalMovedAndRemoved()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("controls"), Guid.Empty);
			IStagedPage staged = page.Staged.CheckOut();
			staged.AddControl("Main", typeof(Label), "a");
			// Ordinal 0 puts b ahead of a, so Main now reads b, a.
			staged.AddControl("Main", typeof(Literal), 0, "b");
			staged.AddControl("Side", "~/Controls/Box.ascx", "c");
			ICmsWebControl box = staged.Controls.Single(c => c.Name == "c");
			Assert.True(box.IsAscx);
			// Moving c into Main at ordinal 1 gives b, c, a, and removing b leaves c, a, which the
			// read-back expects with ordinals 0 and 1.
			staged.MoveControl(box.ID, "Main", 1);
			staged.RemoveControl(staged.Controls.Single(c => c.Name == "b").ID);

			staged = ((ICmsPage)new CmsManager().GetPage(page.ID, true)).Staged;
			Assert.Equal(new[] { "c", "a" }, staged.Controls.Where(c => c.ContainerID == "Main").OrderBy(c => c.Ordinal).Select(c => c.Name));
			Assert.Equal(new[] { 0, 1 }, staged.Controls.Select(c => c.Ordinal).OrderBy(o => o));
			// For an .ascx control, TypeName holds the virtual path rather than a type name.
			Assert.Equal("~/Controls/Box.ascx", staged.Controls.Single(c => c.Name == "c").TypeName);
			Assert.Equal(typeof(Label), staged.Controls.Single(c => c.Name == "a").ControlType);
		}

		[Fact]
		public void ALiveControlIsLoadedWithItsPropertiesAndSavedBack()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("props"), Guid.Empty);
			IStagedPage staged = page.Staged.CheckOut();
			Label label = new Label { ID = "greeting", Text = "Hi & bye", Width = Unit.Pixel(40) };
			label.Font.Bold = true;
			staged.AddControl("Main", label);
			staged.CheckIn();
			// After check-in the published page holds exactly one control.
			Guid id = ((ICmsPage)manager.GetPage(page.ID)).Controls.Single().ID;

			Label loaded = (Label)manager.GetControl(id).LoadControl();
			Assert.Equal(new object[] { "greeting", "Hi & bye", Unit.Pixel(40), true }, new object[] { loaded.ID, loaded.Text, loaded.Width, loaded.Font.Bold });

			// The copy fetched with true takes the edit, while the copy fetched without it keeps
			// "Hi & bye", as the two asserts below show.
			ICmsWebControl edited = manager.GetControl(id, true);
			Label control = (Label)edited.LoadControl();
			control.Text = "Changed";
			edited.SetControl(control);
			manager.SaveControl(edited);
			Assert.Equal("Changed", ((Label)new CmsManager().GetControl(id, true).LoadControl()).Text);
			Assert.Equal("Hi & bye", ((Label)manager.GetControl(id).LoadControl()).Text);

			// The lookup key is the full type name, a comma, then the short assembly name with no
			// version.
			string typeName = typeof(Label).FullName + ", " + typeof(Label).Assembly.GetName().Name;
			Assert.Contains(id, manager.GetControls(typeName, false).Cast<ICmsWebControl>().Select(c => c.ID));
			Assert.Contains(page.ID, manager.GetControl(id).GetPages().Select(p => p.ID));
		}
	}
}
