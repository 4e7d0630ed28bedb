// Stand-in for the Telerik.Security library: a demand for rights on a secured object, checked
// against the grants and denies kept for the current user's roles.
using System;
using System.Security;
using System.Security.Permissions;

namespace Telerik.Security.Permissions
{
	/// <summary>
	/// Either a demand (a secured object and the requested rights) or a pair of grant and deny
	/// bit masks.
	/// </summary>
	public class ApplicationPermission
	{
		/// <summary>
		/// What the owner of an object may do when no "owner" entry is kept.
		/// </summary>
		public static readonly int DefaultOwnerRights = CrudRights.View | CrudRights.Create | CrudRights.Modify | CrudRights.Delete;

		private readonly ISecured secured;
		private readonly int requestedRights;
		private readonly int grant;
		private readonly int deny;
		private readonly bool unrestricted;

		/// <summary>
		/// Grants and denies nothing.
		/// </summary>
		public ApplicationPermission()
		{
		}

		/// <summary>
		/// Unrestricted grants everything.
		/// </summary>
		public ApplicationPermission(PermissionState state)
		{
			this.unrestricted = state == PermissionState.Unrestricted;
		}

		public ApplicationPermission(int grant, int deny)
		{
			this.grant = grant;
			this.deny = deny;
		}

		/// <summary>
		/// A demand for the rights on the object; 0 asks for any one right.
		/// </summary>
		public ApplicationPermission(ISecured secured, int requestedRights)
		{
			this.secured = secured;
			this.requestedRights = requestedRights;
		}

		private ApplicationPermission(int grant, int deny, bool unrestricted)
			: this(grant, deny)
		{
			this.unrestricted = unrestricted;
		}

		public int Grant
		{
			get { return this.grant; }
		}

		public int Deny
		{
			get { return this.deny; }
		}

		public bool IsUnrestricted()
		{
			return this.unrestricted;
		}

		/// <summary>
		/// Grants and denies what either permission does; null adds nothing.
		/// </summary>
		public ApplicationPermission Union(ApplicationPermission other)
		{
			if (other == null)
				return this;
			return new ApplicationPermission(this.grant | other.grant, this.deny | other.deny, this.unrestricted || other.unrestricted);
		}

		/// <summary>
		/// Whether the current user has the requested rights.
		/// </summary>
		public virtual bool CheckDemand()
		{
			return this.CheckDemand(this.requestedRights);
		}

		/// <summary>
		/// Whether the current user has the rights (0: any right) on the object. A user in an
		/// unrestricted role has all; otherwise the grants of the user's roles, "everyone" and
		/// (for the object's owner) "owner" count, less their denies.
		/// </summary>
		public bool CheckDemand(int rights)
		{
			if (this.unrestricted)
				return true;
			if (this.secured == null)
				return Allows(this.grant & ~this.deny, rights);

			string user = SecurityManager.GetCurrentUserName();
			IOwnership owned = this.secured as IOwnership;
			bool isOwner = owned != null && user.Length > 0 && user.Equals(owned.Owner, StringComparison.OrdinalIgnoreCase);
			ApplicationPermission total = new ApplicationPermission();
			foreach (string provider in UserManager.RoleProviderNames())
			{
				foreach (string role in UserManager.GetRolesForUser(provider, user))
				{
					if (UserManager.IsRoleUnrestricted(provider, role))
						return true;
					total = total.Union(this.secured.GetPermission(provider, role));
				}
				total = total.Union(this.secured.GetPermission(provider, "everyone"));
				if (isOwner)
				{
					ApplicationPermission owner = this.secured.GetPermission(provider, "owner");
					total = total.Union(owner.grant == 0 && owner.deny == 0 ? new ApplicationPermission(owned.DefaultOwnerRights, 0) : owner);
				}
			}
			return Allows(total.grant & ~total.deny, rights);
		}

		/// <summary>
		/// Throws a SecurityException when the current user lacks the requested rights.
		/// </summary>
		public void Demand()
		{
			if (!this.CheckDemand())
				throw new SecurityException("The current user does not have the rights requested.");
		}

		private static bool Allows(int allowed, int rights)
		{
			return rights == 0 ? allowed != 0 : (allowed & rights) == rights;
		}
	}
}
