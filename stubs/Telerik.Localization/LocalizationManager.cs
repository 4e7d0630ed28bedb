// Stand-in for the Telerik.Localization library: the site's cultures and language settings,
// read from the "telerik/localization" section (see Telerik.Localization.Configuration.ConfigHelper).
using System;
using System.Collections.Generic;
using System.Globalization;
using Telerik.Localization.Configuration;

namespace Telerik.Localization
{
	/// <summary>
	/// The site's cultures and how the current one is carried between requests.
	/// </summary>
	public static class LocalizationManager
	{
		private static IDictionary<string, CultureInfo> cultures;

		public static PersistenceMode PersistenceMode
		{
			get { return ConfigHelper.Handler.PersistenceMode; }
		}

		/// <summary>
		/// The site's default culture; the invariant culture when none is configured.
		/// </summary>
		public static CultureInfo DefaultCulture
		{
			get
			{
				string name = ConfigHelper.Handler.DefaultCulture;
				return string.IsNullOrEmpty(name) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(name);
			}
		}

		/// <summary>
		/// Whether the current UI culture is the default one; always true with localization off.
		/// </summary>
		public static bool IsDefaultCulture
		{
			get { return PersistenceMode == PersistenceMode.None || CultureInfo.CurrentUICulture.Equals(DefaultCulture); }
		}

		public static bool AutoSetClientLanguage
		{
			get { return ConfigHelper.Handler.AutoSetClientLanguage; }
		}

		public static bool AllowSpecificCultures
		{
			get { return ConfigHelper.Handler.AllowSpecificCultures; }
		}

		/// <summary>
		/// The default culture and the configured ones, keyed by lower-case culture name.
		/// </summary>
		public static IDictionary<string, CultureInfo> Cultures
		{
			get
			{
				if (cultures == null)
				{
					Dictionary<string, CultureInfo> list = new Dictionary<string, CultureInfo>();
					CultureInfo defaultCulture = DefaultCulture;
					if (!defaultCulture.Equals(CultureInfo.InvariantCulture))
						list[defaultCulture.Name.ToLowerInvariant()] = defaultCulture;
					foreach (CultureElement element in ConfigHelper.Handler.Cultures)
					{
						CultureInfo culture = CultureInfo.GetCultureInfo(element.Culture);
						list[culture.Name.ToLowerInvariant()] = culture;
					}
					cultures = list;
				}
				return cultures;
			}
		}

		/// <summary>
		/// Finds a site culture by its name or its mapping key, ignoring case.
		/// </summary>
		public static bool TryGetCulture(string nameOrKey, out CultureInfo culture)
		{
			culture = null;
			if (string.IsNullOrEmpty(nameOrKey))
				return false;
			if (Cultures.TryGetValue(nameOrKey.ToLowerInvariant(), out culture))
				return true;
			foreach (CultureElement element in ConfigHelper.Handler.Cultures)
			{
				if (string.Equals(element.Key, nameOrKey, StringComparison.OrdinalIgnoreCase))
					return Cultures.TryGetValue(CultureInfo.GetCultureInfo(element.Culture).Name.ToLowerInvariant(), out culture);
			}
			return false;
		}

		/// <summary>
		/// The key that stands for the culture in URLs; the culture name when none is configured.
		/// </summary>
		public static string GetMappingKey(string cultureName)
		{
			foreach (CultureElement element in ConfigHelper.Handler.Cultures)
			{
				if (!string.IsNullOrEmpty(element.Key) && string.Equals(element.Culture, cultureName, StringComparison.OrdinalIgnoreCase))
					return element.Key;
			}
			return cultureName;
		}
	}
}
