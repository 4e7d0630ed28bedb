// Stand-in for the Telerik.Security library's sign-in: a membership provider keeping users in an
// XML file under App_Data (attribute dataFile, default ~/App_Data/Users.xml). On first use of an
// empty file it creates the administrator named by the attributes administratorName and
// administratorPassword, in the role administratorsRole (default "administrators").
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web.Security;
using System.Xml;

namespace Telerik.Security.Users
{
	/// <summary>
	/// Users with salted SHA-256 password hashes; no password questions, retrieval or reset.
	/// </summary>
	public class FileMembershipProvider : MembershipProvider
	{
		private string dataFile;
		private string adminName;
		private string adminPassword;
		private string adminRole;
		private int minPasswordLength;
		private UserStore store;

		public override void Initialize(string name, NameValueCollection config)
		{
			this.dataFile = config["dataFile"];
			this.adminName = config["administratorName"];
			this.adminPassword = config["administratorPassword"];
			this.adminRole = config["administratorsRole"] ?? "administrators";
			this.minPasswordLength = int.Parse(config["minRequiredPasswordLength"] ?? "1", CultureInfo.InvariantCulture);
			this.ApplicationName = config["applicationName"] ?? "/";
			foreach (string key in new string[] { "dataFile", "administratorName", "administratorPassword", "administratorsRole", "minRequiredPasswordLength", "applicationName" })
				config.Remove(key);
			base.Initialize(name, config);
		}

		/// <summary>
		/// The users file, with the first administrator added when it has no users yet.
		/// </summary>
		private UserStore Store
		{
			get
			{
				if (this.store == null)
				{
					UserStore users = UserStore.Get(this.dataFile);
					lock (users)
					{
						if (!string.IsNullOrEmpty(this.adminName) && !users.Elements("user").GetEnumerator().MoveNext())
						{
							users.SetPassword(this.NewUser(users, this.adminName, null), this.adminPassword ?? string.Empty);
							users.AddMember(users.Find("role", this.adminRole) ?? users.Add("role", this.adminRole), this.adminName);
							users.Save();
						}
					}
					this.store = users;
				}
				return this.store;
			}
		}

		public override string ApplicationName { get; set; }

		public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			UserStore users = this.Store;
			lock (users)
			{
				if (string.IsNullOrEmpty(username) || username.Trim() != username)
					status = MembershipCreateStatus.InvalidUserName;
				else if (password == null || password.Length < this.minPasswordLength)
					status = MembershipCreateStatus.InvalidPassword;
				else if (users.Find("user", username) != null)
					status = MembershipCreateStatus.DuplicateUserName;
				else
				{
					XmlElement user = this.NewUser(users, username, email);
					user.SetAttribute("approved", isApproved ? "true" : "false");
					users.SetPassword(user, password);
					users.Save();
					status = MembershipCreateStatus.Success;
					return this.ToUser(user);
				}
				return null;
			}
		}

		public override bool ValidateUser(string username, string password)
		{
			UserStore users = this.Store;
			lock (users)
			{
				XmlElement user = users.Find("user", username ?? string.Empty);
				if (user == null || user.GetAttribute("approved") == "false" || !users.CheckPassword(user, password))
					return false;
				user.SetAttribute("lastLogin", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
				users.Save();
				return true;
			}
		}

		public override bool ChangePassword(string username, string oldPassword, string newPassword)
		{
			UserStore users = this.Store;
			lock (users)
			{
				XmlElement user = users.Find("user", username);
				if (user == null || !users.CheckPassword(user, oldPassword))
					return false;
				if (newPassword == null || newPassword.Length < this.minPasswordLength)
					throw new ArgumentException("The new password is too short.", "newPassword");
				users.SetPassword(user, newPassword);
				users.Save();
				return true;
			}
		}

		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			UserStore users = this.Store;
			lock (users)
			{
				XmlElement user = users.Find("user", username);
				if (user == null)
					return false;
				user.ParentNode.RemoveChild(user);
				foreach (XmlElement role in users.Elements("role"))
				{
					XmlElement member = users.FindMember(role, username);
					if (member != null)
						role.RemoveChild(member);
				}
				users.Save();
				return true;
			}
		}

		public override void UpdateUser(MembershipUser user)
		{
			UserStore users = this.Store;
			lock (users)
			{
				XmlElement e = users.Find("user", user.UserName);
				if (e == null)
					throw new ProviderException("No such user: " + user.UserName);
				e.SetAttribute("email", user.Email ?? string.Empty);
				e.SetAttribute("comment", user.Comment ?? string.Empty);
				e.SetAttribute("approved", user.IsApproved ? "true" : "false");
				users.Save();
			}
		}

		public override MembershipUser GetUser(string username, bool userIsOnline)
		{
			UserStore users = this.Store;
			lock (users)
			{
				XmlElement user = users.Find("user", username ?? string.Empty);
				return user == null ? null : this.ToUser(user);
			}
		}

		public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			return this.GetUser(providerUserKey as string, userIsOnline);
		}

		public override string GetUserNameByEmail(string email)
		{
			MembershipUserCollection found = this.Select(null, email);
			foreach (MembershipUser user in found)
				return user.UserName;
			return null;
		}

		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			return Page(this.Select(null, null), pageIndex, pageSize, out totalRecords);
		}

		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			return Page(this.Select(usernameToMatch, null), pageIndex, pageSize, out totalRecords);
		}

		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			return Page(this.Select(null, emailToMatch), pageIndex, pageSize, out totalRecords);
		}

		public override bool EnablePasswordRetrieval { get { return false; } }
		public override bool EnablePasswordReset { get { return false; } }
		public override bool RequiresQuestionAndAnswer { get { return false; } }
		public override bool RequiresUniqueEmail { get { return false; } }
		public override int MaxInvalidPasswordAttempts { get { return int.MaxValue; } }
		public override int PasswordAttemptWindow { get { return 0; } }
		public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }
		public override int MinRequiredPasswordLength { get { return this.minPasswordLength; } }
		public override int MinRequiredNonAlphanumericCharacters { get { return 0; } }
		public override string PasswordStrengthRegularExpression { get { return string.Empty; } }

		public override string GetPassword(string username, string answer)
		{
			throw new NotSupportedException("Passwords are kept hashed.");
		}

		public override string ResetPassword(string username, string answer)
		{
			throw new NotSupportedException("Password reset is not enabled.");
		}

		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			throw new NotSupportedException("Password questions are not used.");
		}

		public override bool UnlockUser(string userName)
		{
			throw new NotSupportedException("Users are never locked out.");
		}

		public override int GetNumberOfUsersOnline()
		{
			throw new NotSupportedException("User activity is not tracked.");
		}

		private XmlElement NewUser(UserStore users, string name, string email)
		{
			XmlElement user = users.Add("user", name);
			user.SetAttribute("email", email ?? string.Empty);
			user.SetAttribute("created", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
			return user;
		}

		/// <summary>
		/// Users in name order whose name or email is the given one ('%' matches any text).
		/// </summary>
		private MembershipUserCollection Select(string name, string email)
		{
			SortedList<string, MembershipUser> sorted = new SortedList<string, MembershipUser>(StringComparer.OrdinalIgnoreCase);
			UserStore users = this.Store;
			lock (users)
			{
				foreach (XmlElement user in users.Elements("user"))
					if ((name == null || Like(user.GetAttribute("name"), name)) && (email == null || Like(user.GetAttribute("email"), email)))
						sorted.Add(user.GetAttribute("name"), this.ToUser(user));
			}
			MembershipUserCollection result = new MembershipUserCollection();
			foreach (MembershipUser user in sorted.Values)
				result.Add(user);
			return result;
		}

		private static bool Like(string value, string pattern)
		{
			return Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("%", ".*") + "$",
				RegexOptions.IgnoreCase);
		}

		private static MembershipUserCollection Page(MembershipUserCollection all, int pageIndex, int pageSize, out int totalRecords)
		{
			totalRecords = all.Count;
			MembershipUserCollection page = new MembershipUserCollection();
			int i = 0;
			foreach (MembershipUser user in all)
				if (i++ >= pageIndex * pageSize && page.Count < pageSize)
					page.Add(user);
			return page;
		}

		private MembershipUser ToUser(XmlElement e)
		{
			DateTime created = Date(e, "created");
			DateTime lastLogin = e.HasAttribute("lastLogin") ? Date(e, "lastLogin") : created;
			return new MembershipUser(this.Name, e.GetAttribute("name"), e.GetAttribute("name"), e.GetAttribute("email"), null,
				e.GetAttribute("comment"), e.GetAttribute("approved") != "false", false, created, lastLogin, lastLogin,
				Date(e, "passwordChanged"), DateTime.MinValue);
		}

		private static DateTime Date(XmlElement e, string name)
		{
			return DateTime.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
		}
	}
}
