using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using Telerik.Localization;
using Xunit;

namespace Telerik.Cms.Tests
{
	/// <summary>
	/// The data tests share the provider of App.config and its store, so they run one at a time.
	/// </summary>
	[CollectionDefinition("Store", DisableParallelization = true)]
	public class StoreCollection
	{
	}

	/// <summary>
	/// Starts the test store (and the permissions file) empty, and signs users in.
	/// </summary>
	internal static class DataStore
	{
		/// <summary>
		/// Reads the localization section when the test assembly loads: once System.Web's
		/// configuration has taken over ConfigurationManager, outside a web host it no longer
		/// finds the sections of the test's .dll.config.
		/// </summary>
		[ModuleInitializer]
		internal static void ReadSettings()
		{
			GC.KeepAlive(LocalizationManager.PersistenceMode);
		}

		static DataStore()
		{
			foreach (string folder in new string[] { "TestData", "App_Data" })
			{
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
				if (Directory.Exists(path))
					Directory.Delete(path, true);
			}
		}

		/// <summary>
		/// A manager used by the signed-in user, in the site's default culture or the given one.
		/// </summary>
		public static CmsManager As(string user, string culture = "en")
		{
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
			Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
			return new CmsManager();
		}

		/// <summary>
		/// A name no other test uses.
		/// </summary>
		public static string Name(string prefix)
		{
			return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		/// <summary>
		/// Creates a page last under the parent and stores it, as the page properties form does.
		/// </summary>
		public static ICmsPage NewPage(CmsManager manager, string name, Guid parentId)
		{
			int count = parentId == Guid.Empty ? manager.GetRootPage().Pages.Count : ((ICmsPage)manager.GetPage(parentId)).Pages.Count;
			ICmsPage page = manager.CreatePage(name, parentId);
			page.Ordinal = count;
			page.MenuName = name;
			manager.SavePage(page);
			return (ICmsPage)manager.GetPage(page.ID);
		}

		public static string[] Names(System.Collections.IList pages)
		{
			return Array.ConvertAll(new System.Collections.ArrayList(pages).ToArray(), p => ((IPage)p).Name);
		}
	}
}

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Marks a method the runtime calls when the assembly loads (the attribute net48 lacks).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}
