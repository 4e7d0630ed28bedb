// Stand-in for the Telerik.Security library: the store of permissions (grant and deny bit masks
// per secured object and role) kept in an XML file under App_Data, and the current user's identity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml;
using Telerik.Security.Permissions;

namespace Telerik.Security
{
	/// <summary>
	/// Keeps the permissions of secured objects for one security provider.
	/// </summary>
	public class SecurityManager
	{
		private static readonly Dictionary<string, Store> stores = new Dictionary<string, Store>(StringComparer.OrdinalIgnoreCase);
		private readonly Store store;

		/// <summary>
		/// The provider's permissions are kept in App_Data/Permissions[.providerName].xml.
		/// </summary>
		public SecurityManager(string providerName)
		{
			string file = AppData.MapPath(string.IsNullOrEmpty(providerName) ? "Permissions.xml" : "Permissions." + providerName + ".xml");
			lock (stores)
			{
				if (!stores.TryGetValue(file, out this.store))
					stores.Add(file, this.store = new Store(file));
			}
		}

		/// <summary>
		/// The signed-in user's name, or an empty string for an anonymous user.
		/// </summary>
		public static string GetCurrentUserName()
		{
			IPrincipal user = HttpContext.Current != null ? HttpContext.Current.User : Thread.CurrentPrincipal;
			return user != null && user.Identity.IsAuthenticated ? user.Identity.Name : string.Empty;
		}

		/// <summary>
		/// True when the signed-in user is in a role that is exempt from permission checks.
		/// </summary>
		public static bool IsCurrentUserUnrestricted()
		{
			string user = GetCurrentUserName();
			foreach (string provider in UserManager.RoleProviderNames())
				foreach (string role in UserManager.GetRolesForUser(provider, user))
					if (UserManager.IsRoleUnrestricted(provider, role))
						return true;
			return false;
		}

		#region Store access for secured objects

		internal bool InheritsPermissions(Guid id)
		{
			lock (this.store)
			{
				XmlElement obj = this.store.Find(id, false);
				return obj == null || obj.GetAttribute("inherits") != "false";
			}
		}

		internal void SetInheritance(Guid id, bool inherits)
		{
			lock (this.store)
			{
				this.store.Find(id, true).SetAttribute("inherits", inherits ? "true" : "false");
				this.store.Save();
			}
		}

		/// <summary>
		/// The object's own entries for the provider, keyed by lower-case role name.
		/// </summary>
		internal IDictionary<string, ApplicationPermission> GetPermissions(Guid id, string provider)
		{
			Dictionary<string, ApplicationPermission> result = new Dictionary<string, ApplicationPermission>();
			lock (this.store)
			{
				XmlElement obj = this.store.Find(id, false);
				if (obj != null)
					foreach (XmlElement e in obj.ChildNodes)
						if (string.Equals(e.GetAttribute("provider"), provider ?? string.Empty, StringComparison.OrdinalIgnoreCase))
							result[e.GetAttribute("role")] = ToPermission(e);
			}
			return result;
		}

		/// <summary>
		/// The object's own entry for the role, or null when it has none.
		/// </summary>
		internal ApplicationPermission GetPermission(Guid id, string provider, string role)
		{
			lock (this.store)
			{
				XmlElement e = this.store.FindRole(id, provider, role, false);
				return e == null ? null : ToPermission(e);
			}
		}

		internal void SetPermissions(Guid id, int grant, int deny, string provider, string role)
		{
			lock (this.store)
			{
				XmlElement e = this.store.FindRole(id, provider, role, true);
				e.SetAttribute("grant", grant.ToString(CultureInfo.InvariantCulture));
				e.SetAttribute("deny", deny.ToString(CultureInfo.InvariantCulture));
				this.store.Save();
			}
		}

		private static ApplicationPermission ToPermission(XmlElement e)
		{
			return new ApplicationPermission(int.Parse(e.GetAttribute("grant"), CultureInfo.InvariantCulture),
				int.Parse(e.GetAttribute("deny"), CultureInfo.InvariantCulture));
		}

		#endregion

		/// <summary>
		/// One permissions file: &lt;object id inherits&gt;&lt;role provider role grant deny/&gt;&lt;/object&gt;.
		/// </summary>
		private class Store
		{
			private readonly string file;
			private readonly XmlDocument doc;
			private readonly Dictionary<Guid, XmlElement> objects = new Dictionary<Guid, XmlElement>();

			public Store(string file)
			{
				this.file = file;
				this.doc = AppData.Load(file, "permissions");
				foreach (XmlElement e in this.doc.DocumentElement.ChildNodes)
					this.objects[new Guid(e.GetAttribute("id"))] = e;
			}

			public XmlElement Find(Guid id, bool create)
			{
				XmlElement obj;
				if (!this.objects.TryGetValue(id, out obj) && create)
				{
					obj = this.doc.CreateElement("object");
					obj.SetAttribute("id", id.ToString());
					this.doc.DocumentElement.AppendChild(obj);
					this.objects.Add(id, obj);
				}
				return obj;
			}

			public XmlElement FindRole(Guid id, string provider, string role, bool create)
			{
				provider = provider ?? string.Empty;
				role = role.ToLowerInvariant();
				XmlElement obj = this.Find(id, create);
				if (obj == null)
					return null;
				foreach (XmlElement e in obj.ChildNodes)
					if (e.GetAttribute("role") == role && string.Equals(e.GetAttribute("provider"), provider, StringComparison.OrdinalIgnoreCase))
						return e;
				if (!create)
					return null;
				XmlElement entry = this.doc.CreateElement("role");
				entry.SetAttribute("provider", provider);
				entry.SetAttribute("role", role);
				obj.AppendChild(entry);
				return entry;
			}

			public void Save()
			{
				AppData.Save(this.doc, this.file);
			}
		}
	}
}
