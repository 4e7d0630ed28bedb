// Stand-in for the Telerik.Workflow library: a list of items waiting for the user.
using System.Collections;
using System.ComponentModel;

namespace Telerik.Workflow
{
	/// <summary>
	/// An in-tray: a titled list of items waiting for the user, which subclasses fetch.
	/// </summary>
	public abstract class InTrayInfo
	{
		private readonly string name;
		private readonly string title;
		private readonly string subtitle;
		private string sortBy;
		private ListSortDirection sortDirection;

		protected InTrayInfo(string name)
			: this(name, null, null)
		{
		}

		protected InTrayInfo(string name, string title)
			: this(name, title, null)
		{
		}

		protected InTrayInfo(string name, string title, string subtitle)
		{
			this.name = name;
			this.title = title;
			this.subtitle = subtitle;
		}

		public string Name
		{
			get { return this.name; }
		}

		public string Title
		{
			get { return this.title; }
		}

		public string Subtitle
		{
			get { return this.subtitle; }
		}

		/// <summary>
		/// The field the items are sorted on.
		/// </summary>
		public string SortBy
		{
			get { return this.sortBy; }
			set { this.sortBy = value; }
		}

		public ListSortDirection SortDirection
		{
			get { return this.sortDirection; }
			set { this.sortDirection = value; }
		}

		/// <summary>
		/// The number of all items, known after GetItems.
		/// </summary>
		public abstract int AllCount { get; }

		public abstract ICollection GetItems(int count);
	}
}
