/*
 * Renders a preview of a CMS page, either its staged content or a numbered version of it.
 * OnPreInit finds the page from the request, checks view permission and picks the staged page. It
 * then chooses the master page, theme and title, and records a fallback control path when the
 * master file is missing or the page has no template. OnInit can inject script that turns off
 * links and form submission. CreateChildControls then either shows the fallback control or fills
 * the master's placeholders with template and page controls. It also adds a version toolbar when a
 * version was requested, so the fields set in OnPreInit must be in place before the later stages
 * run.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Web.UI.WebControls;
using Telerik.Security.Permissions;
using Telerik.Cms.Security;
using Telerik.Cms.Resources;
namespace Telerik.Cms.Web
{
	/// <summary>
	/// Represents a page used to preview CMS pages.
	/// </summary>
	public class PreviewPage : CmsPageBase
	{
		/// <summary>
		/// Staged content being previewed, set in OnPreInit; until then it is null, which CmsPage
		/// and Name handle by returning null or an empty string.
		/// </summary>
		IStagedPage stagedPage;
		/// <summary>
		/// Version number from the query string; stays 0 when none is given, and
		/// CreateChildControls builds the toolbar only when it is greater than 0.
		/// </summary>
		int version;
		/// <summary>
		/// App-relative path of a user control shown in place of the page content; an empty string
		/// means the page is composed normally.
		/// </summary>
		string exceptionTemplatePath;
		/// <summary>
		/// Gets the CMS page being rendered. 
		/// </summary>
		/// <exception cref="NotSupportedException" />
		public override ICmsPage CmsPage
		{
			get
			{
				// Only a parent that is an ICmsPage is returned; other parents or no staged page
				// give null, which later decides the fallback control and whether meta tags are
				// added.
				if (stagedPage != null && stagedPage.Parent is ICmsPage)
					return (ICmsPage)stagedPage.Parent;
				else
					return null;
			}
			protected set
			{
                // The page is always derived from the staged page, so assigning one is rejected.
                throw new NotSupportedException();
			}
		}
		/// <summary>
		/// Gets the mode of the CMS page.
		/// </summary>
		public override CmsPageMode PageMode
		{
			get { return CmsPageMode.Preview; }
		}
		public IStagedPage IStagedPage
		{
			get { return stagedPage; }
		}
		/// <summary>
		/// Gets the name of the page.
		/// </summary>
		public string Name
		{
			get
			{
				if (stagedPage != null)
					return stagedPage.Parent.Name;
				else
					return string.Empty;
			}
		}
		/// <summary>
		/// OnPreInit
		/// </summary>
		/// <param name="e"></param>		
		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);
			// The id is cast to Guid on the next call, so whatever stores it under "cmspageid"
			// must store a Guid; a missing entry becomes a 404.
			object pageString = System.Web.HttpContext.Current.Items["cmspageid"];
			if (pageString == null)
				throw new System.Web.HttpException(404, Messages.InvalidPageRequest);
			CmsManager manager = new CmsManager();
			IPage page = manager.GetPage((Guid)pageString);
			if (page == null)
				throw new System.InvalidOperationException(Messages.E0000);
			// Only ICmsPage instances are checked for view rights; a failed Demand throws, so none
			// of the setup below runs.
			if (page is ICmsPage)
			{
				PagePermission pagePermission = new PagePermission((ICmsPage)page, CrudRights.View);
				pagePermission.Demand();
			}
			//preview of a specifc page level version.
			string versionString = System.Web.HttpContext.Current.Request.QueryString["pageversion"];
			if (!string.IsNullOrEmpty(versionString))
			{
				// For example pageversion=3 loads version 3 through GetVersion and later makes
				// CreateChildControls add the version toolbar.
				version = int.Parse(versionString);
				stagedPage = page.GetVersion(version);
			}
			else
			{
				stagedPage = page.Staged;
			}

			//compose the page
			string masterName = null;
			// A template's master page takes precedence over the one stored on the staged page
			// itself.
			if (stagedPage.Template != null)
				masterName = stagedPage.Template.MasterPage;
			else
				masterName = stagedPage.MasterPage;

			if (string.IsNullOrEmpty(masterName))
            {
                this.MasterPageFile = UrlHelper.SitefinityRoot + "Dummy.master";
            }
			else
            {
                this.MasterPageFile = UrlHelper.MasterPageFolder + masterName;
            }

			exceptionTemplatePath = string.Empty;
			// The virtual path is mapped to a physical file; if it is missing, the placeholder
			// master is used and a lost-master control is chosen, the variant depending on whether
			// the parent is a CMS page.
			if(!System.IO.File.Exists(System.Web.HttpContext.Current.Server.MapPath(this.MasterPageFile)))
			{
                this.MasterPageFile = UrlHelper.SitefinityRoot + "Dummy.master";
				if (CmsPage == null)
					exceptionTemplatePath = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/LostMasterPageTemplate.ascx";
				else
					exceptionTemplatePath = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/LostMasterPage.ascx";
			}

			// The staged page's own theme wins, the template theme is the fallback, and otherwise
			// Theme is left as it was; ASP.NET accepts Theme only up to PreInit, which is why it
			// is set here.
			if (!string.IsNullOrEmpty(stagedPage.Theme))
				this.Theme = stagedPage.Theme;
			else if (stagedPage.Template != null && !string.IsNullOrEmpty(stagedPage.Template.Theme))
				this.Theme = stagedPage.Template.Theme;

			this.Title = string.Format(Messages.PreviewOf, page.Name) + " - " + CmsHelper.ProductShortVersion;

			// A CMS page without a template gets a notice control, but only when no lost-master
			// control was chosen above, so the missing-master message takes priority.
			if (stagedPage.Template == null && CmsPage != null && string.IsNullOrEmpty(exceptionTemplatePath))
				exceptionTemplatePath = "~/Sitefinity/Admin/ControlTemplates/PageTemplates/NoTemplatePreviewPage.ascx";
		}

		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>		
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Active only for locknavigation=true; the script points every anchor at a no-op
			// except the toolbar's minimize, maximize and rollback links, and cancels submission
			// of the first form.
			if (Request.QueryString["locknavigation"] == "true")
			{
				string cancelScript = @"
SubmitHandler = function(e) {
	if (!e)
		var e = event;
	if (e.preventDefault)
		e.preventDefault();
	return false;
};
function RemoveNavigation(){
	var els = document.getElementsByTagName(""a"");
	for (i = 0; i < els.length; i++){
		var el = els[i];
        if (el.className == ""cmsVersionDetailsMin"" || el.className == ""cmsVersionDetailsMax"" ||  el.className == ""cmsVersionDetailsButLeft cmsVersionDetailsDark""){
            continue;    
        }
		el.href = ""javascript:void(0)"";
	}
	var form = document.forms[0];
	if (document.all && form.attachEvent){	
		form.attachEvent (""onsubmit"", SubmitHandler);
	} 
	else if (document.addEventListener){
        form.style.cursor = """";
        form.addEventListener(""submit"", SubmitHandler, false);
	}
}
RemoveNavigation();
";
				// The true flag makes ASP.NET add the script tags; as a startup script it runs
				// after the form markup, so the anchors it rewrites already exist.
				this.ClientScript.RegisterStartupScript(GetType(), "CancelNavigate", cancelScript, true);
			}
		}

		/// <summary>
		/// CreateChildControls
		/// </summary>
		protected override void CreateChildControls()
		{
			// The toolbar appears only when an explicit version was requested.
			if (version > 0)
				CreatePageVersionToolbar();

			// The header is needed for meta tags, header controls and the toolbar stylesheet; it
			// is null when the head element is not a server control.
			if (this.Header == null)
				throw new NullReferenceException(Messages.HeaderNullReference);
			
			ICmsPage cmsPage = this.CmsPage;
			if (cmsPage != null)
			{
				// Description and Keywords meta tags are added only when non-empty, while
				// Generator is always added for CMS pages.
				if (!string.IsNullOrEmpty(cmsPage.Description))
					this.Header.Controls.Add(CmsHelper.CreateMeta("Description", cmsPage.Description));
				if (!string.IsNullOrEmpty(cmsPage.Keywords))
					this.Header.Controls.Add(CmsHelper.CreateMeta("Keywords", cmsPage.Keywords));
				this.Header.Controls.Add(CmsHelper.CreateMeta("Generator", CmsHelper.ProductFullVersion));
			}

			if (!string.IsNullOrEmpty(exceptionTemplatePath))
			{
                this.Controls.Clear();// clear all child controls otherwise the master page will load first
                try
                {
                    // If loading the control throws HttpException, the built-in deprecation notice
                    // is rendered instead; either way the return below skips normal composition.
                    this.Page.LoadTemplate(exceptionTemplatePath).InstantiateIn(this);
                }
                catch (System.Web.HttpException)
                {
                    new NoTemplateTemplate().InstantiateIn(this);
                }
				return;
			}

			// Lookups use the lowercased ContainerID, and a control whose container is not found
			// in this dictionary is skipped without error.
			Dictionary<string, ContentPlaceHolder> cphCollection = CmsHelper.FindContentPlaceHolders(this.Master);

			ContentPlaceHolder containedIn;
			// Template header controls and controls are added before the page's own, so in each
			// placeholder the template's controls come first.
			if (stagedPage.Template != null)
			{
				//Header controls
				foreach (IHeaderControl template in stagedPage.Template.HeaderControls)
				{
					Header.Controls.Add(template.LoadControl());
				}

				//Controls
				foreach (ICmsWebControl wc in stagedPage.Template.Controls)
				{
					if (cphCollection.TryGetValue(wc.ContainerID.ToLower(), out containedIn))
						containedIn.Controls.Add(CmsHelper.LoadWebControl(wc, this));
				}
			}

			//Header controls
			foreach (IHeaderControl template in stagedPage.Parent.HeaderControls)
			{
				Header.Controls.Add(template.LoadControl());
			}

			//Controls
			foreach (ICmsWebControl wc in stagedPage.Controls)
			{
				if (cphCollection.TryGetValue(wc.ContainerID.ToLower(), out containedIn))
					containedIn.Controls.Add(CmsHelper.LoadWebControl(wc, this));
			}
		}

		/// <summary>
		/// Builds a collapsible info panel with name, version, modification date, author, template,
		/// theme and an optional rollback link, plus its stylesheet and toggle script.
		/// </summary>
		private void CreatePageVersionToolbar()
		{
			HtmlGenericControl topDiv = new HtmlGenericControl("div");
            topDiv.ID = "versionDetails";
			topDiv.Attributes.Add("class", "cmsVersionDetails");
			// Index 0 puts the panel ahead of all other form content.
			Form.Controls.AddAt(0, topDiv);
			HtmlGenericControl opacityDiv = new HtmlGenericControl("div");
			opacityDiv.Attributes.Add("class", "cmsVersionDetailsOpacity");
			topDiv.Controls.Add(opacityDiv);
			HtmlGenericControl headDiv = new HtmlGenericControl("div");
			headDiv.Attributes.Add("class", "cmsVersionDetailsHeader");
			topDiv.Controls.Add(headDiv);
            HtmlAnchor minimizeAnchor = new HtmlAnchor();
            // The ClientID of this anchor and of the outer div are written into the toggle script,
            // so both need stable IDs.
            minimizeAnchor.ID = "a1";
			minimizeAnchor.Attributes.Add("class", "cmsVersionDetailsMin");
			minimizeAnchor.HRef = "javascript:toggleDetails();";
            minimizeAnchor.InnerText = "Minimize";
			headDiv.Controls.Add(minimizeAnchor);
            headDiv.Controls.Add(new LiteralControl("Page Info"));

			HtmlGenericControl contentDiv = new HtmlGenericControl("div");
            contentDiv.ID = "cont";
			contentDiv.Attributes.Add("class", "cmsVersionDetailsCont");
			topDiv.Controls.Add(contentDiv);
			HtmlGenericControl h3 = new HtmlGenericControl("h3");
            h3.InnerText = this.stagedPage.Parent.Name;
			contentDiv.Controls.Add(h3);
            HtmlGenericControl versionHeading = new HtmlGenericControl("h3");
            versionHeading.InnerHtml = string.Format("Version: <span>{0}</span>", this.stagedPage.Version.ToString());
            contentDiv.Controls.Add(versionHeading);
			
			HtmlGenericControl dl = new HtmlGenericControl("dl");
			contentDiv.Controls.Add(dl);

			HtmlGenericControl dt = new HtmlGenericControl("dt");
			dt.InnerHtml = "Created:";
			dl.Controls.Add(dt);
			HtmlGenericControl dd = new HtmlGenericControl("dd");
            // Formatted as abbreviated weekday, two-digit day, full month name, four-digit year
            // and 24-hour time.
            dd.InnerText = this.stagedPage.DateModified.ToString("ddd, dd MMMM yyyy HH:mm");
			dl.Controls.Add(dd);

			dt = new HtmlGenericControl("dt");
			dt.InnerText = "Author:";
			dl.Controls.Add(dt);
			dd = new HtmlGenericControl("dd");
            dd.InnerText = this.stagedPage.Modifier;
			dl.Controls.Add(dd);
            if (this.stagedPage.Template != null)
            {
                dt = new HtmlGenericControl("dt");
                dt.InnerText = "Template:";
                dl.Controls.Add(dt);
                dd = new HtmlGenericControl("dd");
                dd.InnerText = this.stagedPage.Template.Name;
                dl.Controls.Add(dd);
            }
            dt = new HtmlGenericControl("dt");
            dt.InnerText = "Theme:";
            dl.Controls.Add(dt);
            dd = new HtmlGenericControl("dd");
            dd.InnerText = this.stagedPage.Theme;
            dl.Controls.Add(dd);

			bool showButton = true;
			// On secured parents the rollback link needs delete rights; a parent that is not
			// ISecured always shows it.
			if (this.stagedPage.Parent is ISecured && !new PagePermission((ISecured)this.stagedPage.Parent).CheckDemand(CrudRights.Delete))
				showButton = false;

			// Shown only for versions older than the parent's current one, e.g. version 3 of a
			// page at version 5, but not version 5; the link calls Rollback on pageHistory in the
			// parent window after a confirm.
			if (showButton && version < this.stagedPage.Parent.Version)
			{
				HtmlAnchor rollbackAnchor = new HtmlAnchor();
				rollbackAnchor.HRef = string.Format("javascript: if (confirm('{0}')) parent.pageHistory.Rollback('{1}');", Messages.AreYouSureRollback, version);
				rollbackAnchor.Attributes.Add("class", "cmsVersionDetailsButLeft cmsVersionDetailsDark");
				contentDiv.Controls.Add(rollbackAnchor);
				HtmlGenericControl rollbackLabel = new HtmlGenericControl("strong");
				rollbackLabel.Attributes.Add("class", "cmsVersionDetailsButRight cmsVersionDetailsDark");
				rollbackLabel.InnerText = "Rollback";
				rollbackAnchor.Controls.Add(rollbackLabel);
			}

            HtmlLink css = new HtmlLink();
			// ResolveUrl turns the app-relative admin path into a URL the browser can request.
			css.Href = this.ResolveUrl(UrlHelper.LowerAdminPath + "Themes/Default/pageVersionPreview.css");
			css.Attributes.Add("rel", "stylesheet");
			css.Attributes.Add("type", "text/css");
			Page.Header.Controls.Add(css);

			// Swaps the panel between cmsVersionDetails and cmsVersionDetailsMinimized and the
			// anchor between the Min and Max classes; those are the classes the locknavigation
			// script skips, so toggling still works when navigation is locked.
			string topScript = @"
function toggleDetails(){
	var el1 = document.getElementById(""" + topDiv.ClientID + @""");
	var sender = document.getElementById(""" + minimizeAnchor.ClientID + @""");
	if (el1){
		if (el1.className == ""cmsVersionDetails""){
			el1.className = ""cmsVersionDetailsMinimized"";
            sender.className = ""cmsVersionDetailsMax"";
            sender.innerHTML = ""Maximize"";
		} else {
			el1.className = ""cmsVersionDetails"";
            sender.className = ""cmsVersionDetailsMin"";
            sender.innerHTML = ""Minimize"";
		}
	}
}
";
			// A key distinct from "CancelNavigate" lets both startup scripts be registered on the
			// same request.
			this.ClientScript.RegisterStartupScript(GetType(), "toggleDetails", topScript, true);
        }

        /// <summary>
        /// Template to render when deprecated page without master is rendered
        /// </summary>
        private class NoTemplateTemplate : ITemplate
        {
            /// <summary>
            /// Render the no template template to the designated parent
            /// </summary>
            /// <param name="container">Parent of the no template template</param>
            public void InstantiateIn(Control container)
            {
                // Builds a message box with a localized heading, an explanation and a three-step
                // list; it is used only when the fallback control cannot be loaded.
                HtmlGenericControl div = new HtmlGenericControl("div");
                div.Attributes.Add("class", "mess");
                container.Controls.Add(div);

                HtmlGenericControl p = new HtmlGenericControl("p");
                p.Attributes.Add("class", "head");
                div.Controls.Add(p);

                HtmlGenericControl strong = new HtmlGenericControl("strong");
                strong.InnerText = Messages.DeprecatedPage;
                p.Controls.Add(strong);
                p.Controls.Add(new LiteralControl(Messages.DeletedTemplate));

                HtmlGenericControl pp = new HtmlGenericControl("p");
                pp.InnerText = Messages.DoTheFollowing;
                div.Controls.Add(pp);

                HtmlGenericControl ul = new HtmlGenericControl("ul");
                div.Controls.Add(ul);

                HtmlGenericControl li1 = new HtmlGenericControl("li");
                li1.InnerText = Messages.ClickEditLink;
                ul.Controls.Add(li1);

                HtmlGenericControl li2 = new HtmlGenericControl("li");
                li2.InnerText = Messages.UploadOldMaster;
                ul.Controls.Add(li2);

                HtmlGenericControl li3 = new HtmlGenericControl("li");
                li3.InnerText = Messages.DeletePage;
                ul.Controls.Add(li3);
            }
        }
	}
}
