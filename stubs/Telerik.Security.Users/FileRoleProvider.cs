// Stand-in for the Telerik.Security library's sign-in: a role provider keeping roles in the same
// XML file as FileMembershipProvider (attribute dataFile). The attribute unrestrictedRoles
// (comma-separated, default "administrators") names the roles exempt from permission checks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web.Security;
using System.Xml;

namespace Telerik.Security.Users
{
	/// <summary>
	/// Roles and their members, with role names compared ignoring case.
	/// </summary>
	public class FileRoleProvider : RoleProvider
	{
		private UserStore store;
		private string[] unrestrictedRoles;

		public override void Initialize(string name, NameValueCollection config)
		{
			this.store = UserStore.Get(config["dataFile"]);
			this.unrestrictedRoles = (config["unrestrictedRoles"] ?? "administrators").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < this.unrestrictedRoles.Length; i++)
				this.unrestrictedRoles[i] = this.unrestrictedRoles[i].Trim();
			this.ApplicationName = config["applicationName"] ?? "/";
			config.Remove("dataFile");
			config.Remove("unrestrictedRoles");
			config.Remove("applicationName");
			base.Initialize(name, config);
		}

		/// <summary>
		/// The roles whose members pass every permission check.
		/// </summary>
		public string[] UnrestrictedRoles
		{
			get { return (string[])this.unrestrictedRoles.Clone(); }
		}

		public override string ApplicationName { get; set; }

		public override bool RoleExists(string roleName)
		{
			lock (this.store)
				return this.store.Find("role", roleName) != null;
		}

		public override void CreateRole(string roleName)
		{
			lock (this.store)
			{
				if (this.store.Find("role", roleName) != null)
					throw new ProviderException("The role already exists: " + roleName);
				this.store.Add("role", roleName);
				this.store.Save();
			}
		}

		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			lock (this.store)
			{
				XmlElement role = this.store.Find("role", roleName);
				if (role == null)
					return false;
				if (throwOnPopulatedRole && role.HasChildNodes)
					throw new ProviderException("The role has members: " + roleName);
				role.ParentNode.RemoveChild(role);
				this.store.Save();
				return true;
			}
		}

		public override string[] GetAllRoles()
		{
			List<string> roles = new List<string>();
			lock (this.store)
				foreach (XmlElement role in this.store.Elements("role"))
					roles.Add(role.GetAttribute("name"));
			return roles.ToArray();
		}

		public override string[] GetRolesForUser(string username)
		{
			List<string> roles = new List<string>();
			lock (this.store)
				foreach (XmlElement role in this.store.Elements("role"))
					if (this.store.FindMember(role, username) != null)
						roles.Add(role.GetAttribute("name"));
			return roles.ToArray();
		}

		public override bool IsUserInRole(string username, string roleName)
		{
			lock (this.store)
			{
				XmlElement role = this.store.Find("role", roleName);
				return role != null && this.store.FindMember(role, username) != null;
			}
		}

		public override string[] GetUsersInRole(string roleName)
		{
			return this.FindUsersInRole(roleName, "%");
		}

		/// <summary>
		/// Members of the role whose name contains the text ('%' alone matches all).
		/// </summary>
		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			List<string> users = new List<string>();
			lock (this.store)
			{
				XmlElement role = this.Role(roleName);
				foreach (XmlElement member in role.SelectNodes("member"))
					if (usernameToMatch == "%" || member.InnerText.IndexOf(usernameToMatch, StringComparison.OrdinalIgnoreCase) >= 0)
						users.Add(member.InnerText);
			}
			return users.ToArray();
		}

		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
			lock (this.store)
			{
				foreach (string roleName in roleNames)
				{
					XmlElement role = this.Role(roleName);
					foreach (string user in usernames)
						this.store.AddMember(role, user);
				}
				this.store.Save();
			}
		}

		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
			lock (this.store)
			{
				foreach (string roleName in roleNames)
				{
					XmlElement role = this.Role(roleName);
					foreach (string user in usernames)
					{
						XmlElement member = this.store.FindMember(role, user);
						if (member != null)
							role.RemoveChild(member);
					}
				}
				this.store.Save();
			}
		}

		private XmlElement Role(string roleName)
		{
			XmlElement role = this.store.Find("role", roleName);
			if (role == null)
				throw new ProviderException("No such role: " + roleName);
			return role;
		}
	}
}
