// Stand-in for the Telerik.Security library: an editor of the permissions of several secured
// objects (e.g. the CMS services) for one role at a time, rendered as a plain HTML table.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Security.Permissions;

namespace Telerik.Security.WebControls
{
	/// <summary>
	/// A role list, a row per item with Allow/Deny boxes per right, and a Save button that only
	/// unrestricted users may use.
	/// </summary>
	public class ServicesPermissionSet : CompositeControl
	{
		private DropDownList roles;
		private readonly List<CheckBox[]> allowBoxes = new List<CheckBox[]>();
		private readonly List<CheckBox[]> denyBoxes = new List<CheckBox[]>();

		/// <summary>
		/// The secured objects shown, one row each.
		/// </summary>
		public IList<ISecured> Items { get; set; }

		/// <summary>
		/// The caption of a row, instantiated in a container whose DataItem is the item; by
		/// default the item's ServiceName.
		/// </summary>
		[TemplateContainer(typeof(ItemContainer)), PersistenceMode(PersistenceMode.InnerProperty), Browsable(false)]
		public ITemplate ItemTemplate { get; set; }

		/// <summary>
		/// Raised after the permissions were saved.
		/// </summary>
		public event EventHandler Updated;

		private string Provider
		{
			get { return System.Web.Security.Roles.Enabled ? UserManager.Default.RoleProvider.Name : string.Empty; }
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			this.allowBoxes.Clear();
			this.denyBoxes.Clear();

			this.roles = new DropDownList { ID = "roles", AutoPostBack = true, EnableViewState = false };
			if (System.Web.Security.Roles.Enabled)
				this.roles.Items.AddRange(Array.ConvertAll(UserManager.Default.GetAllRoles(), r => new ListItem(r)));
			this.roles.Items.Add("everyone");
			this.Controls.Add(this.roles);

			Table table = new Table();
			this.Controls.Add(table);
			IList<ISecured> items = this.Items ?? new ISecured[0];
			for (int i = 0; i < items.Count; i++)
			{
				TableRow row = new TableRow();
				table.Rows.Add(row);
				TableCell caption = new TableCell();
				row.Cells.Add(caption);
				ItemContainer container = new ItemContainer(items[i], i);
				caption.Controls.Add(container);
				if (this.ItemTemplate != null)
				{
					this.ItemTemplate.InstantiateIn(container);
					container.DataBind();
				}
				else
				{
					PropertyDescriptor name = TypeDescriptor.GetProperties(items[i])["ServiceName"];
					container.Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(name != null ? name.GetValue(items[i]) : items[i])));
				}

				IList<string> keys = items[i].GetRights().Keys;
				CheckBox[] allow = new CheckBox[keys.Count];
				CheckBox[] deny = new CheckBox[keys.Count];
				for (int k = 0; k < keys.Count; k++)
				{
					TableCell cell = new TableCell();
					row.Cells.Add(cell);
					cell.Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(keys[k]) + " "));
					cell.Controls.Add(allow[k] = new CheckBox { Text = "Allow", EnableViewState = false });
					cell.Controls.Add(deny[k] = new CheckBox { Text = "Deny", EnableViewState = false });
				}
				this.allowBoxes.Add(allow);
				this.denyBoxes.Add(deny);
			}

			Button save = new Button { ID = "save", Text = "Save", Enabled = SecurityManager.IsCurrentUserUnrestricted() };
			save.Click += this.Save_Click;
			this.Controls.Add(save);
		}

		private void Save_Click(object sender, EventArgs e)
		{
			if (!SecurityManager.IsCurrentUserUnrestricted())
				throw new SecurityException("Only unrestricted users may change these permissions.");
			for (int i = 0; i < this.allowBoxes.Count; i++)
			{
				int allow = 0, deny = 0;
				for (int k = 0; k < this.allowBoxes[i].Length; k++)
				{
					if (this.allowBoxes[i][k].Checked) allow |= 1 << k;
					if (this.denyBoxes[i][k].Checked) deny |= 1 << k;
				}
				this.Items[i].SetPermissions(allow, deny, this.Provider, this.roles.SelectedValue);
			}
			if (this.Updated != null)
				this.Updated(this, EventArgs.Empty);
		}

		/// <summary>
		/// Shows the selected role's kept permissions.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			this.EnsureChildControls();
			string role = this.roles.SelectedValue.ToLowerInvariant();
			for (int i = 0; i < this.allowBoxes.Count; i++)
			{
				ApplicationPermission kept;
				this.Items[i].GetPermissions(this.Provider).TryGetValue(role, out kept);
				for (int k = 0; k < this.allowBoxes[i].Length; k++)
				{
					this.allowBoxes[i][k].Checked = kept != null && (kept.Grant & (1 << k)) != 0;
					this.denyBoxes[i][k].Checked = kept != null && (kept.Deny & (1 << k)) != 0;
				}
			}
		}

		/// <summary>
		/// Holds a row's caption; DataItem is the secured object.
		/// </summary>
		public class ItemContainer : Control, INamingContainer, IDataItemContainer
		{
			private readonly object dataItem;
			private readonly int index;

			public ItemContainer(object dataItem, int index)
			{
				this.dataItem = dataItem;
				this.index = index;
			}

			public object DataItem
			{
				get { return this.dataItem; }
			}

			public int DataItemIndex
			{
				get { return this.index; }
			}

			public int DisplayIndex
			{
				get { return this.index; }
			}
		}
	}
}
