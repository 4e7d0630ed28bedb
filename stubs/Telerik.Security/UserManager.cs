// Stand-in for the Telerik.Security library: users and roles, handed on to the ASP.NET
// Membership and Roles providers configured in web.config.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Security;
using Telerik.Security.Users;

namespace Telerik.Security
{
	/// <summary>
	/// Users and roles of the site's configured providers.
	/// </summary>
	public class UserManager
	{
		private static readonly UserManager defaultManager = new UserManager();

		public static UserManager Default
		{
			get { return defaultManager; }
		}

		/// <summary>
		/// The default role provider.
		/// </summary>
		public RoleProvider RoleProvider
		{
			get { return Roles.Provider; }
		}

		public string[] GetAllRoles()
		{
			return Roles.GetAllRoles();
		}

		/// <summary>
		/// Roles of the default role provider that are exempt from permission checks.
		/// </summary>
		public string[] GetUnrestrictedRoles()
		{
			FileRoleProvider provider = Roles.Provider as FileRoleProvider;
			return provider == null ? new string[0] : provider.UnrestrictedRoles;
		}

		public bool RoleExists(string role)
		{
			return Roles.RoleExists(role);
		}

		public void CreateRole(string role)
		{
			Roles.CreateRole(role);
		}

		public bool ValidateUser(string userName, string password)
		{
			return Membership.ValidateUser(userName, password);
		}

		/// <summary>
		/// One page of users ordered by a MembershipUser property ("Name [ASC|DESC]").
		/// </summary>
		public IList<MembershipUser> GetAllUsers(int pageIndex, int pageSize, string sortExpression, out int totalRecords)
		{
			List<MembershipUser> users = new List<MembershipUser>();
			foreach (MembershipUser user in Membership.GetAllUsers())
				users.Add(user);
			totalRecords = users.Count;

			if (!string.IsNullOrEmpty(sortExpression))
			{
				string[] parts = sortExpression.Trim().Split(' ');
				PropertyDescriptor property = TypeDescriptor.GetProperties(typeof(MembershipUser))[parts[0]];
				if (property == null)
					throw new ArgumentException("Unknown sort property: " + parts[0], "sortExpression");
				bool descending = parts.Length > 1 && parts[parts.Length - 1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
				users.Sort(delegate(MembershipUser a, MembershipUser b)
				{
					int result = Comparer<object>.Default.Compare(property.GetValue(a), property.GetValue(b));
					return descending ? -result : result;
				});
			}

			int start = Math.Min(pageIndex * pageSize, users.Count);
			return users.GetRange(start, Math.Min(pageSize, users.Count - start));
		}

		/// <summary>
		/// True when the role of the named role provider is exempt from permission checks.
		/// </summary>
		public static bool IsRoleUnrestricted(string providerName, string role)
		{
			if (!Roles.Enabled || string.IsNullOrEmpty(role))
				return false;
			FileRoleProvider provider = (string.IsNullOrEmpty(providerName) ? Roles.Provider : Roles.Providers[providerName]) as FileRoleProvider;
			return provider != null && Array.Exists(provider.UnrestrictedRoles,
				delegate(string r) { return r.Equals(role, StringComparison.OrdinalIgnoreCase); });
		}

		public static string GetCurrentUserName()
		{
			return SecurityManager.GetCurrentUserName();
		}

		/// <summary>
		/// Names of the role providers that permissions are kept for; one unnamed provider when
		/// the role manager is off.
		/// </summary>
		internal static IEnumerable<string> RoleProviderNames()
		{
			if (!Roles.Enabled)
				return new string[] { string.Empty };
			List<string> names = new List<string>();
			foreach (RoleProvider provider in Roles.Providers)
				names.Add(provider.Name);
			return names;
		}

		internal static string[] GetRolesForUser(string providerName, string userName)
		{
			if (string.IsNullOrEmpty(providerName) || string.IsNullOrEmpty(userName))
				return new string[0];
			return Roles.Providers[providerName].GetRolesForUser(userName);
		}
	}
}
