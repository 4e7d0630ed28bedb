/*
 * Shows the permission editor for one secured page inside a div, together with a message area and
 * optional parts for view switching and a FAQ section. The child controls are built during OnInit,
 * from the template file named by LayoutTemplatePath or from the built-in layout when no such file
 * exists, and the permission set's events are wired at that point. Select binds the set to a
 * secured object and picks a view based on the user's ChangePermissions right. When the set
 * reports a change, the owning editor is refreshed and a saved message is shown.
 */
using System;
using System.Web.UI;
using Telerik.Framework;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Cms.Configuration;
using Telerik.Cms.Resources;
using Telerik.Cms.Security;

using Telerik.Personalization;
using Telerik.Security.Permissions;
using Telerik.Security.Web.UI;
using Telerik.Security;

namespace Telerik.Cms.Web.UI
{
	public class PagePermissionsPanel : CompositeControl
	{

        private ITemplate layoutTemplate;
        private PagePermissionsPanel.LayoutContainer container;
        /// <summary>
        /// Owning page editor; it is refreshed after a save and asked for the source page when the
        /// set needs data.
        /// </summary>
        private PageEditorBase parent;
		private string message;
		private MessageMode messageMode = MessageMode.Success;

		public PagePermissionsPanel(PageEditorBase parent)
			: base()
		{
			this.parent = parent;
		}

		/// <summary>
		/// Built-in layout holding only the message control and the permission set, with no
		/// multi-view and no FAQ section.
		/// </summary>
		private class DefaultLayoutTemplate : ITemplate
		{

			public void InstantiateIn(Control container)
			{
                MessageControl msg = new MessageControl();
                msg.ID = "message";
                container.Controls.Add(msg);
                PermissionSet set = new PermissionSet();
                set.ID = "PermissionSet1";
                container.Controls.Add(set);
			}

		}

        /// <summary>
        /// Caches each lookup after the first. The set and the message control must exist, while
        /// the multi-view and FAQ section are optional and stay null when the layout lacks them.
        /// </summary>
        private class LayoutContainer : GenericContainer<PagePermissionsPanel>
        {
            #region Constructor

            public LayoutContainer(PagePermissionsPanel owner)
                : base(owner)
            {
            }

            #endregion

            #region Properties

            private PermissionSet permissionSet;
            public PermissionSet PermSet
            {
                get
                {
                    if (this.permissionSet == null)
                    {
                        // The id searched for here is "PermissionSet1", matching the built-in
                        // template.
                        this.permissionSet = FindRequiredControl<PermissionSet>("PermissionSet1");
                    }
                    return this.permissionSet;
                }
            }

            private  MessageControl  message;
            public MessageControl MessageControl
            {
                get
                {
                    if(message == null)
                    {
                        message = FindRequiredControl<MessageControl >("message");
                    }
                    return message;
                }
            }

            private MultiView permissionsMultiView;
            public MultiView PermissionsMultiView
            {
                get
                {
                    if (permissionsMultiView == null)
                    {
                        permissionsMultiView = FindOptionalControl<MultiView>("EditPermissionsMultiView");
                    }
                    return permissionsMultiView;
                }
            }

            HtmlGenericControl faqSection;
            public HtmlGenericControl FaqSection
            {
                get
                {
                    if (faqSection == null)
                    {
                        faqSection = base.FindOptionalControl<HtmlGenericControl>("divFaq");
                    }
                    return faqSection;
                }
            }
            #endregion
        }

		public void Select(ISecured sec)
		{
			this.EnsureChildControls();
			PagePermission pp=new PagePermission(sec,Telerik.Security.Permissions.CrudRights.ChangePermissions );
			// The set is bound to a one-element array holding the secured object.
			this.container.PermSet.DataSource = new Object[] { sec };
			this.container.PermSet.DataBind();
			// Layouts without EditPermissionsMultiView stop here, after binding, and no rights
			// check is made.
			if (this.container.PermissionsMultiView == null)
				return;
			// View 0 is shown when the user holds ChangePermissions on the object, view 1
			// otherwise.
			if (pp.CheckDemand())
			{			
                this.container.PermissionsMultiView.ActiveViewIndex = 0;
			}
			else
			{
                this.container.PermissionsMultiView.ActiveViewIndex = 1;
			}
		}

		#region Overrides

		public virtual string LayoutTemplatePath
		{
			get
			{
				// An empty or missing value falls back to the template path from the handler
				// configuration.
				string layoutTemplatePath = (string)ViewState["LayoutTemplatePath"];
				if (!string.IsNullOrEmpty(layoutTemplatePath))
					return layoutTemplatePath;

				return ConfigHelper.Handler.PagePermissionsTemplate;
			}
			set
			{
				ViewState["LayoutTemplatePath"] = value;
			}
		}

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		public virtual ITemplate LayoutTemplate
		{
			get
			{
				return this.layoutTemplate;
			}
			set
			{
				this.layoutTemplate = value;
			}
		}

		public MessageControl MessageControl
		{
			get
			{
                // Returns null until the child controls exist.
                if(this.container != null)
			    return this.container.MessageControl;
                else
                    return null;
			}
		}
        protected override void  OnPreRender(EventArgs e)
        {
 	        base.OnPreRender(e);
        }

		/// <summary>
		/// The template is built as soon as the panel is in the page, so its controls ask for
		/// control state in the same order on every request (Mono hands control state out by that
		/// order).
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.EnsureChildControls();
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
            // Each load resets the message to empty, so text from an earlier request is not shown
            // again.
            if (this.container != null)
			    this.container.ShowMessage("", MessageMode.Success);
		}

		protected override void  CreateChildControls()
		{
			Controls.Clear();
			// The template is resolved only once, and only when the panel is on a page, since the
			// file check needs Page.MapPath.
			if (this.layoutTemplate == null && Page != null)
			{
				string controlPath = this.LayoutTemplatePath;
				if (System.IO.File.Exists(Page.MapPath(controlPath)))
				{
					this.layoutTemplate = Page.LoadTemplate(controlPath);
				}
				else
				{
					this.layoutTemplate = new DefaultLayoutTemplate();
				}
			}
			

			this.container = new LayoutContainer (this);
			this.layoutTemplate.InstantiateIn(this.container);
            this.container.PermSet.Changed += new EventHandler<EventArgs>(PermSet_Changed);
            this.container.PermSet.NeedDataSource += new EventHandler<SecuredObjectEventArgs>(PermSet_NeedDataSource);

            if (this.container.FaqSection != null)
                this.container.FaqSection.Visible = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
            Controls.Add(this.container);
		}

        void PermSet_Changed(object sender, EventArgs e)
        {
            // The owning editor is refreshed before the success message is shown.
            this.parent.Refresh();
            this.container.ShowMessage(Messages.PermissionsSaved_Message, MessageMode.Success);
        }

        void PermSet_NeedDataSource(object sender, SecuredObjectEventArgs e)
        {
            // The page to edit comes from the parent editor, cast to ISecuredBase; with no parent,
            // the event arguments are left unchanged.
            if( parent != null)
                e.SecuredObject = (ISecuredBase)this.parent.GetSourcePage();
        }

        #endregion
    }
}
