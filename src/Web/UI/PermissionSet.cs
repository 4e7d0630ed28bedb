/*
 * Edits the allow and deny permissions of one secured object for one role. When data-bound,
 * CreateChildControls takes the first data item as the secured object and rebuilds the rights list
 * from its right keys. It then builds an optional role provider list, a role list, one allow/deny
 * checkbox pair per right, and a save link. SetCheckBoxes reads the role's permission masks into
 * the boxes, with right i mapped to bit 1 << i. Button_Command packs the boxes back into masks in
 * the same order and calls SetPermissions. When no object has been bound, EnsureDataSource asks
 * NeedDataSource handlers for one, and inheritance break/restore links post back through
 * RaisePostBackEvent.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Collections.Generic;
using System.Text;
using Telerik.Security;
using Telerik.Security.Permissions;
using System.Collections;
using Telerik.Cms.Resources;
using System.Web.UI.HtmlControls;
using WebControls = System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Provides an interface for editing permissions.
    /// </summary>
	[ToolboxData("<{0}:PermissionSet runat=server></{0}:PermissionSet>"), DefaultProperty("Text")]
    public class PermissionSet : CompositeDataBoundControl, IPostBackEventHandler
    {
        #region Script
        /// <summary>
        /// Client handler attached to each allow/deny pair. Checking one box clears its partner, so
        /// a right is not shown as both allowed and denied in the browser. A disabled partner, one
        /// locked by inheritance or a special role, is left as it is.
        /// </summary>
        private const string script = @"
function CheckBoxHandler(sender, target){
    var targetCheck = document.getElementById(target);
    if (!targetCheck.disabled && sender.checked){
        targetCheck.checked = false;
    }
}
";
        #endregion
        #region Delegates
        /// <summary>
        /// Backing delegates for the Changed and NeedDataSource events, exposed through the custom
        /// add/remove accessors below.
        /// </summary>
        private EventHandler<EventArgs> changed;
        private EventHandler<SecuredObjectEventArgs> needDataSource;
        #endregion

        #region Properties & variables
        /// <summary>
        /// Right keys in display order. A key's position is its bit in the permission masks: index
        /// 0 is bit 1, index 1 is bit 2, and so on. The array is kept in control state so the rows
        /// survive postbacks.
        /// </summary>
        private string[] rights;

        private enum InheritModes
        { 
            NotSet = 0,
            CanNotInherit = 1,
            NoParent = 2,
            CanInherit = 3 
        }

        private string faq = null;
        private InheritModes inheritMode = InheritModes.NotSet;

        private WebControls.CheckBox[] allowBoxes = null;
        private WebControls.CheckBox[] denyBoxes = null;
        private WebControls.DropDownList providers = null;
        private WebControls.DropDownList roles = null;
        private WebControls.DropDownList rolesCopy = null;  
        private LinkButton submit = null;
        /// <summary>
        /// The secured object being edited. It is either the first item of the data source or the
        /// object a NeedDataSource handler supplies.
        /// </summary>
        private ISecuredBase secObj;

        /// <summary>
        /// Set only by inheritsBox_CheckedChanged. When true, Button_Command recomputes the
        /// checkboxes after saving.
        /// </summary>
        private bool refreshNeeded = false;

        private HtmlGenericControl inheritanceDivBottom;
        private HtmlGenericControl noteMessage;
        

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>The caption.</value>
        [
        Category("Appearance"), 
        Localizable(true),
        DefaultValue(""),
        Bindable(true)
        ]
        public string Caption
        {
            get
            {
                // Null when never set, so the getter reports an empty string and
                // CreateChildControls adds no h2 header.
                string caption = (string)ViewState["Caption"];
                if (caption != null)
                    return caption;
                else
                    return string.Empty;
            }
            set
            {
                ViewState["Caption"] = value;
            }
        }

        /// <summary>
        /// Gets the note text.
        /// </summary>
        /// <value>The note text.</value>
        [
        DefaultValue(""),
        Category("Appearance"),
        Localizable(true),
        Bindable(true)
        ]
        public string Note
        {
            get
            {
                string note = (string)ViewState["Note"];
                if (note != null)
                    return note;
                else
                    return string.Empty;
            }
            set
            {
                ViewState["Note"] = value;
            }
        }


        private HtmlGenericControl inheritanceDiv;
        /// <summary>
        /// Gets or sets the right names.
        /// </summary>
        /// <value>The right names.</value>
        [
        Category("Appearance"), 
        DefaultValue(""), 
        Bindable(true),
        Localizable(true)
        ]
        public string RightNames
        {
            get
            {
                if (rights != null)
                    return String.Join(", ", rights);
                else
                    return string.Empty;
            }
            // Splits a comma-separated list and trims each entry, so "View, Edit ,Delete" becomes
            // {"View","Edit","Delete"}. Null or empty clears the rights, and then no checkbox
            // table is built. Entries are not deduplicated, and the empty piece in "View,,Edit"
            // stays as an empty key.
            set
            {
                if (string.IsNullOrEmpty(value))
                    rights = null;
                else
                {
                    rights = value.Split(',');
                    for (int i = 0; i < rights.Length; i++)
                        rights[i] = rights[i].Trim(); 
                }
            }
        }

        /// <summary>
        /// Gets or sets the rights.
        /// </summary>
        /// <value>The rights.</value>
        [
        Bindable(false)
        ]
        public string[] Rights
        {
            get { return rights; }
            set { rights = value; }
        }

        /// <summary>
        /// Stores the selected role provider name in the control viewstate.
        /// </summary>
        public string SelectedProvider
        {
            get
            {
                // An empty string means no choice has been made yet, and BindRoleProviders then
                // uses UserManager's default role provider.
                object state = ViewState["SelectedProvider"];
                if (state != null)
                    return (string)state;
                else
                    return string.Empty;
            }
            set
            {
                ViewState["SelectedProvider"] = value;
            }
        }

        /// <summary>
        /// Stores the selected role in the control viewstate.
        /// </summary>
        public string SelectedRole
        {
            get
            {
                // Kept in view state so BindRoles can reselect the same role after rebinding the
                // list. providers_SelectedIndexChanged clears it.
                object state = ViewState["SelectedRole"];
                if (state != null)
                    return (string)state;
                else
                    return string.Empty;
            }
            set
            {
                ViewState["SelectedRole"] = value;
            }
        }

        public string FaqText
        {
            get { return faq; }
            set { faq = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
        
        #endregion

        #region Overrides
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Uses "mainForm" when no CssClass is set. Only this class attribute is added, because
            // the base implementation is not called.
            writer.AddAttribute(HtmlTextWriterAttribute.Class, string.IsNullOrEmpty(CssClass) ? "mainForm" : CssClass);
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (Page != null)
            {
                // Without this registration ASP.NET would not call SaveControlState and
                // LoadControlState, and the rights list would not come back on postback.
                Page.RegisterRequiresControlState(this);
                // The type and key pair lets the script block register once per page, even when
                // several instances are on it.
                Page.ClientScript.RegisterClientScriptBlock(typeof(PermissionSet), "checkboxhandler", script, true);
            }
        }

        protected override object SaveControlState()
        {
            // Only the rights array is persisted, and LoadControlState reads it back from index 0,
            // so both methods must keep the same layout.
            return new object[] { rights };
        }

        protected override void LoadControlState(object savedState)
        {
            object[] states = (object[])savedState;

            rights = (string[])states[0];
        }

        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            // The return value counts the data items used: 1 when the source yields at least one
            // item, otherwise 0. Items after the first are ignored.
            int count = 0;

            if (dataSource != null)
            {
                IEnumerator enumerator = dataSource.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    count = 1;
                    secObj = (ISecuredBase)enumerator.Current;
                }

                // On data binding, the rights list is rebuilt from the secured object's right
                // keys. Control state then keeps it, so the checkbox rows can be recreated on
                // postback without the data source. An empty data source leaves secObj null and the
                // rights as they are.
                if (dataBinding && secObj != null)
                {
                    List<string> rightNames = new List<string>(((ISecured)secObj).GetRights().Keys);
                    rights = rightNames.ToArray();
                }
            }

            if (!string.IsNullOrEmpty(Caption))
            {
                HtmlGenericControl headerControl = new HtmlGenericControl("h2");
                headerControl.InnerText = Caption;
                Controls.Add(headerControl);
            }

            inheritanceDiv = new HtmlGenericControl("div");
            inheritanceDiv.Attributes.Add("class", "inheritance set"); 
            Controls.Add(inheritanceDiv);

            inheritanceDivBottom = new HtmlGenericControl("div");
            inheritanceDivBottom.Attributes.Add("class", "bottom");
            inheritanceDivBottom.Controls.Add(new HtmlGenericControl("div"));
            Controls.Add(inheritanceDivBottom);

            HtmlGenericControl moduleSettingsSet = new HtmlGenericControl("fieldset");
            moduleSettingsSet.Attributes.Add("class", "set");
            Controls.Add(moduleSettingsSet);

            HtmlGenericControl content = new HtmlGenericControl("ol");
            content.Attributes.Add("class", "setIn");
            moduleSettingsSet.Controls.Add(content);

            // Numbers the step CSS classes. With a provider list the steps are step1 to step3;
            // without it, the role list is step1 and the permissions are step2.
            int itemscount = 0; //counts step divs
            
            HtmlGenericControl li;
            HtmlGenericControl h3;
           
            // The provider step appears only when more than one role provider exists. Otherwise
            // providers stays null, and GetSelectedProvider and BindRoleProviders fall back to the
            // default provider.
            if (Roles.Providers.Count > 1)
            {
                li = new HtmlGenericControl("li");
                li.Attributes.Add("class", "clearfix step" + (++itemscount));
                content.Controls.Add(li);
                
                h3 = new HtmlGenericControl("h3");
                h3.InnerText = Messages.SelectRoleProvider;
                li.Controls.Add(h3);
                
                providers = new DropDownList();
                providers.ID = "providersList";
                providers.AutoPostBack = true;
                providers.SelectedIndexChanged += new EventHandler(providers_SelectedIndexChanged);
                li.Controls.Add(providers);
            }

            li = new HtmlGenericControl("li");
            li.Attributes.Add("class", "clearfix step" + (++itemscount));
            content.Controls.Add(li);

            h3 = new HtmlGenericControl("h3");
            h3.InnerText = Messages.SelectRole;
            li.Controls.Add(h3);

            roles = new DropDownList();
            roles.ID = "rolesList";
            roles.AutoPostBack = true;
            // AutoPostBack posts back as soon as the role changes, so list_SelectedIndexChanged
            // can reload the checkboxes for the new role.
            roles.SelectedIndexChanged += new EventHandler(list_SelectedIndexChanged);
            li.Controls.Add(roles);

            li = new HtmlGenericControl("li");
            li.Attributes.Add("class", "setPerm check step" + (++itemscount));
            content.Controls.Add(li);

            h3 = new HtmlGenericControl("h3");
            h3.InnerText = Messages.SetPermissionsForRole;
            li.Controls.Add(h3);

            if (rights != null)
            {
                HtmlGenericControl table = new HtmlGenericControl("table");
                li.Controls.Add(table);

                HtmlGenericControl tableBody = new HtmlGenericControl("tbody");
                table.Controls.Add(tableBody);

                // allowBoxes[i] and denyBoxes[i] hold the pair for rights[i]. SetCheckBoxes and
                // Button_Command both turn that index into bit 1 << i.
                allowBoxes = new WebControls.CheckBox[rights.Length];
                denyBoxes = new WebControls.CheckBox[rights.Length];

                for (int i = 0; i < rights.Length; i++)
                {
                    HtmlGenericControl tr = new HtmlGenericControl("tr");
                    tableBody.Controls.Add(tr);

                    HtmlGenericControl rightText = new HtmlGenericControl("th");
                    rightText.InnerText = GetRightName(rights[i]);
                    tr.Controls.Add(rightText);

                    HtmlGenericControl tdContainer = new HtmlGenericControl("td");
                    tr.Controls.Add(tdContainer);
                    var b = new WebControls.CheckBox();
                    b.Text = Messages.Allow;
                    tdContainer.Controls.Add(b);
                    this.allowBoxes[i] = b;

                    tdContainer = new HtmlGenericControl("td");
                    tr.Controls.Add(tdContainer);
                    var c = new WebControls.CheckBox();
                    c.Text = Messages.Deny;
                    tdContainer.Controls.Add(c);
                    this.denyBoxes[i] = c;

                    // Each box's click handler receives its partner's client ID so CheckBoxHandler
                    // can uncheck the partner. Both boxes are already in the control tree when the
                    // IDs are read.
                    b.Attributes.Add("onclick", string.Format("CheckBoxHandler(this, '{0}')", c.ClientID));
                    c.Attributes.Add("onclick", string.Format("CheckBoxHandler(this, '{0}')", b.ClientID));
                }

                if (!string.IsNullOrEmpty(Note))
                {
                    noteMessage = new HtmlGenericControl("p");
                    noteMessage.InnerText = Note;
                    // The note sits inside the table and is shown only while saving is enabled.
                    // OnPreRender toggles it together with the submit button.
                    table.Controls.Add(noteMessage);
                }
            }

            HtmlGenericControl bottomDiv = new HtmlGenericControl("div");
            bottomDiv.Attributes.Add("class", "bottom");
            bottomDiv.Controls.Add(new HtmlGenericControl("div"));
            Controls.Add(bottomDiv);

            HtmlGenericControl buttonArea = new HtmlGenericControl("p");
            buttonArea.Attributes.Add("class", "button_area");
            Controls.Add(buttonArea);

            submit = new LinkButton();
            submit.CommandName ="Submit";
            // Button_Command acts only on the "Submit" command name set above.
            submit.Command += new CommandEventHandler(Button_Command);
            HtmlGenericControl strong = new HtmlGenericControl("strong");
            strong.Attributes.Add("class", "CmsButRight dark");
            strong.InnerText = Messages.SaveChanges2;
            submit.Controls.Add(strong);
            buttonArea.Controls.Add(submit);

            // Dropdown contents are bound only while data-binding. On postback the dropdowns rely
            // on their own view state for their items.
            if ( dataBinding )
            {
                BindRoleProviders();
            }
           
            return count;
        }
        #endregion

        #region Private
        private void BindRoleProviders()
        {
            // Falls back to UserManager's default role provider when none was chosen.
            // GetSelectedProvider uses the same default, so both agree when there is no provider
            // list.
            string currentProvider = string.IsNullOrEmpty(SelectedProvider)
                                         ? UserManager.Default.RoleProvider.Name
                                         : SelectedProvider;
            if(providers != null)
            {
                providers.Items.Clear(); 
            
                foreach (RoleProvider provider in Roles.Providers)
                {
                    WebControls.ListItem item = new WebControls.ListItem(provider.Name);
                    providers.Items.Add(item);
                    // Provider names are compared ignoring case.
                    if (provider.Name.Equals(currentProvider,StringComparison.OrdinalIgnoreCase))
                        item.Selected = true;
                }
            }    

            // Roles are bound whether or not the provider dropdown exists.
            BindRoles(currentProvider);
        }

        private void BindRoles(string provider)
        {
            roles.DataSource = Roles.Providers[provider].GetAllRoles();
            roles.DataBind();

            // "everyone" is appended after the provider's roles, and "owner" is added only for
            // objects that implement IOwnership. SetCheckBoxes treats both names specially.
            roles.Items.Add(new WebControls.ListItem("everyone"));

            if( secObj is IOwnership )
                roles.Items.Add( new WebControls.ListItem("owner"));

            // The earlier role is reselected only if the new list still contains it. Otherwise the
            // dropdown's default selection stays.
            if (!string.IsNullOrEmpty(SelectedRole))
            {
                WebControls.ListItem selItem = roles.Items.FindByValue(SelectedRole);
                if (selItem != null)
                    selItem.Selected = true;
            }

            SetCheckBoxes();
        }

        private void providers_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedProvider = providers.SelectedValue;
            // The old role may not exist under the new provider, so the stored choice is dropped
            // before the roles are rebound.
            SelectedRole = null;

            this.BindRoles(providers.SelectedValue);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
          
            // Null when child controls were never created, and then nothing here is adjusted.
            if (inheritanceDiv != null)
            {
                if (CanInherit)
                {
                    inheritanceDiv.Visible = true;

                    // The resource message is a format string whose placeholder receives the
                    // postback script. Clicking the rendered link posts "Break" or "Inherit" to
                    // RaisePostBackEvent.
                    if (secObj.InheritsPermissions)
                        inheritanceDiv.InnerHtml = string.Format(Messages.PageInheritance_BreakeMsg, Page.ClientScript.GetPostBackEventReference(this, "Break"));
                    else
                        inheritanceDiv.InnerHtml = string.Format(Messages.PageInheritance_InheritMsg, Page.ClientScript.GetPostBackEventReference(this, "Inherit"));
                }
                else
                    inheritanceDiv.Visible = false;

                this.inheritanceDivBottom.Visible = inheritanceDiv.Visible;

                // Among these methods, submit.Enabled is set only by SetCheckBoxes, which turns it
                // off for an unrestricted role. The "disable" class and the hidden note follow
                // that flag.
                if (submit.Enabled)
                {
                    submit.CssClass = "CmsButLeft okdark";

                    if (noteMessage != null)
                        noteMessage.Visible = true;
                }
                else
                {
                    submit.CssClass = "CmsButLeft okdark disable";

                    if (noteMessage != null)
                        noteMessage.Visible = false;
                }

            }
        }
               

        private void inheritsBox_CheckedChanged(object sender, EventArgs e)
        {
            refreshNeeded = true;
        }

        private string GetRightName(string key)
        {
            // Looks up a display name under "PagePerm_" plus the right key, for example
            // "PagePerm_View" for "View". When the resource is missing or empty, the raw key is
            // shown.
            var fromResources = Messages.ResourceManager.GetString("PagePerm_" + key);
            return string.IsNullOrEmpty(fromResources)?key:fromResources;
        }

        private bool CanInherit
        {
            // Can raise NeedDataSource through EnsureDataSource. Inheritance is offered only for
            // an object that has a parent.
            get { return EnsureDataSource() && secObj.Parent != null; }
        }

        /// <summary>
        /// Sets the check boxes appropriately,
        /// there are multiple steps inside this:
        /// 1. Compute the permissions of the selected role,
        /// set the checkboxes
        /// 2. if the inheritance check box is checked 
        ///     Compute the inherited permission of the
        ///     selected role and apply them on the checkboxes,
        ///     disabling the useless ones.
        /// </summary>
        private void SetCheckBoxes()
        {
           
            // Leaves the boxes untouched when no secured object can be obtained.
            if (!EnsureDataSource()) return;

            int bit = 1; // start from the first bit, that has the value of 1
            string provider = GetSelectedProvider();
            string selectedRole = roles.SelectedValue;

            bool isOwner = false;

            ApplicationPermission thisRole = null;
            ApplicationPermission fromParent = null;
            int everyoneDeny = -1;
            

            IDictionary<string, ApplicationPermission> securityCollection = secObj.GetPermissions(provider);
            // An unrestricted role gets an unrestricted permission and skips the
            // stored-permission, special-role and inheritance steps.
            if (UserManager.IsRoleUnrestricted(provider, selectedRole))
                thisRole = new ApplicationPermission(System.Security.Permissions.PermissionState.Unrestricted);
            else
            {
                ApplicationPermission p = null;
                // Stored permissions are looked up by the lower-cased role name.
                if (securityCollection.TryGetValue(selectedRole.ToLower(), out p))
                    thisRole = p.Union(thisRole);
                
                //special roles - owner, everyone...
                if (selectedRole.Equals("owner") && secObj is IOwnership)
                {
                    // An owner with no stored entry starts from the object's DefaultOwnerRights.
                    if (thisRole == null) thisRole = new ApplicationPermission(((IOwnership)secObj).DefaultOwnerRights, 0);
                    // For "owner" and "everyone", isOwner later clears and locks every deny box.
                    isOwner = true;
                }
                else if (selectedRole.Equals("everyone"))
                {
                    isOwner = true;
                }
                else if (securityCollection.TryGetValue("everyone", out p)) everyoneDeny = p.Grant;

           

                // While the object inherits, the parent's permission for this role is merged with
                // the parent's everyone permission. Bits in the result lock the matching boxes
                // below.
                if (secObj.InheritsPermissions && secObj.Parent != null)
                {
                    fromParent = secObj.Parent.GetPermission(provider, selectedRole);
                    fromParent = fromParent.Union(secObj.Parent.GetPermission(provider, "everyone"));
                }
            }
            // A role with nothing stored still gets a permission object, so the mask tests below
            // have something to read.
            if (thisRole == null) thisRole = new ApplicationPermission();

            var isUnrestricted = thisRole.IsUnrestricted();
            // Worked example: rights {View, Edit, Delete} map to bits 1, 2 and 4. Grant 5 and Deny
            // 2 check Allow for View and Delete, and Deny for Edit.
            for (int i = 0; i < rights.Length; i++)
            {
                var ab = this.allowBoxes[i];
                var db = this.denyBoxes[i];

                if (isUnrestricted)
                {
                    ab.Checked = true;
                    ab.Enabled = false;
                    db.Checked = false;
                    db.Enabled = false;
                    continue;
                }
                //turning on and off each checkbox depending on the permission
                ab.ToolTip = db.ToolTip = string.Empty;
                ab.Enabled = db.Enabled = true;
                ab.Checked = (thisRole.Grant & bit) == bit;
                db.Checked = (thisRole.Deny & bit) == bit;

                //try hard to find a way to disable the useless checkboxes

                if (fromParent != null)
                {
                    // Parent bits override the role's own state. A set bit is shown checked,
                    // locked and marked as inherited.
                    if ((fromParent.Grant & bit) == bit)
                    {
                        ab.Checked = true;
                        ab.Enabled = false;
                        ab.ToolTip = Messages.InheritFromParent;
                    }

                    if ((fromParent.Deny & bit) == bit)
                    {
                        db.Checked = true;
                        db.Enabled = false;
                        db.ToolTip = Messages.InheritFromParent;
                    }
                }

                // A bit granted to everyone is shown as allowed and locked for other roles, and an
                // inherited tooltip already set takes precedence. The > 0 test excludes the -1 "no
                // entry" marker.
                if (everyoneDeny > 0 && (everyoneDeny & bit) == bit)
                {
                    ab.Checked = true;
                    ab.Enabled = false;
                    if (ab.ToolTip.Length == 0) ab.ToolTip = Messages.SetForEveryoneRole;

                }

                if (isOwner)
                {
                    db.Checked = false;
                    db.Enabled = false;
                }
                bit <<= 1;
            }

            // Saving is turned off for unrestricted roles, whose boxes are all locked. OnPreRender
            // then renders the button as disabled.
            submit.Enabled = !thisRole.IsUnrestricted();
        }

        string GetSelectedProvider()
        {
            // Mirrors BindRoleProviders: without a provider dropdown, the default role provider is
            // used.
            return providers == null ? UserManager.Default.RoleProvider.Name : providers.SelectedValue;
        }

        /// <summary>
        /// Tries to call the DataSource property in case it's not set yet.
        /// </summary>
        /// <returns><c>true</c> if datasource is set or set via the event</returns>
        private bool EnsureDataSource()
        {
            // Handlers are asked only while secObj is null, and a non-null answer is cached. The
            // method returns false when no handler supplies an object.
            if (secObj == null)
            {
                SecuredObjectEventArgs e = new SecuredObjectEventArgs();
                OnNeedDataSource(e);
                secObj = e.SecuredObject;

                if (secObj == null) return false;
            }

            return true;
        }

        /// <summary>
        /// Raised after permissions are saved and after inheritance is broken or restored.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            if (changed != null)
                changed(this, e);
        }

        protected void OnNeedDataSource(SecuredObjectEventArgs e)
        {
            if (needDataSource != null)
                needDataSource(this, e);
        }


        void list_SelectedIndexChanged(object sender, EventArgs e)
        {
            //load the corresponding right set
            SetCheckBoxes();
            // Remembered so a later BindRoles call reselects this role.
            SelectedRole = roles.SelectedValue;
        }


        void Button_Command(object sender, CommandEventArgs e)
        {
            if (e.CommandName == "Submit")
            {
                if (!EnsureDataSource()) return;

                // Packs the boxes into masks in the bit order SetCheckBoxes reads. For example,
                // Allow checked on rows 0 and 2 gives allow = 1 | 4 = 5.
                int allow = 0;
                int deny = 0;
                int bit = 1;

                //get the submitted checkboxes
                for (int i = 0; i < rights.Length; i++)
                {
                    if (allowBoxes[i].Checked) allow |= bit;
                    if (denyBoxes[i].Checked) deny |= bit;

                    bit *= 2;
                }

                // Saves the masks for the provider and role currently shown, then notifies Changed
                // subscribers.
                secObj.SetPermissions(allow, deny, GetSelectedProvider(), roles.SelectedValue); 
                OnChanged(EventArgs.Empty);

                if (refreshNeeded) this.SetCheckBoxes();
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Occurs when permissions are changed.
        /// </summary>
        public event EventHandler<EventArgs> Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }

        /// <summary>
        /// Occurs when the DataSource property is needed.
        /// </summary>
        public event EventHandler<SecuredObjectEventArgs> NeedDataSource
        {
            add { needDataSource += value; }
            remove { needDataSource -= value; }
        }

        #endregion

        #region IPostBackEventHandler Members

        public void RaisePostBackEvent(string eventArgument)
        {
            // Ignored when no secured object or no parent is available.
            if(!CanInherit) return;

            if (eventArgument == "Break")
            {
                //breaking
                secObj.BreakInheritance(true);
            }
            else if (eventArgument == "Inherit")
            {
                secObj.SetInheritance();
               
            }
            else return;
            OnChanged(EventArgs.Empty);
            // The checkboxes are recomputed because breaking or restoring inheritance changes
            // which bits come from the parent.
            SetCheckBoxes();
        }

        #endregion
    }
}
