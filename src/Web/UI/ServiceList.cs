/*
 * Lists the service modules the current user may reach, and loads either the selected module's
 * control panel or a permissions editor into a placeholder named controlPanelHolder in the naming
 * container. The query string drives the selection: service picks a module by name, and perms
 * switches to permissions mode, stored as selectedIndex -1. selectedIndex is saved in control
 * state, so it survives postbacks even without ViewState. CreateChildControls acts on
 * selectedIndex as set by control state and OnLoad. OnPreRender then copies the loaded panel's
 * title into a titleLiteral control. Each repeater item is shown only if the user passes that
 * module's permission demand.
 */
using System;
using System.Collections.Generic;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Security.Permissions;
using Telerik.Cms.Security;
using Telerik.Security.WebControls;
using System.IO;
using Telerik.Framework;

namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Services list in desktop profile
	/// </summary>
	public class ServiceList : CompositeControl
	{
		#region Nested declarations

		/// <summary>
		/// Empty fallback used when no LayoutTemplate is set; it adds no controls, so it provides
		/// no listRepeater or permissionsHolder.
		/// </summary>
		private class DefaultLayoutTemplate : ITemplate
		{
			public void InstantiateIn(Control container)
			{
			}
		}

		/// <summary>
		/// Looks up the layout's repeater and permissions placeholder by ID on first access and
		/// caches them.
		/// </summary>
		private class LayoutContainer : GenericContainer<ServiceList>
		{
			#region Fields
			private PlaceHolder permissionsHolder;
			private Repeater listRepeater;

			#endregion

			#region Properties
			public Repeater ListRepeater
			{
				get
				{
					if (this.listRepeater == null)
						this.listRepeater = this.FindRequiredControl<Repeater>("listRepeater");
					return this.listRepeater;
				}
			}
			public PlaceHolder PermissionsHolder
			{
				get
				{
					if (this.permissionsHolder == null)
						this.permissionsHolder = this.FindRequiredControl<PlaceHolder>("permissionsHolder");
					return this.permissionsHolder;
				}
			}
			#endregion

			public LayoutContainer(ServiceList owner)
				: base(owner)
			{ }
		}

		#endregion Nested declarations

		#region Fields

		/// <summary>
		/// ID of the placeholder, found in the naming container, that receives the control panel or
		/// the permissions editor.
		/// </summary>
		private const string CONTROLPANELHOLDER = "controlPanelHolder";

		/// <summary>
		/// Index into Modules of the selected service, where -1 means permissions mode. It is kept
		/// in control state; as an int field it starts at 0, so the first module is selected when
		/// nothing else sets it.
		/// </summary>
		private int selectedIndex;
		/// <summary>
		/// Title of the selected module, compared with each module's Title when marking the current
		/// link.
		/// </summary>
		private string selectedModule;
		private ITemplate layoutTemplate;
		private LayoutContainer layoutContainer;
		private IList<IWebModule> modules;
		private Control controlPanel;
		private ServicesPermissionSet permissionSet;
		private CmsManager manager;
		private string message;
		#endregion

		#region Properties

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[TemplateContainer(typeof(ServiceList), BindingDirection.TwoWay)]
		[Browsable(false)]
		[DefaultValue((string)null)]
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

		/// <summary>
		/// Optional path of an item template for the permissions editor; empty when not set.
		/// </summary>
		public virtual string PermissionsTemplatePath
		{
			get
			{
				object tempPath = ViewState["permissionsTemplatePath"];
				if (tempPath == null)
					return string.Empty;
				return (string)tempPath;
			}
			set
			{
				ViewState["permissionsTemplatePath"] = value;
			}
		}
		/// <summary>
		/// Built once per instance from ServiceHost.GetServiceModules, keeping only modules that
		/// pass the minimal permission check. Positions in this list are what selectedIndex refers
		/// to.
		/// </summary>
		private IList<IWebModule> Modules
		{
			get
			{
				if (this.modules == null)
				{
					this.modules = new List<IWebModule>();
					foreach (IWebModule module in ServiceHost.GetServiceModules())
					{
						if (Util.CheckMinimalServicePermissions(new ServicesPermissions(module.GetType())))
						{
							this.modules.Add(module);
						}
					}
				}
				return this.modules;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Empty overrides suppress the wrapping tag, so only the layout container is rendered.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{ }
		public override void RenderEndTag(HtmlTextWriter writer)
		{ }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Registration is needed for SaveControlState and LoadControlState to be called.
			if (Page != null)
				this.Page.RegisterRequiresControlState(this);
		}
		protected override object SaveControlState()
		{
			return selectedIndex;
		}
		protected override void LoadControlState(object savedState)
		{
			// The null check keeps the current index when no state was saved.
			if (savedState != null)
				selectedIndex = (int)savedState;
		}

		/// <summary>
		/// Created on first use and shared by the permission checks in this control.
		/// </summary>
		public CmsManager Manager
		{
			get
			{
				if (this.manager == null)
				{
					this.manager = new CmsManager();
				}
				return this.manager;
			}
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.message = string.Empty;

			string perms = this.Page.Request.QueryString["perms"];

			if (!string.IsNullOrEmpty(perms))
			{
				// perms takes precedence over service, and the early return leaves selectedModule
				// unset.
				this.selectedIndex = -1;
				return;
			}
			string serv = this.Page.Request.QueryString["service"];
			if (!string.IsNullOrEmpty(serv))
			{
				// Counts positions in Modules during the scan. For Modules [X, Y, Z] and
				// ?service=Y, this gives selectedIndex 1 and selectedModule set to Y's title. If
				// no name matches, selectedIndex keeps its restored value.
				int counter = 0;
				foreach (var module in this.Modules)
				{
					if (module.Name == serv)
					{
						this.selectedIndex = counter;
						this.selectedModule = module.Title;
						break;
					}
					else
					{
						counter++;
					}
				}
			}
			else if (selectedIndex >= 0)
			{
				// With no service in the query string, the index restored from control state
				// selects the module.
				selectedModule = this.Modules[selectedIndex].Name;
			}
		}
		protected override void CreateChildControls()
		{
			// Clearing first prevents duplicate children when child controls are recreated.
			this.Controls.Clear();

			this.layoutContainer = new LayoutContainer(this);

			if (this.layoutTemplate == null)  // use default layout tempalte
				this.layoutTemplate = new DefaultLayoutTemplate();

			this.layoutTemplate.InstantiateIn(layoutContainer);


			if (this.Modules.Count > 0)
			{
				if (this.selectedIndex == -1)
				{
					PlaceHolder controlPanelHolder = (PlaceHolder)this.NamingContainer.FindControl(CONTROLPANELHOLDER);

					if (controlPanelHolder != null)
					{
						permissionSet = new ServicesPermissionSet();

						// The editor is given every security root from CmsManager, not only the
						// listed modules.
						var securables = new List<Telerik.Security.Permissions.ISecured>(this.Modules.Count);

						foreach (var element in CmsManager.SecurityRoots)
							securables.Add(element.Value);

						permissionSet.Items = securables;

						permissionSet.Updated += new EventHandler(permissionSet_Updated);
						// A custom item template is used only when the path is set and the file
						// exists on disk.
						if (!string.IsNullOrEmpty(this.PermissionsTemplatePath) && File.Exists(this.Page.MapPath(this.PermissionsTemplatePath)))
						{
							permissionSet.ItemTemplate = Page.LoadTemplate(this.PermissionsTemplatePath);
						}
						// The holder is cleared before adding, so only one editor or panel is
						// shown.
						controlPanelHolder.Controls.Clear();
						controlPanelHolder.Controls.Add(permissionSet);

					}
				}
				else if (this.selectedIndex >= 0)
				{
					var module = this.Modules[this.selectedIndex];

					// The panel is created only when a naming container exists and the user passes
					// the module's service permission demand.
					if (this.NamingContainer != null && this.Manager.GetServicePermission(module.GetType()).CheckDemand())
					{
						PlaceHolder controlPanelHolder = (PlaceHolder)this.NamingContainer.FindControl(CONTROLPANELHOLDER);

						if (controlPanelHolder != null)
						{
							// WebModule instances use the overload that takes an extra true
							// argument; other modules use the interface method.
							if (this.Modules[selectedIndex] is WebModule)
							{
								this.controlPanel = ((WebModule)this.Modules[selectedIndex]).CreateControlPanel(this.TemplateControl, true);
							}
							else
							{
								this.controlPanel = this.Modules[selectedIndex].CreateControlPanel(this.TemplateControl);
							}

							controlPanelHolder.Controls.Clear();
							controlPanelHolder.Controls.Add(this.controlPanel);
						}
					}
				}

				// The permissions link area is shown only to users with unrestricted rights.
				this.layoutContainer.PermissionsHolder.Visible = Telerik.Security.SecurityManager.IsCurrentUserUnrestricted();

				if (this.selectedIndex == -1)
				{
					// In permissions mode, the permissions link gets the sel CSS class, the same
					// marker used for the selected service link.
					Control permissions = this.layoutContainer.PermissionsHolder.FindControl("permissions");
					if (permissions != null && permissions is WebControl)
					{
						((WebControl)permissions).CssClass = "sel";
					}
				}
				// Item binding hides links the user may not use and marks the selected one.
				layoutContainer.ListRepeater.ItemDataBound += new RepeaterItemEventHandler(ListRepeater_ItemDataBound);
				layoutContainer.ListRepeater.DataSource = Modules;
			}

			this.Controls.Add(this.layoutContainer);
			this.layoutContainer.ListRepeater.DataBind();

		}

		private void permissionSet_Updated(object sender, EventArgs e)
		{
			// Shows a success message in a sibling MessageControl with ID message, if the parent
			// contains one.
			this.message = Telerik.Cms.Resources.Messages.PermissionsSaved_Message;
			if (!String.IsNullOrEmpty(this.message))
			{
				MessageControl ctrl = this.Parent.FindControl("message") as MessageControl;
				if (ctrl != null)
				{
					ctrl.Message = this.message;
					ctrl.Mode = MessageMode.Success;
				}
			}
		}


		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Acts only on a panel loaded by CreateChildControls; only ControlPanelBase panels
			// provide a title.
			if (this.Modules.Count > 0 && this.controlPanel != null && this.NamingContainer != null)
			{
				PlaceHolder controlPanelHolder = (PlaceHolder)this.NamingContainer.FindControl(CONTROLPANELHOLDER);
				if (controlPanelHolder != null)
				{
					if (this.controlPanel is Telerik.Web.ControlPanelBase)
					{
						ITextControl titleLt = (ITextControl)this.NamingContainer.FindControl("titleLiteral");
						titleLt.Text = ((Telerik.Web.ControlPanelBase)this.controlPanel).Title;
					}
				}
			}
		}


		private void ListRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.DataItem != null)
			{
				IWebModule module = (IWebModule)e.Item.DataItem;
				ServicesPermission permission = this.Manager.GetServicePermission(module.GetType());

				// Modules that pass the minimal check in Modules but fail the full demand are
				// hidden rather than removed, so item positions still match Modules.
				if (!permission.CheckDemand())
				{
					e.Item.Visible = false;
					return;
				}
				HyperLink navigateLink = (HyperLink)e.Item.FindControl("navigateBtn");

				if (navigateLink != null)
				{
					navigateLink.Text = module.Name;

					// Each link points to the current path with the module name in the service
					// query parameter that OnLoad reads; any other query parameters are dropped.
					navigateLink.NavigateUrl = this.Page.Request.Url.AbsolutePath + "?service=" + module.Name;

					if (this.selectedModule == module.Title)
					{
						navigateLink.CssClass = "sel";
					}
				}
			}
		}

		#endregion Methods
	}
}
