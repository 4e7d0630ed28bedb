// Stand-in for the Telerik.Security library: the basic rights on an item.
namespace Telerik.Security.Permissions
{
	/// <summary>
	/// View, Create, Modify, Delete and ChangePermissions, in that bit order; subclasses add keys
	/// after them.
	/// </summary>
	public class CrudRights : Rights
	{
		private static readonly CrudRights instance = new CrudRights();

		protected CrudRights()
		{
			this.keys.AddRange(new string[] { "View", "Create", "Modify", "Delete", "ChangePermissions" });
		}

		public static int View
		{
			get { return instance.GetValue("View"); }
		}

		public static int Create
		{
			get { return instance.GetValue("Create"); }
		}

		public static int Modify
		{
			get { return instance.GetValue("Modify"); }
		}

		public static int Delete
		{
			get { return instance.GetValue("Delete"); }
		}

		public static int ChangePermissions
		{
			get { return instance.GetValue("ChangePermissions"); }
		}
	}
}
