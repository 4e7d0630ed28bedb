// Stand-in for the Telerik.Security library: a secured object whose permissions a
// SecurityManager keeps.
using System;
using System.Collections.Generic;

namespace Telerik.Security.Permissions
{
	/// <summary>
	/// Base of secured objects: subclasses give the ID and set <see cref="rights"/> and
	/// <see cref="securityManager"/>; a child overrides <see cref="SecuredParent"/>.
	/// </summary>
	public abstract class SecuredBase : ISecured
	{
		protected Rights rights;
		protected SecurityManager securityManager;

		public abstract Guid ID { get; }

		/// <summary>
		/// The object permissions are inherited from; null for a root.
		/// </summary>
		protected virtual ISecuredBase SecuredParent
		{
			get { return null; }
		}

		ISecuredBase ISecuredBase.Parent
		{
			get { return this.SecuredParent; }
		}

		public Rights GetRights()
		{
			return this.rights;
		}

		public bool InheritsPermissions
		{
			get { return this.securityManager.InheritsPermissions(this.ID); }
		}

		public void BreakInheritance(bool copy)
		{
			ISecuredBase parent = this.SecuredParent;
			if (copy && parent != null && this.InheritsPermissions)
			{
				foreach (string provider in UserManager.RoleProviderNames())
					foreach (KeyValuePair<string, ApplicationPermission> entry in Inherited(parent, provider))
					{
						ApplicationPermission own = this.securityManager.GetPermission(this.ID, provider, entry.Key);
						ApplicationPermission merged = entry.Value.Union(own);
						this.securityManager.SetPermissions(this.ID, merged.Grant, merged.Deny, provider, entry.Key);
					}
			}
			this.securityManager.SetInheritance(this.ID, false);
		}

		public void SetInheritance()
		{
			this.securityManager.SetInheritance(this.ID, true);
		}

		public IDictionary<string, ApplicationPermission> GetPermissions(string providerName)
		{
			return this.securityManager.GetPermissions(this.ID, providerName);
		}

		public ApplicationPermission GetPermission(string providerName, string role)
		{
			ApplicationPermission result = this.securityManager.GetPermission(this.ID, providerName, role) ?? new ApplicationPermission();
			ISecuredBase parent = this.SecuredParent;
			if (parent != null && this.InheritsPermissions)
				result = result.Union(parent.GetPermission(providerName, role));
			return result;
		}

		public void SetPermissions(int grant, int deny, string providerName, string role)
		{
			this.securityManager.SetPermissions(this.ID, grant, deny, providerName, role);
		}

		/// <summary>
		/// Every role's entries that the object passes on: its own and, while it inherits, its
		/// parents'.
		/// </summary>
		private static IDictionary<string, ApplicationPermission> Inherited(ISecuredBase obj, string provider)
		{
			IDictionary<string, ApplicationPermission> result = new Dictionary<string, ApplicationPermission>(obj.GetPermissions(provider));
			if (obj.Parent != null && obj.InheritsPermissions)
				foreach (KeyValuePair<string, ApplicationPermission> entry in Inherited(obj.Parent, provider))
				{
					ApplicationPermission own;
					result.TryGetValue(entry.Key, out own);
					result[entry.Key] = entry.Value.Union(own);
				}
			return result;
		}
	}
}
