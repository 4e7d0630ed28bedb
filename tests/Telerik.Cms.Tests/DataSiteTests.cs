/*
 * Checks store-wide behavior: variables written to the data file and reread by a second provider,
 * and a full export to XML and import back. It also covers lookup by workflow ID, the Executing
 * and Executed events raised for each kind of change, and page permissions inherited from the
 * root. RewriterBox is a Label that also implements IUrlRewriterService. Adding it to a page
 * therefore shows in GetRewriterServices and raises its own command.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Data;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;
using Telerik.Web;
using Xunit;
using static Telerik.Cms.Tests.DataStore;

namespace Telerik.Cms.Tests
{
	[Collection("Store")]
	public class DataSiteTests
	{
		/// <summary>A control that rewrites the URLs below its page.</summary>
		public class RewriterBox : Label, IUrlRewriterService
		{
			/// <summary>
			/// Returns no rewrite data for any URL.
			/// </summary>
			public IUrlRewriteData GetUrlData(string url)
			{
				return null;
			}
		}

		[Fact]
		public void VariablesAreKeptInTheStoreFile()
		{
			string name = Name("var");
			As("alice").SetVariable(name, "a value");
			Assert.Equal("a value", new CmsManager().GetVariable(name));
			DefaultCmsProvider reread = new DefaultCmsProvider();
			// A second provider over the same file sees the value, so SetVariable wrote through to
			// the file.
			reread.Initialize("Reread", new NameValueCollection { { "dataFile", "TestData/Cms.xml" } });
			Assert.Equal("a value", reread.GetVariable(name));
		}

		[Fact]
		public void ExportAndImportRoundTripTheStore()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("export"), Guid.Empty);
			IStagedPage staged = page.Staged.CheckOut();
			staged.AddControl("Main", typeof(Label), "label");
			staged.CheckIn();
			// As the site exporter writes the store to a file and reads it back.
			string file = Path.GetTempFileName();
			// WriteSchema keeps the table layout in the file, so ReadSchema can rebuild the tables
			// before Import.
			manager.Provider.Export().WriteXml(file, XmlWriteMode.WriteSchema);
			manager.DeletePage(page.ID);
			Assert.Null(manager.GetPage(page.ID));
			DataSet imported = new DataSet();
			imported.ReadXml(file, XmlReadMode.ReadSchema);
			File.Delete(file);
			manager.Provider.Import(imported);

			page = (ICmsPage)new CmsManager().GetPage(page.ID);
			Assert.Equal("label", page.Controls.Single().Name);
			// The imported page comes back with its control and its published status.
			Assert.Equal(PageStatus.Published, page.Status);
		}

		[Fact]
		public void APageIsFoundByItsWorkflowID()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("flow"), Guid.Empty);
			// A second page gives the workflow lookup another candidate to pass over.
			NewPage(manager, Name("flow"), Guid.Empty);
			Assert.NotEqual(Guid.Empty, page.WorkflowID);
			Assert.Equal(page.ID, manager.Provider.GetPageByWorkflow(page.WorkflowID).ID);
			Assert.Null(manager.Provider.GetPageByWorkflow(Guid.NewGuid()));
		}

		[Fact]
		public void ChangesRaiseTheCommandsTheListenersWaitFor()
		{
			CmsManager manager = As("alice");
			ICmsPage folder = NewPage(manager, Name("events"), Guid.Empty);
			List<string> before = new List<string>(), after = new List<string>();
			// Handlers record only commands for the item whose ID is in id, which switches from
			// the page to the template partway through.
			Guid id = Guid.Empty;
			EventHandler<ExecutingEventArgs> executing = (s, e) => { if (e.ItemID == id) before.Add(e.CommandName); };
			EventHandler<ExecutedEventArgs> executed = (s, e) =>
			{
				if (e.ItemID != id)
					return;
				after.Add(e.CommandName);
				// For DeleteLanguageVersion, Data is a Pair whose Second is the page; for every
				// other recorded command it is cast to IPage.
				Assert.Equal(id, e.CommandName == "DeleteLanguageVersion" ? ((ICmsPage)((Pair)e.Data).Second).ID : ((IPage)e.Data).ID);
			};
			// The events are static, so the handlers are removed in finally to keep them out of
			// later tests.
			CmsManager.Executing += executing;
			CmsManager.Executed += executed;
			try
			{
				ICmsPage page = manager.CreatePage("p", folder.ID);
				// Commands raised before id is set are not recorded.
				id = page.ID;
				manager.SavePage(page);
				ICmsPage sibling = NewPage(manager, "s", folder.ID);
				IStagedPage staged = page.Staged.CheckOut();
				staged.CheckIn();
				staged = page.Staged.CheckOut();
				staged.AddControl("Main", typeof(RewriterBox), "box");
				staged.CheckIn();
				Assert.Equal(new[] { typeof(RewriterBox) }, manager.GetPage(id).GetRewriterServices());
				manager.SetPageOrdinal(id, 1);
				manager.SetParent((ICmsPage)manager.GetPage(id), sibling, 0);
				manager.SetHomePage(id);
				CmsManager german = As("alice", "de");
				page = (ICmsPage)german.GetPage(id);
				page.MenuName = "Seite";
				german.SavePage(page);
				page.DeleteLanguageVersion(page.LanguageVersions[7]);
				As("alice").DeletePage(id);
				IPageTemplate template = manager.CreateTemplate(Name("tpl"));
				id = template.ID;
				manager.SaveTemplate(template);
			}
			finally
			{
				CmsManager.Executing -= executing;
				CmsManager.Executed -= executed;
			}
			// The first 13 are the page's commands in call order; after id switches to the
			// template, its save adds only UpdateTemplate.
			Assert.Equal(new[] { "UpdatePage", "PublishNew", "Publish", "PageUrlRewriteServiceChange", "UpdatePage", "PageOrdinalChanged",
				"UpdatePage", "ParentChanged", "PageOrdinalChanged", "SetHomePage", "UpdatePage", "DeleteLanguageVersion", "DeletePage" }, after.Take(13));
			Assert.Equal(new[] { "UpdateTemplate" }, after.Skip(13));
			// Executing fires for every recorded command except PageUrlRewriteServiceChange, which
			// shows up only as Executed.
			Assert.Equal(after.Where(c => c != "PageUrlRewriteServiceChange"), before);
		}

		[Fact]
		public void PagesAndTheRootAreSecured()
		{
			CmsManager manager = As("alice");
			ICmsPage page = NewPage(manager, Name("secured"), Guid.Empty);
			ICmsPage child = NewPage(manager, "child", page.ID);
			ISecured root = (ISecured)manager.GetRootPage();
			// Granting View to everyone on the root lets the child inherit it; the finally clears
			// the grant so other tests see none.
			root.SetPermissions(CrudRights.View, 0, string.Empty, "everyone");
			try
			{
				// alice passes the Modify demand; after As("bob") the demands below fail Modify
				// and pass only the inherited View.
				Assert.True(new PagePermission(child, CrudRights.Modify).CheckDemand());
				As("bob");
				Assert.True(new PagePermission(child, CrudRights.View).CheckDemand());
				Assert.False(new PagePermission(child, CrudRights.Modify).CheckDemand());
				((ISecured)child).BreakInheritance(false);
				// After BreakInheritance(false) the re-read child no longer passes View, while its
				// parent still does.
				Assert.False(new PagePermission((ICmsPage)manager.GetPage(child.ID), CrudRights.View).CheckDemand());
				Assert.True(new PagePermission(page, CrudRights.View).CheckDemand());
			}
			finally
			{
				root.SetPermissions(0, 0, string.Empty, "everyone");
			}
		}
	}
}
