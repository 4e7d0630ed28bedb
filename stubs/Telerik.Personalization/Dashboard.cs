// Stand-in for the Telerik.Personalization library: the items of the user's dashboard.
using System;
using System.Collections.Generic;

namespace Telerik.Personalization
{
	/// <summary>
	/// A source of dashboard items and of the settings that show or hide them.
	/// </summary>
	public interface IPersonalizedDashboard
	{
		/// <summary>
		/// Setting key (also the item's CloseSettingKey) to the item's title.
		/// </summary>
		IDictionary<string, string> DashboardSettings { get; }

		IList<IPersonalizedDashboardItem> DashboardItems { get; }
	}

	public interface IPersonalizedDashboardItem
	{
		string Title { get; }
		string CloseSettingKey { get; }
		string RowPerPageSettingKey { get; }
		string TemplatePath { get; }
		object DataSource { get; }
	}

	/// <summary>
	/// A dashboard item shown through the template at TemplatePath, bound to DataSource.
	/// </summary>
	public class PersonalizedDashboardItem : IPersonalizedDashboardItem
	{
		public string Title { get; set; }

		/// <summary>
		/// The global value that is false when the user has closed the item.
		/// </summary>
		public string CloseSettingKey { get; set; }

		/// <summary>
		/// The global value that holds the number of rows the user wants.
		/// </summary>
		public string RowPerPageSettingKey { get; set; }

		public string TemplatePath { get; set; }

		public object DataSource { get; set; }

		/// <summary>
		/// Raised after the user's rows per page were saved.
		/// </summary>
		public event EventHandler<PersonalizedDashboardItemSettingSaveEventArgs> Saved;

		/// <summary>
		/// Saves the user's rows per page and raises Saved.
		/// </summary>
		public void SaveRowPerPage(int rowPerPage)
		{
			PersonalizationManager.DefaultInstance.SaveGlobalValue<int>(this.RowPerPageSettingKey, rowPerPage);
			if (this.Saved != null)
				this.Saved(this, new PersonalizedDashboardItemSettingSaveEventArgs(rowPerPage));
		}
	}

	public class PersonalizedDashboardItemSettingSaveEventArgs : EventArgs
	{
		private readonly int rowPerPage;

		public PersonalizedDashboardItemSettingSaveEventArgs(int rowPerPage)
		{
			this.rowPerPage = rowPerPage;
		}

		public int RowPerPage
		{
			get { return this.rowPerPage; }
		}
	}

	/// <summary>
	/// Something the user changed lately, listed on the dashboard.
	/// </summary>
	public class PersonalizationRecentItem
	{
		public string Type { get; set; }
		public string Title { get; set; }
		public DateTime LastModified { get; set; }
		public string Url { get; set; }
	}

	/// <summary>
	/// A module that lists the current user's recent changes.
	/// </summary>
	public interface IPersonalizationRecentItemProvider
	{
		IEnumerable<PersonalizationRecentItem> GetRecentItems(int count);
	}
}
