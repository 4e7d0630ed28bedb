// Stand-in for the Telerik.Personalization library: each user's personalized values, kept in an
// XML file under App_Data (ConfigHelper.Handler.DataFile).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Telerik.Personalization.Configuration;
using Telerik.Security;

namespace Telerik.Personalization
{
	/// <summary>
	/// Values of the signed-in user that hold across the site ("global" values), stored as
	/// invariant strings. Anonymous users have none.
	/// </summary>
	public class PersonalizationManager
	{
		private static readonly PersonalizationManager defaultInstance = new PersonalizationManager(ConfigHelper.Handler.DataFile);
		private readonly object sync = new object();
		private readonly string file;
		private XmlDocument doc;

		private PersonalizationManager(string path)
		{
			this.file = AppData.MapPath(path);
		}

		public static PersonalizationManager DefaultInstance
		{
			get { return defaultInstance; }
		}

		public T GetGlobalValue<T>(string key)
		{
			return this.GetGlobalValue<T>(key, default(T));
		}

		/// <summary>
		/// The user's value, or the default when the user has none (or it no longer converts).
		/// </summary>
		public T GetGlobalValue<T>(string key, T defaultValue)
		{
			string text;
			lock (this.sync)
			{
				XmlElement value = this.Find(key, false);
				if (value == null)
					return defaultValue;
				text = value.InnerText;
			}
			try
			{
				return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
			}
			catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException)
			{
				return defaultValue;
			}
		}

		public void SaveGlobalValue<T>(string key, T value)
		{
			this.SaveGlobalValues(new Dictionary<string, T> { { key, value } });
		}

		public void SaveGlobalValues<T>(IDictionary<string, T> values)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
			lock (this.sync)
			{
				foreach (KeyValuePair<string, T> pair in values)
				{
					XmlElement value = this.Find(pair.Key, true);
					if (value == null)
						return;
					value.InnerText = converter.ConvertToInvariantString(pair.Value) ?? string.Empty;
				}
				AppData.Save(this.doc, this.file);
			}
		}

		/// <summary>
		/// The current user's &lt;value key&gt; element under &lt;user name&gt;; null for anonymous users.
		/// </summary>
		private XmlElement Find(string key, bool create)
		{
			string userName = SecurityManager.GetCurrentUserName();
			if (userName.Length == 0)
				return null;
			if (this.doc == null)
				this.doc = AppData.Load(this.file, "personalization");
			XmlElement user = Child(this.doc.DocumentElement, "user", "name", userName.ToLowerInvariant(), create);
			return user == null ? null : Child(user, "value", "key", key, create);
		}

		private static XmlElement Child(XmlElement parent, string name, string attribute, string value, bool create)
		{
			foreach (XmlElement e in parent.ChildNodes)
				if (e.GetAttribute(attribute) == value)
					return e;
			if (!create)
				return null;
			XmlElement child = parent.OwnerDocument.CreateElement(name);
			child.SetAttribute(attribute, value);
			return (XmlElement)parent.AppendChild(child);
		}
	}
}
