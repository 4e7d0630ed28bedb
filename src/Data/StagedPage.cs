/*
 * Holds one language's content of a CMS page and the controls placed on it, reading and writing
 * every value through a Fields wrapper of a data row. StagedPage loads its control list lazily.
 * AddControl, MoveControl, RemoveControl, SetTemplate and CopyFromLanguage change the list or the
 * fields, renumber the affected containers, and then ask the provider to store the content.
 * CmsWebControl keeps a control as a type name or ascx path, plus property values encoded as a URL
 * query, and rebuilds a live control from them through TypeDescriptor. CmsUrl and HeaderControl
 * are smaller wrappers; HeaderControl keeps its attributes in the same query encoding.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// One content of a page in one language: the published content, the staged copy or a history
	/// version. Control changes are stored at once, or by SavePage while the page is not stored.
	/// </summary>
	public class StagedPage : IStagedPage
	{
		/// <summary>
		/// Owning page; supplies the ID, the provider and the isNew flag that decides whether
		/// controls are loaded.
		/// </summary>
		internal PageBase page;
		/// <summary>
		/// Field values of this content row; Reload replaces them as a whole.
		/// </summary>
		internal Fields v;
		/// <summary>
		/// Null until ControlList first reads it; Reload clears it and CopyFromLanguage replaces
		/// it.
		/// </summary>
		internal List<ICmsWebControl> controls;
		/// <summary>
		/// Cache of the resolved template, checked against the TemplateID field on each read.
		/// </summary>
		private IPageTemplate template;

		internal StagedPage(PageBase page, Fields v)
		{
			this.page = page;
			this.v = v;
		}

		internal int Kind
		{
			get { return this.v.Get<int>("Kind"); }
		}

		internal void Reload(System.Data.DataRow row)
		{
			// Dropping the cached controls makes the next ControlList read load them again for the
			// new row's ID.
			this.v = new Fields(row);
			this.controls = null;
		}

		public Guid ID
		{
			get { return this.page.ID; }
		}

		public int LangID
		{
			get { return this.v.Get<int>("LangID"); }
		}

		public CmsProvider CmsProvider
		{
			get { return this.page.provider; }
		}

		public string Theme
		{
			get { return this.v.Str("Theme"); }
			set { this.v["Theme"] = value ?? string.Empty; }
		}

		public string MasterPage
		{
			get { return this.v.Str("MasterPage"); }
			set { this.v["MasterPage"] = value ?? string.Empty; }
		}

		/// <summary>
		/// Null when no template is set or it no longer exists.
		/// </summary>
		public IPageTemplate Template
		{
			get
			{
				Guid id = this.v.Get<Guid>("TemplateID");
				// The cache is rebuilt whenever the field differs, as after SetTemplate or
				// CopyFromLanguage write TemplateID directly. An empty Guid gives null without
				// asking the provider, and a page that is not an IPageTemplate also gives null.
				if (this.template == null || this.template.ID != id)
					this.template = id == Guid.Empty ? null : this.page.provider.GetPage(id, false) as IPageTemplate;
				return this.template;
			}
			set
			{
				this.template = value;
				// Only the field is written; unlike SetTemplate, this setter does not call
				// StoreContent.
				this.v["TemplateID"] = value == null ? Guid.Empty : value.ID;
			}
		}

		public int Version
		{
			get { return this.v.Get<int>("Version"); }
			set { this.v["Version"] = value; }
		}

		/// <summary>
		/// Ordered by Ordinal, which counts from 0 in each container.
		/// </summary>
		public IList<ICmsWebControl> Controls
		{
			get { return this.ControlList; }
		}

		private List<ICmsWebControl> ControlList
		{
			// A new page has no stored controls, so it starts with an empty list; otherwise the
			// provider loads them by this row's ID. The list is cached, so later additions stay in
			// it.
			get { return this.controls ?? (this.controls = this.page.isNew ? new List<ICmsWebControl>() : this.page.provider.LoadControls(this.v.ID)); }
		}

		public bool IsCheckedOut
		{
			// The same stored flag as Locked.
			get { return this.Locked; }
		}

		public bool Locked
		{
			get { return this.v.Get<bool>("Locked"); }
			set { this.v["Locked"] = value; }
		}

		public string Modifier
		{
			get { return this.v.Str("Modifier"); }
			set { this.v["Modifier"] = value ?? string.Empty; }
		}

		public DateTime DateModified
		{
			get { return this.v.Get<DateTime>("DateModified"); }
		}

		public IPage Parent
		{
			get { return this.page; }
		}

		public void Rollback()
		{
			// The check-in and check-out operations are carried out by the provider, which
			// receives this content.
			this.page.provider.Rollback(this);
		}

		public void CheckIn()
		{
			this.page.provider.CheckIn(this);
		}

		public IStagedPage CheckOut()
		{
			return this.page.provider.CheckOut(this);
		}

		public void UndoCheckOut()
		{
			this.page.provider.UndoCheckOut(this);
		}

		public void MoveControl(ICmsWebControl control, string containerId, int ordinal)
		{
			this.MoveControl(control.ID, containerId, ordinal);
		}

		public void MoveControl(Guid id, string containerId, int ordinal)
		{
			// Only a control already in this content can be moved; an unknown id is ignored and
			// nothing is stored.
			ICmsWebControl control = this.ControlList.Find(item => item.ID == id);
			if (control != null)
				this.Insert(containerId, (CmsWebControl)control, ordinal);
		}

		public void AddControl(string containerId, string url, string controlId)
		{
			// An ordinal of -1 appends the control, because Number places any negative ordinal
			// last.
			this.AddControl(containerId, url, -1, controlId);
		}

		public void AddControl(string containerId, string url, int ordinal, string controlId)
		{
			CmsWebControl control = this.NewControl(controlId);
			// IsAscx tells ControlType and LoadControl to read TypeName as a virtual path.
			control.IsAscx = true;
			control.TypeName = url;
			this.Insert(containerId, control, ordinal);
		}

		public void AddControl(string containerId, Type type, string controlId)
		{
			this.AddControl(containerId, type, -1, controlId);
		}

		public void AddControl(string containerId, Type type, int ordinal, string controlId)
		{
			CmsWebControl control = this.NewControl(controlId);
			// The ControlType setter clears IsAscx and writes the assembly-qualified name.
			control.ControlType = type;
			this.Insert(containerId, control, ordinal);
		}

		public void AddControl(string containerId, Control control)
		{
			// control.ID becomes the name; NewControl turns a null name into an empty one.
			this.AddControl(containerId, control.ID, control);
		}

		/// <summary>
		/// Keeps a live control, by its ascx path when it is a user control, with its property values.
		/// </summary>
		public void AddControl(string containerId, string name, Control control)
		{
			CmsWebControl item = this.NewControl(name);
			UserControl userControl = control as UserControl;
			// A user control without a virtual path, such as one built in code, is kept by its CLR
			// type instead.
			if (userControl != null && !string.IsNullOrEmpty(userControl.AppRelativeVirtualPath))
			{
				item.IsAscx = true;
				item.TypeName = userControl.AppRelativeVirtualPath;
			}
			else
				item.ControlType = control.GetType();
			item.SetControl(control);
			// SetControl may overwrite Name with control.ID, so the given name is written again
			// after it.
			item.Name = name;
			this.Insert(containerId, item, -1);
		}

		public void AddControl(string containerId, ICmsWebControl cmsControl)
		{
			this.AddControl(containerId, cmsControl, -1);
		}

		/// <summary>
		/// Adds a copy of the control, under a new id.
		/// </summary>
		public void AddControl(string containerId, ICmsWebControl cmsControl, int ordinal)
		{
			// The clone gets a new Guid and a copy of the properties; the source control is left
			// where it was.
			this.Insert(containerId, ((CmsWebControl)cmsControl).Clone(), ordinal);
		}

		public void RemoveControl(ICmsWebControl control)
		{
			this.RemoveControl(control.ID);
		}

		public void RemoveControl(Guid id)
		{
			ICmsWebControl control = this.ControlList.Find(item => item.ID == id);
			if (control == null)
				return;
			this.ControlList.Remove(control);
			// Renumbers the remaining controls of that container. For example, ordinals 0, 1, 2
			// with 1 removed become 0, 1.
			this.Number(control.ContainerID, null, 0);
			this.page.provider.StoreContent(this);
		}

		public void SetTemplate(Guid templateId, string theme)
		{
			// The Template getter sees the changed id on its next read and reloads the template.
			this.v["TemplateID"] = templateId;
			this.Theme = theme;
			this.page.provider.StoreContent(this);
		}

		/// <summary>
		/// Takes the template, theme, master page and controls of another language version.
		/// </summary>
		public void CopyFromLanguage(int langID)
		{
			StagedPage source = this.page.provider.GetLanguageContent(this.page, langID);
			// When that language has no content, this content stays as it is and nothing is
			// stored.
			if (source == null)
				return;
			// Only these three fields are copied; Version, Locked and Modifier keep their own
			// values.
			foreach (string name in new string[] { "TemplateID", "Theme", "MasterPage" })
				this.v[name] = source.v[name];
			// Each control is cloned under a new id, and the clones replace this content's current
			// list.
			this.controls = source.ControlList.ConvertAll<ICmsWebControl>(control => ((CmsWebControl)control).Clone());
			this.page.provider.StoreContent(this);
		}

		private CmsWebControl NewControl(string name)
		{
			// The row takes its columns from the empty Controls schema; ContainerID and Ordinal
			// are filled in later by Insert.
			Fields fields = new Fields(CmsSchema.Empty.Tables["Controls"]);
			fields["ID"] = Guid.NewGuid();
			fields["Name"] = name ?? string.Empty;
			return new CmsWebControl(this.page.provider, fields);
		}

		private void Insert(string containerId, CmsWebControl control, int ordinal)
		{
			// The old container is read before removal so that its remaining controls can be
			// renumbered to close the gap. For example, moving A from A0, B1, C2 to ordinal 2
			// first gives B0, C1, then B0, C1, A2.
			string oldContainer = control.ContainerID;
			this.ControlList.Remove(control);
			this.Number(oldContainer, null, 0);
			control.f["ContainerID"] = containerId;
			this.Number(containerId, control, ordinal);
			this.page.provider.StoreContent(this);
		}

		/// <summary>
		/// Numbers the controls of a container from 0, putting control, when given, at ordinal (last
		/// when out of range).
		/// </summary>
		private void Number(string containerId, CmsWebControl control, int ordinal)
		{
			List<ICmsWebControl> all = this.ControlList;
			// Container ids are matched without regard to case.
			List<ICmsWebControl> zone = all.FindAll(item => string.Equals(item.ContainerID, containerId, StringComparison.OrdinalIgnoreCase));
			if (control != null)
			{
				// An ordinal below 0 or above the count appends. For example, with 3 controls,
				// ordinal 7 becomes 3.
				zone.Insert(ordinal < 0 || ordinal > zone.Count ? zone.Count : ordinal, control);
				// Insert has already removed the control from the list, so it appears in the list
				// only once.
				all.Add(control);
			}
			for (int i = 0; i < zone.Count; i++)
				((CmsWebControl)zone[i]).f["Ordinal"] = i;
			// The sort uses Ordinal alone across all containers, so controls of different
			// containers with equal ordinals may come in any order among themselves.
			all.Sort((x, y) => x.Ordinal.CompareTo(y.Ordinal));
		}
	}

	/// <summary>
	/// A control kept by its type name or ascx path, its id and the values of its properties.
	/// </summary>
	public class CmsWebControl : ICmsWebControl
	{
		/// <summary>
		/// Used by Clone and by the owner lookups in GetPages and GetStagedPages.
		/// </summary>
		internal DefaultCmsProvider provider;
		internal Fields f;
		/// <summary>
		/// Parsed from the Properties field; changes stay here until Encode turns them back into
		/// text.
		/// </summary>
		private NameValueCollection properties;
		/// <summary>
		/// Resolved type; cleared when TypeName changes.
		/// </summary>
		private Type type;

		internal CmsWebControl(DefaultCmsProvider provider, Fields f)
		{
			this.provider = provider;
			this.f = f;
			this.properties = HttpUtility.ParseQueryString(f.Str("Properties"));
		}

		public Guid ID
		{
			get { return this.f.ID; }
			set { this.f["ID"] = value; }
		}

		public string Name
		{
			get { return this.f.Str("Name"); }
			set { this.f["Name"] = value ?? string.Empty; }
		}

		public int Ordinal
		{
			// There is no setter; StagedPage.Number writes the ordinal through f.
			get { return this.f.Get<int>("Ordinal"); }
		}

		public string ContainerID
		{
			get { return this.f.Str("ContainerID"); }
		}

		public bool IsAscx
		{
			get { return this.f.Get<bool>("IsAscx"); }
			set { this.f["IsAscx"] = value; }
		}

		public string ItemType
		{
			get { return this.f.Str("ItemType"); }
			set { this.f["ItemType"] = value ?? string.Empty; }
		}

		/// <summary>
		/// "Namespace.Type, Assembly" or, for a user control, its ascx path.
		/// </summary>
		public string TypeName
		{
			get { return this.f.Str("TypeName"); }
			set
			{
				this.f["TypeName"] = value ?? string.Empty;
				this.type = null;
			}
		}

		public Type ControlType
		{
			get
			{
				if (this.type == null)
					this.type = !this.IsAscx ? FindType(this.TypeName) : HostingEnvironment.IsHosted ? BuildManager.GetCompiledType(this.TypeName) : null;
				return this.type;
			}
			set
			{
				this.IsAscx = false;
				// For example, typeof(System.Web.UI.WebControls.Label) is stored as
				// "System.Web.UI.WebControls.Label, System.Web". The cache is set after TypeName
				// because the TypeName setter clears it.
				this.TypeName = value.FullName + ", " + value.Assembly.GetName().Name;
				this.type = value;
			}
		}

		public IList<string> PropertiesToPersist
		{
			get { return this.properties.AllKeys; }
		}

		public Control LoadControl()
		{
			// The current handler loads user controls when it is a TemplateControl; otherwise null
			// makes LoadControl fall back to a new Page.
			return this.LoadControl(HttpContext.Current == null ? null : HttpContext.Current.Handler as TemplateControl);
		}

		/// <summary>
		/// Creates the control, with Name as its ID and the kept property values.
		/// </summary>
		public Control LoadControl(TemplateControl template)
		{
			Control control;
			if (this.IsAscx)
				control = (template ?? new Page()).LoadControl(this.TypeName);
			else if (this.ControlType == null)
				throw new TypeLoadException(this.TypeName);
			else
				control = (Control)Activator.CreateInstance(this.ControlType);
			if (this.Name.Length > 0)
				control.ID = this.Name;
			// Names with dots reach into sub-objects; "Font.Bold" sets Bold on the control's Font.
			foreach (string name in this.properties)
				SetProperty(control, name.Split('.'), this.properties[name]);
			return control;
		}

		private static void SetProperty(object target, string[] path, string value)
		{
			// The walk stops without error when a property is missing or an intermediate value is
			// null.
			for (int i = 0; target != null && i < path.Length; i++)
			{
				PropertyDescriptor property = TypeDescriptor.GetProperties(target)[path[i]];
				if (property == null)
					return;
				if (i < path.Length - 1)
					target = property.GetValue(target);
				else
					property.SetValue(target, property.Converter.ConvertFromInvariantString(value));
			}
		}

		/// <summary>
		/// Keeps the values of the control's browsable properties that differ from their defaults and
		/// convert to text, and of the properties of its sub-objects (such as Font.Bold).
		/// </summary>
		public void SetControl(Control ctrl)
		{
			// Clearing first ensures that values kept from an earlier control do not survive; the
			// name changes only when the control has an ID.
			this.properties.Clear();
			if (!string.IsNullOrEmpty(ctrl.ID))
				this.Name = ctrl.ID;
			this.Persist(ctrl, string.Empty);
		}

		private void Persist(object target, string prefix)
		{
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(target))
			{
				// ID is skipped because it is kept as Name.
				if (!property.IsBrowsable || property.Name == "ID" || property.SerializationVisibility == DesignerSerializationVisibility.Hidden)
					continue;
				try
				{
					if (property.SerializationVisibility == DesignerSerializationVisibility.Content)
					{
						object value = property.GetValue(target);
						// Only top-level properties are followed, so sub-objects are kept one
						// level deep, as Font.Bold, but not deeper.
						if (value != null && prefix.Length == 0)
							this.Persist(value, property.Name + ".");
					}
					else if (!property.IsReadOnly && property.ShouldSerializeValue(target)
						&& property.Converter.CanConvertTo(typeof(string)) && property.Converter.CanConvertFrom(typeof(string)))
						this.properties[prefix + property.Name] = property.Converter.ConvertToInvariantString(property.GetValue(target));
				}
				catch (Exception)
				{
					// A property whose value the control cannot give outside a page is not kept.
				}
			}
		}

		public IList<IPage> GetPages()
		{
			return this.provider.GetControlOwners(this.ID, DefaultCmsProvider.LiveKind).ConvertAll<IPage>(page => page);
		}

		public IList<IStagedPage> GetStagedPages()
		{
			// The same lookup as GetPages but for staged content, mapped to each page's Staged
			// content.
			return this.provider.GetControlOwners(this.ID, DefaultCmsProvider.StagedKind).ConvertAll(page => page.Staged);
		}

		internal string Encode()
		{
			return Encode(this.properties);
		}

		internal CmsWebControl Clone()
		{
			Fields fields = new Fields(this.f);
			fields["ID"] = Guid.NewGuid();
			// Properties are encoded again from the collection, so values changed since loading go
			// into the copy.
			fields["Properties"] = this.Encode();
			return new CmsWebControl(this.provider, fields);
		}

		internal static Type FindType(string name)
		{
			// The lookup is case-insensitive and does not throw; when hosted, it falls back to the
			// application's compiled assemblies.
			return Type.GetType(name, false, true) ?? (HostingEnvironment.IsHosted ? BuildManager.GetType(name, false, true) : null);
		}

		/// <summary>
		/// Name/value pairs as a URL query, the form in which the store keeps them.
		/// </summary>
		internal static string Encode(NameValueCollection values)
		{
			StringBuilder text = new StringBuilder();
			foreach (string name in values)
				text.Append(text.Length > 0 ? "&" : string.Empty).Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(values[name]));
			return text.ToString();
		}
	}

	/// <summary>
	/// An additional URL of a page.
	/// </summary>
	public class CmsUrl : ICmsUrl
	{
		private DefaultCmsProvider provider;
		internal Fields f;
		/// <summary>
		/// Either given to the constructor or loaded by PageID on first read.
		/// </summary>
		private ICmsPage page;

		internal CmsUrl(DefaultCmsProvider provider, Fields f, ICmsPage page)
		{
			this.provider = provider;
			this.f = f;
			this.page = page;
		}

		public Guid ID
		{
			get { return this.f.ID; }
		}

		public short Ordinal
		{
			get { return (short)this.f.Get<int>("Ordinal"); }
			set { this.f["Ordinal"] = (int)value; }
		}

		public ICmsPage Page
		{
			// Loaded once from the provider and cached.
			get { return this.page ?? (this.page = this.provider.GetCmsPage(this.PageID)); }
		}

		public Guid PageID
		{
			get { return this.f.Get<Guid>("PageID"); }
		}

		public string QueryString
		{
			get { return this.f.Str("QueryString"); }
			set { this.f["QueryString"] = value ?? string.Empty; }
		}

		public string Url
		{
			get { return this.f.Str("Url"); }
			set { this.f["Url"] = value ?? string.Empty; }
		}

		public bool Redirect
		{
			get { return this.f.Get<bool>("Redirect"); }
			set { this.f["Redirect"] = value; }
		}
	}

	/// <summary>
	/// A tag of the page header, such as meta or link, with its attributes.
	/// </summary>
	public class HeaderControl : IHeaderControl
	{
		private string tagName;
		private NameValueCollection attributes;

		internal HeaderControl(string tagName, string attributes)
		{
			this.tagName = tagName;
			// Parses the query text that Encode produces.
			this.attributes = HttpUtility.ParseQueryString(attributes);
		}

		internal HeaderControl(HtmlControl control)
		{
			this.tagName = control.TagName;
			this.attributes = new NameValueCollection();
			// The attributes are copied once, so later changes to the control are not seen.
			foreach (string name in control.Attributes.Keys)
				this.attributes[name] = control.Attributes[name];
		}

		public string TagName
		{
			get { return this.tagName; }
		}

		public Dictionary<string, string> GetAttributes()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (string name in this.attributes)
				result[name] = this.attributes[name];
			return result;
		}

		public Control LoadControl()
		{
			// meta and link get their typed classes; any other tag, including a differently cased
			// "META", becomes a generic element with that name.
			HtmlControl control = this.tagName == "meta" ? new HtmlMeta() : this.tagName == "link" ? (HtmlControl)new HtmlLink() : new HtmlGenericControl(this.tagName);
			foreach (string name in this.attributes)
				control.Attributes[name] = this.attributes[name];
			return control;
		}

		internal string Encode()
		{
			// Uses the same query encoding as control properties.
			return CmsWebControl.Encode(this.attributes);
		}
	}
}
