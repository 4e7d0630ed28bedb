/*
 * Builds a tabbed dialog for editing one CMS-stored web control, then writes the edited control
 * back through CmsManager. The control is found by its Guid, loaded into a live instance, and that
 * instance is shared by up to three page views: a content editor, a visual designer with Basic and
 * Advanced tabs, and a property grid. The control id, the edited content, the provider name and
 * the cancel mode survive postbacks in control state. Submit, or a close request from the
 * designer, saves through the designer that matches the selected tab. Cancel raises Canceled, and
 * both paths close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Telerik.Cms.Resources;
using Telerik.Framework.Web.Design;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Utilities;
using Telerik.Web.UI;
using Telerik.Cms;
using Telerik.Cms.Security;
using FrameworkControlDesigner = Telerik.Framework.Web.Design.ControlDesigner;

namespace Telerik.Cms.Web.UI
{
	/// <summary>
	/// Hosts the editors for one control and lets a content editor reach back to it through
	/// IWebUITypeEditorHost.
	/// </summary>
	public class ControlEditor : CompositeControl, IWebUITypeEditorHost
	{
		#region Fields
		/// <summary>
		/// Keys into the Events list, so events with no handlers cost no field.
		/// </summary>
		private static object EventCanceledKey = new object();
		private static object EventSavingKey = new object();

		/// <summary>
		/// Set by Select, by the CmsControl setter or from control state, and used to reload the
		/// control on each request.
		/// </summary>
		private Guid ctrlId;
		private CmsManager manager;
		private ICmsWebControl cmsControl;
		private RadTabStrip tabStrip;
		private RadMultiPage multiPage;
		private PlaceHolder commands;

		private IWebUITypeEditor contentEditor;
		private FrameworkControlDesigner controlDesigner;
		private PropertyView propertyView;
		private IList<ControlDesignerBase> controlDesigners;

		/// <summary>
		/// Used as the ID of the loaded control when the control has none of its own.
		/// </summary>
		private string defClientId;
		private object content;
		private string providerName;
		/// <summary>
		/// Stays false until the content editor has been given the control's content, so a rebuild
		/// does not push that value again.
		/// </summary>
		private bool isValueSet;
		private bool postbackOnCancel;
		#endregion

		#region Properties

		/// <summary>
		/// Occurs when using the CE has been canceled.
		/// </summary>
		[Category("Action")]
		public event EventHandler<EventArgs> Canceled
		{
			// Adding a handler switches the Cancel button to a server postback so that the handler
			// can run.
			add
			{
				this.Events.AddHandler(EventCanceledKey, value);
				postbackOnCancel = true;
			}
			remove
			{
				this.Events.RemoveHandler(EventCanceledKey, value);
				// Stays true while any handler is left.
				postbackOnCancel = this.Events[EventCanceledKey] != null;
			}
		}

		[Category("Action")]
		public event EventHandler<CancelEventArgs> Saving
		{
			add
			{
				this.Events.AddHandler(EventSavingKey, value);
			}
			remove
			{
				this.Events.RemoveHandler(EventSavingKey, value);
			}
		}
		
		[Browsable(false)]
		public ICmsWebControl CmsControl
		{
			// Loads the control lazily from ctrlId and throws if the id matches no stored control;
			// with an empty id it returns null.
			get
			{
				if (cmsControl == null && ctrlId != Guid.Empty)
				{
					cmsControl = this.Manager.GetControl(ctrlId, true);
					if (cmsControl == null)
					{
						throw new ApplicationException(Messages.InvalidControlId);
					}
				}

				return cmsControl;
			}
			// Clears ChildControlsCreated so the dialog is rebuilt for the new control, or left
			// empty for null.
			set
			{
				cmsControl = value;
				ctrlId = cmsControl == null ? Guid.Empty : cmsControl.ID;
				this.ChildControlsCreated = false;
			}
		}

		/// <summary>
		/// Gets the Caption of the ControlEditor.
		/// </summary>
		public string Title
		{
			// Joins the stored name and the type name, giving for example "Header - ContactForm";
			// user controls use their file name without extension.
			get
			{
				if (CmsControl != null)
				{
					string ctrlName;
					
					ICmsWebControl cms = CmsControl;
					
					if (cms.IsAscx)
					{
						ctrlName = System.IO.Path.GetFileNameWithoutExtension(cms.TypeName);
					}
					else
					{
						ctrlName = cms.ControlType.Name;
					}

					if (!String.IsNullOrEmpty(cms.Name))
					{
						return cms.Name + " - " + ctrlName;
					}
					return ctrlName;
				}

				return Messages.Properties;
			}
		}

		private CmsManager Manager
		{
			get
			{
				if (manager == null)
				{
					manager = new CmsManager();
				}
				return manager;
			}
		}
		#endregion

		/// <summary>
		/// Refreshes parameters. Used to select a control from a different page location.
		/// </summary>
		/// <param name="controlId"></param>
		/// <param name="defClientId"></param>
		public void Select(Guid controlId, string defClientId)
		{
			// Drops the cached control and the seeded value so the rebuild loads the new control
			// and seeds its content again.
			this.ctrlId = controlId;
			this.defClientId = defClientId;
			this.cmsControl = null;
			this.isValueSet = false;
			RecreateChildControls();
		}

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Page != null)
			{
				Page.RegisterRequiresControlState(this);
			}
		}

		/// <summary>
		/// Reads the array in the same order that SaveControlState writes it.
		/// </summary>
		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				object[] values = (object[])savedState;
				this.ctrlId = (Guid)values[0];
				this.defClientId = (string)values[1];
				this.content = values[2];
				this.isValueSet = (bool)values[3];
				this.postbackOnCancel = (bool)values[4];
				this.providerName = (string)values[5];
			}
		}

		protected override object SaveControlState()
		{
			return new object[] { this.ctrlId, this.defClientId, this.content, this.isValueSet, this.postbackOnCancel, this.providerName };
		}

		/// <summary>
		/// Rebuilds the tab strip, page views and command buttons on each call, so the tabs, the
		/// page views and controlDesigners must be added in the same order.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			if (this.CmsControl == null)
			{
				return;
			}

			this.controlDesigners = new List<ControlDesignerBase>();
			this.contentEditor = this.GetContentEditor();
			this.controlDesigner = FrameworkControlDesigner.GetControlDesigner(this.CmsControl.ControlType);

			// One loaded instance is shared by every editor, so a change made in one view shows in
			// the others.
			Control obj = this.CmsControl.LoadControl(this.Page);
			if (String.IsNullOrEmpty(obj.ID))
			{
				obj.ID = this.defClientId;
			}

			this.tabStrip = new RadTabStrip();
			this.tabStrip.ID = "tabStrip1";
			this.tabStrip.MultiPageID = "multiPage1";
			// Each tab click posts back, so tabStrip_TabClick can refresh the designer behind the
			// new tab.
			this.tabStrip.AutoPostBack = true;

            this.tabStrip.EnableEmbeddedSkins = false;
            this.tabStrip.Skin = "SitefinityDialogs";

			this.tabStrip.TabClick += new RadTabStripEventHandler(tabStrip_TabClick);
			if (this.contentEditor != null)
			{
				this.tabStrip.Tabs.Add(new RadTab(Messages.Content));
			}
			if (this.controlDesigner != null)
			{
				this.tabStrip.Tabs.Add(new RadTab(Messages.Basic));
				this.tabStrip.Tabs.Add(new RadTab(Messages.Advanced));
			}
			else
			{
				this.tabStrip.Tabs.Add(new RadTab(Messages.Properties));
			}
			this.tabStrip.SelectedIndex = 0;
			Controls.Add(this.tabStrip);

			this.multiPage = new RadMultiPage();
			this.multiPage.ID = "multiPage1";
			this.multiPage.SelectedIndex = 0;
			Controls.Add(this.multiPage);

			// Add the content editor
			RadPageView p1;
			if (this.contentEditor != null)
			{
				p1 = new RadPageView();
				this.multiPage.PageViews.Add(p1);

				this.contentEditor.TypeContainer = obj;
				this.contentEditor.HostControl = this;
				this.contentEditor.ValueChanged += new EventHandler<ValueChangedEventArgs>(ContentEditor_ValueChanged);

				p1.Controls.Add((Control)this.contentEditor);

				// Set the received value to the content editor.
				if (!this.isValueSet)
				{
					// Only controls whose type gave a content editor get here, and
					// GetContentEditor checked that they implement IContentContainer.
					this.content = ((IContentContainer)obj).Content;
					this.contentEditor.EditValue(this.content);
					this.isValueSet = true;
				}
			}

			// Add the visual designer
			RadPageView p2;
			if (this.controlDesigner != null)
			{
				p2 = new RadPageView();
				this.multiPage.PageViews.Add(p2);

				this.controlDesigner.DesignedControl = obj;
				this.controlDesigner.HostControl = this;

				p2.Controls.Add(this.controlDesigner);

				this.controlDesigner.PropertyChanged += new EventHandler<EventArgs>(controlDesigner_PropertyChanged);
				this.controlDesigner.CloseWindow += new EventHandler<EventArgs>(controlDesigner_CloseWindow);

				// controlDesigners is looked up by the selected tab index when saving and by the
				// clicked tab index, so each designer must sit at the same position as its page
				// view and tab.
				// The content page has no designer of its own, so its slot holds the visual designer.
				if (this.contentEditor != null)
				{
					this.controlDesigners.Add(this.controlDesigner);
				}
				// With a content editor the list becomes [designer, designer, propertyView] for
				// Content, Basic and Advanced; without one it becomes [designer, propertyView].
				this.controlDesigners.Insert(p2.Index, this.controlDesigner);
			}

			// Add the properties view
			RadPageView pv = new RadPageView();
			this.multiPage.PageViews.Add(pv);

			this.propertyView = new PropertyView();
			this.propertyView.DesignedControl = obj;
			pv.Controls.Add(this.propertyView);

			// With no visual designer the list stays empty, and saving reads the property view
			// directly.
			if (this.controlDesigner != null)
			{
				this.propertyView.PropertyChanged += new EventHandler<EventArgs>(propertyView_PropertyChanged);
				this.controlDesigners.Insert(pv.Index, this.propertyView);
			}

			// Add Submit and Cancel buttons
			commands = new PlaceHolder();
			Controls.Add(commands);

			LinkButton btnSubmit = new LinkButton();
			MonitorChanges.BypassButtons(btnSubmit);
			btnSubmit.CssClass = "CmsButLeft ok";
			btnSubmit.CommandName = "Submit";
			btnSubmit.Command += new CommandEventHandler(Button_Command);
			commands.Controls.Add(btnSubmit);

			HtmlGenericControl btnText = new HtmlGenericControl("strong");
			btnText.Attributes.Add("class", "CmsButRight light");
			btnText.InnerText = Messages.DoneMessage;
			btnSubmit.Controls.Add(btnText);

			commands.Controls.Add(new LiteralControl("<span class=\"cmsorlbl\"> " + Messages.Or + " </span>"));

			// Mirrors the Canceled subscription: a server button raises the event, while the plain
			// anchor only closes the parent window on the client.
			if (this.postbackOnCancel)
			{
				LinkButton btnCancel = new LinkButton();
				MonitorChanges.BypassButtons(btnCancel);
				btnCancel.CssClass = "cmscclcmd";
				btnCancel.Text = Messages.Cancel;
				btnCancel.CommandName = "Cancel";

				btnCancel.Command += new CommandEventHandler(Button_Command);
				commands.Controls.Add(btnCancel);
			}
			else
			{
				HtmlAnchor btnCancel = new HtmlAnchor();
				btnCancel.Attributes.Add("onclick", "javascript:needToConfirm = false;callAjaxFunc = false;");
				btnCancel.Attributes.Add("class", "cmscclcmd");
				btnCancel.InnerText = Messages.Cancel;
				btnCancel.HRef = "javascript:parent.ctrlPropsWin.Close()";
				commands.Controls.Add(btnCancel);
			}

		}

		/// <summary>
		/// Returns an editor only if the control type implements IContentContainer and its Content
		/// property carries a WebEditorAttribute; the first such attribute names the editor type,
		/// which is created by reflection.
		/// </summary>
		private IWebUITypeEditor GetContentEditor()
		{
			if (this.CmsControl != null)
			{
				Type type = this.CmsControl.ControlType;

				if (typeof(IContentContainer).IsAssignableFrom(type))
				{
					// Get the first marked property
					PropertyDescriptor property = TypeDescriptor.GetProperties(type)["Content"];

					if (property != null)
					{
						WebEditorAttribute attribute;
						foreach (Attribute a in property.Attributes)
						{
							if (null != (attribute = a as WebEditorAttribute))
							{
								return (IWebUITypeEditor)Activator.CreateInstance(TypeResolutionService.ResolveType(attribute.EditorTypeName));
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Ends the dialog: on success the parent page refreshes its control list, and on failure
		/// the exception message is shown in place of the editors.
		/// </summary>
		private void CloseWindow(Exception e)
		{
			this.Controls.Clear();

			if (e == null)
			{
				string script = "parent.controlManager.Refresh();";
				Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "refresh", script, true);
			}
			else
			{
				Label l = new Label();
				l.Text = e.Message;
				this.Controls.Add(l);
			}
		}

		/// <summary>
		/// Checks Modify rights on each page holding the control and the template editing right for
		/// each template. Other page kinds are skipped, and with throwException set the first
		/// denial throws.
		/// </summary>
		private bool CheckPermissions(bool throwException)
		{
			// The dialog edits the draft, so the pages whose draft holds the control count too.
			List<IPage> pages = new List<IPage>(this.CmsControl.GetPages());
			foreach (IStagedPage staged in this.CmsControl.GetStagedPages())
				pages.Add(staged.Parent);
			foreach (IPage p in pages)
			{
				// A template's controls need the right that the template screens ask for.
				if (p is ICmsPage || p is IPageTemplate)
				{
					ApplicationPermission pp = p is ICmsPage
						? (ApplicationPermission)new PagePermission((ICmsPage)p, Telerik.Security.Permissions.CrudRights.Modify)
						: new GlobalPermission(GlobalRights.EditTemplates);
					if (throwException)
					{
						pp.Demand();
					}
					else
					{
						// The first page that denies its right ends the check with false. Other
						// pages are skipped.
						if (!pp.CheckDemand())
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Any exception here, including a permission denial, is caught and shown through
		/// CloseWindow.
		/// </summary>
		private void SaveControlChanges()
		{
			try
			{
				CancelEventArgs saveArgs = new CancelEventArgs();
				OnSaving(saveArgs);
				// A handler that cancels skips the save, but the window is still closed below.
				if (!saveArgs.Cancel)
				{
					CheckPermissions(true);

					// Get the control designed.
					Control obj;
					
					if (this.controlDesigner != null)
					{
						// The selected tab picks the designer: tab 2 (Advanced) with a content
						// editor is the property view, and tab 0 or 1 is the visual designer.
						ControlDesignerBase designer = this.controlDesigners[this.tabStrip.SelectedIndex];
						designer.OnSaving();
						obj = designer.DesignedControl;
					}
					else
					{
						// Reads the edited values again, so one that its converter refuses throws here.
						this.propertyView.OnSaving();
						obj = ((ControlDesignerBase)this.propertyView).DesignedControl;
					}

					if (obj is IContentContainer)
					{
						// Set the content selected provider.
						var ctrl = (IContentContainer)obj;
						// The content and provider kept in control state are written onto the
						// control, so edits made in the content editor are saved with it.
						ctrl.Content = this.content;
						if (this.providerName != null)
						{
							ctrl.ProviderName = this.providerName;
						}
					}

					// The stored record is updated from the edited instance before the manager
					// persists it.
					this.CmsControl.SetControl(obj);
					Manager.SaveControl(this.cmsControl);
				}
				

				this.CloseWindow(null);
			}
			catch (Exception ex)
			{
				this.CloseWindow(ex);
			}
		}
		#region Events' Handling

		/// <summary>
		/// Keeps the visual designer in step with edits made in the property grid.
		/// </summary>
		private void propertyView_PropertyChanged(object sender, EventArgs e)
		{
			(this.controlDesigner).Refresh();
		}

		/// <summary>
		/// Keeps the property grid in step with edits made in the visual designer.
		/// </summary>
		private void controlDesigner_PropertyChanged(object sender, EventArgs e)
		{
			this.propertyView.Refresh();
		}

		private void controlDesigner_CloseWindow(object sender, EventArgs e)
		{
			this.SaveControlChanges();
		}

		private void tabStrip_TabClick(object sender, RadTabStripEventArgs e)
		{
			if (this.controlDesigner != null)
			{
				// The clicked tab index matches the controlDesigners slot, so the designer behind
				// the new tab is refreshed.
				this.controlDesigners[e.Tab.Index].Refresh();
			}
		}

		/// <summary>
		/// Keeps the new value and provider in control state and marks the dialog for rebuild, so
		/// the next rebuild seeds the content editor again.
		/// </summary>
		private void ContentEditor_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			if (this.CmsControl != null)
			{
				IContentContainer container = (IContentContainer)this.CmsControl.LoadControl(this.Page);
				container.Content = e.Value;
				container.ProviderName = e.ProviderName;

				this.content = e.Value;
				this.providerName = e.ProviderName;
				this.isValueSet = false;

				this.ChildControlsCreated = false;
			}
		}

		private void Button_Command(object sender, CommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Submit":
					SaveControlChanges();
					break;
				case "Cancel":
					// Handlers run while CmsControl is still set; clearing it afterwards empties
					// ctrlId, so a later rebuild renders nothing.
					OnCanceled(EventArgs.Empty);

					this.CmsControl = null;
					this.CloseWindow(null);
					break;
			}
		}
		#endregion

		private void OnCanceled(EventArgs e)
		{
			// Reads the combined handler from the Events list and does nothing when none are
			// attached.
			EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventCanceledKey];
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void OnSaving(CancelEventArgs e)
		{
			// Handlers can set Cancel on the shared args to stop SaveControlChanges from saving.
			EventHandler<CancelEventArgs> handler = (EventHandler<CancelEventArgs>)Events[EventSavingKey];
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
