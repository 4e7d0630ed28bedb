// Stand-in for the Telerik.Security library: the users and roles file behind the sign-in
// providers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Telerik.Security.Users
{
	/// <summary>
	/// Users (&lt;user name email password salt .../&gt;) and roles (&lt;role name&gt;&lt;member&gt;user&lt;/member&gt;&lt;/role&gt;)
	/// in one XML file, shared by the providers that name it. Callers lock the store.
	/// </summary>
	internal class UserStore
	{
		private static readonly Dictionary<string, UserStore> stores = new Dictionary<string, UserStore>(StringComparer.OrdinalIgnoreCase);
		private readonly string file;
		private readonly XmlDocument doc;

		private UserStore(string file)
		{
			this.file = file;
			this.doc = AppData.Load(file, "users");
		}

		public static UserStore Get(string path)
		{
			string file = AppData.MapPath(string.IsNullOrEmpty(path) ? "~/App_Data/Users.xml" : path);
			lock (stores)
			{
				UserStore store;
				if (!stores.TryGetValue(file, out store))
					stores.Add(file, store = new UserStore(file));
				return store;
			}
		}

		public IEnumerable<XmlElement> Elements(string name)
		{
			foreach (XmlElement e in this.doc.DocumentElement.SelectNodes(name))
				yield return e;
		}

		/// <summary>
		/// The user or role element with the name (ignoring case), or null.
		/// </summary>
		public XmlElement Find(string kind, string name)
		{
			foreach (XmlElement e in this.Elements(kind))
				if (e.GetAttribute("name").Equals(name, StringComparison.OrdinalIgnoreCase))
					return e;
			return null;
		}

		public XmlElement Add(string kind, string name)
		{
			XmlElement e = this.doc.CreateElement(kind);
			e.SetAttribute("name", name);
			return (XmlElement)this.doc.DocumentElement.AppendChild(e);
		}

		public XmlElement FindMember(XmlElement role, string user)
		{
			foreach (XmlElement m in role.SelectNodes("member"))
				if (m.InnerText.Equals(user, StringComparison.OrdinalIgnoreCase))
					return m;
			return null;
		}

		public void AddMember(XmlElement role, string user)
		{
			if (this.FindMember(role, user) == null)
				role.AppendChild(this.doc.CreateElement("member")).InnerText = user;
		}

		public void SetPassword(XmlElement user, string password)
		{
			byte[] salt = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			user.SetAttribute("salt", Convert.ToBase64String(salt));
			user.SetAttribute("password", Hash(password, salt));
			user.SetAttribute("passwordChanged", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
		}

		public bool CheckPassword(XmlElement user, string password)
		{
			return password != null && user.GetAttribute("password") == Hash(password, Convert.FromBase64String(user.GetAttribute("salt")));
		}

		public void Save()
		{
			AppData.Save(this.doc, this.file);
		}

		private static string Hash(string password, byte[] salt)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(password);
			byte[] salted = new byte[salt.Length + bytes.Length];
			salt.CopyTo(salted, 0);
			bytes.CopyTo(salted, salt.Length);
			using (SHA256 sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(salted));
		}
	}
}
